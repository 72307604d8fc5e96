/*
 * Takes decoded data items through OnDataReceived and clears itself via Reset; FrameType needs a
 * parameterless constructor.
 */
using Brimeto.GalneNix.Device.Framework.Basic;
using Brimeto.GalneNix.Device.Framework.Frame;

namespace Brimeto.GalneNix.GNSS.System.GNSS
{
    public interface IGNSSReceivedDataFactory<FrameType, DataType> where FrameType : IFrameReceivedData, new() where DataType : IBasicReceivedData<FrameType>
    {
        void OnDataReceived(DataType data);
        void Reset();
    }
}
