/*
 * Sends command ConstantTable.Get(132) with a two-byte body holding the caller's first and second
 * bytes.
 */
using Brimeto.GalneNix.Core.Framing;

sealed class TwoByteCommand : BasicFrameSender
{
    private byte first;
    private byte second;

    public TwoByteCommand(byte first, byte second)
        : base((CommandCode)(ushort)ConstantTable.Get(132))
    {
        this.first = first;
        this.second = second;
    }

    /// <summary>
    /// first is written before second; swapping the constructor arguments swaps them on the wire.
    /// </summary>
    protected override void FillFrame(FrameBuffer data)
    {
        FrameAccessor.Add(data, first);
        FrameAccessor.Add(data, second);
    }
}
