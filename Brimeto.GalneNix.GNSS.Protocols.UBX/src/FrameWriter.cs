using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;
using Brimeto.GalneNix.Device.Framework.Frame;

/// <summary>
/// Encodes one outgoing UBX frame in the layout UBXFrameReceiver reads: two sync bytes, class,
/// identifier, the payload length low byte first, the payload, and the two bytes of the 8-bit
/// Fletcher checksum over class, identifier, length and payload.
/// </summary>
internal class FrameWriter : FrameSendDataBase, BitFrame
{
    private FrameCode code;

    public FrameWriter(FrameCode code)
        : base(ByteOrderType.LSB)
    {
        this.code = code;
    }

    /// <summary>
    /// Writes the sync bytes, the class and identifier of the code, and a zero length that
    /// Complete fills in.
    /// </summary>
    public void WriteHeader()
    {
        base.Add(0xB5);
        base.Add(0x62);
        base.Add((byte)((ushort)code >> 8));
        base.Add((byte)code);
        base.Add(0);
        base.Add(0);
    }

    void BitFrame.Add(ushort value)
    {
        FrameAccessor.Add(this, value);
    }

    void BitFrame.Add(uint value)
    {
        FrameAccessor.Add(this, value);
    }

    void BitFrame.Add(int value)
    {
        FrameAccessor.Add(this, value);
    }

    /// <summary>
    /// Fills in the payload length, then adds the checksum and completes the frame.
    /// </summary>
    public override void Complete()
    {
        int length = Count - 6;
        Store[4] = (byte)length;
        Store[5] = (byte)(length >> 8);

        byte checksumLow = 0;
        byte checksumHigh = 0;
        for (int i = 2; i < Count; i++)
        {
            checksumLow += Store[i];
            checksumHigh += checksumLow;
        }
        base.Add(checksumLow);
        base.Add(checksumHigh);

        base.Complete();
    }
}
