using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Device.Framework.Frame;

namespace Brimeto.GalneNix.Device.Framework.Basic
{
    /// <summary>
    /// The base class for the basic received data factory object.
    /// This is the type used by Basic Protocols to build the Basic Data objects.
    /// </summary>
    public abstract class BasicReceivedDataFactoryBase<FrameType,DataType> 
        : IBasicReceivedDataFactory<FrameType, DataType>
        where FrameType : IFrameReceivedData, new()
        where DataType : IBasicReceivedData<FrameType>
    {

        /// <summary>
        /// Event occurs when the factory object has completed data processing.
        /// </summary>
        public abstract event ProtectedEventHandler<DataType> DataReceived;

        /// <summary>
        /// Method called when new data is ready to be processed.
        /// </summary>
        /// <param name="data">A reference to the data object containing the information 
        /// to be processed.</param>
        public abstract void OnDataReceived(FrameType data);

        /// <summary>
        /// Called when existing data needs to be cleared out and the factory needs to
        /// start over.
        /// </summary>
        public abstract void Reset();
    }
}
