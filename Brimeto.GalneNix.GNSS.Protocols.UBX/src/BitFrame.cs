using Brimeto.GalneNix.Device.Framework.Frame;

/// <summary>
/// An outgoing frame as the commands write it: the header first, then the payload fields, then
/// Complete. FrameWriter is the frame that implements it.
/// </summary>
internal interface BitFrame : IFrameSendData
{
    void WriteHeader();

    void Add(byte value);

    void Add(ushort value);

    void Add(uint value);

    void Add(int value);

    void Complete();
}
