/*
 * Sends command ConstantTable.Get(51) with a two-byte body: the caller's value followed by a
 * constant.
 */
using Brimeto.GalneNix.Core.Framing;

sealed class PairCommand : BasicFrameSender
{
    private byte value;

    public PairCommand(byte value)
        : base((CommandCode)(ushort)ConstantTable.Get(51))
    {
        this.value = value;
    }

    /// <summary>
    /// The trailing byte comes from ConstantTable.Get(1) and does not depend on value.
    /// </summary>
    protected override void FillFrame(FrameBuffer data)
    {
        FrameAccessor.Add(data, value);
        FrameAccessor.Add(data, (byte)ConstantTable.Get(1));
    }

    public enum PairKind : int
    {
        Value4 = 4,
        Value7 = 7,
        Value11 = 11
    }
}
