using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Device.Framework.Frame;

namespace Brimeto.GalneNix.Device.Framework.Basic
{
    /// <summary>
    /// An input converter that also turns the frames it builds into basic received data.
    /// </summary>
    public interface IBasicInputConverter : IFrameInputConverter
    {
        /// <summary>
        /// Occurs when data has been processed into a basic received data object.
        /// </summary>
        event ProtectedEventHandler<IBasicReceivedData> BasicDataReceived;
    }
}
