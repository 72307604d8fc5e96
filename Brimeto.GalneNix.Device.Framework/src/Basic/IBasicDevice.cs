using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Device.Framework.Frame;

namespace Brimeto.GalneNix.Device.Framework.Basic
{
    /// <summary>
    /// A frame device that exchanges basic data objects.
    /// </summary>
    public interface IBasicDevice : IFrameDevice
    {
        /// <summary>
        /// Event occurs when data is received from the device.
        /// </summary>
        event ProtectedEventHandler<IBasicReceivedData> BasicDataReceived;

        /// <summary>
        /// Occurs when the device sends data.
        /// </summary>
        event ProtectedEventHandler<IBasicSendData> BasicDataSent;

        /// <summary>
        /// Installs the input converter for this device.
        /// </summary>
        void InstallInputConverter(IBasicInputConverter inputConverter);
    }
}
