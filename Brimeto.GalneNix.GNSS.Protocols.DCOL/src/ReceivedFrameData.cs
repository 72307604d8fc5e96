/*
 * Common base for typed received frames: it records the expected data kind and rejects any reader
 * that is invalid or whose ID differs from that kind. It then resets the reader's index before a
 * subclass decodes the payload.
 */
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;
using Brimeto.GalneNix.Device.Framework.Basic;
using Brimeto.GalneNix.Device.Framework.Frame;

internal abstract class ReceivedFrameData : ReceivedDataBase, IBasicData, IBasicDataSource, IBasicReceivedData<FrameParser>, IBasicReceivedData<ReceivedFrame>, IDeviceDataReceiver, IBasicReceivedData
{
    public ReceivedFrameData(IFrameMessage reader, DataSourceKind kind)
    {
        Kind = kind;
        if (!((IPublishable)reader).IsValid)
            throw new System.Exception(StringTable.GetString2(28679));
        // A mismatched ID throws, so a frame can only be wrapped by the class for its own kind,
        // and the index reset runs only for accepted frames.
        if (((IFrameReceivedData)reader).ID != (int)Kind)
            throw new System.Exception(StringTable.GetString2(29144));
        ((IFrameData)reader).Index = ConstantTable.Get(1);
    }

    public DataSourceKind Kind { get; private set; }

    protected ReceivedFrameData(ReceivedFrameData other): base(other)
    {
        if (other == null)
            throw new System.ArgumentNullException(StringTable.GetString2(29167));

        Kind = other.Kind;
    }
}
