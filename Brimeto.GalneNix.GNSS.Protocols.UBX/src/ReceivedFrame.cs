using Brimeto.GalneNix.Device.Framework.Frame;

/// <summary>
/// A received UBX frame as the message decoders read it: the frame's id, payload bounds and
/// timestamp, and the typed readers that take the next payload field. UBXFrameReceiver is the
/// frame that implements it.
/// </summary>
internal interface ReceivedFrame : IFrameReceivedData
{
    short GetInt16Value();

    ushort GetUInt16Value();

    int GetInt32Value();

    uint GetUInt32Value();

    float GetSingleValue();

    double GetDoubleValue();
}
