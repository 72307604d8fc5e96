using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Device.Framework.Basic;
using Brimeto.GalneNix.Device.Framework.Frame;

namespace Brimeto.GalneNix.GNSS.System.GNSS
{
    /// <summary>
    /// Interface Definition for GNSS received message data factories. These factories are
    /// responsible for intermediate processing of raw data to interpret them and create objects that
    /// represent received data (eg. MinimalMetric, InvalidMessage, HardwareInfo).
    /// </summary>
    /// <typeparam name="FrameType">Generic message frame type used to produce data.</typeparam>
    /// <typeparam name="DataType">Generic message data type used to produce data.</typeparam>
    public abstract class GNSSReceivedDataFactoryBase<FrameType, DataType> : IGNSSReceivedDataFactory<FrameType, DataType>
        where FrameType : IFrameReceivedData, new()
        where DataType : IBasicReceivedData<FrameType>
    {        
        /// <summary>
        /// Interface Definition for received data notification
        /// </summary>        
        public abstract void OnDataReceived(DataType data);

        /// <summary>
        /// Reset the data
        /// </summary>
        public abstract void Reset();
    }
}
