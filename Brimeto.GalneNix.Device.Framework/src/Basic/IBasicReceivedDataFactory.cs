using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Device.Framework.Frame;

namespace Brimeto.GalneNix.Device.Framework.Basic
{
    /// <summary>
    /// Turns received frames of type FrameType into basic received data of type DataType.
    /// </summary>
    public interface IBasicReceivedDataFactory<FrameType, DataType>
        where FrameType : IFrameReceivedData, new()
        where DataType : IBasicReceivedData<FrameType>
    {
        /// <summary>
        /// Event occurs when the factory object has completed data processing.
        /// </summary>
        event ProtectedEventHandler<DataType> DataReceived;

        /// <summary>
        /// Method called when new data is ready to be processed.
        /// </summary>
        void OnDataReceived(FrameType data);

        /// <summary>
        /// Called when existing data needs to be cleared out and the factory needs to start over.
        /// </summary>
        void Reset();
    }
}
