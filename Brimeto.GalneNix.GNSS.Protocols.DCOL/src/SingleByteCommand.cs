/*
 * Sends command ConstantTable.Get(74) with a body of exactly one caller-supplied byte, written as
 * given.
 */
using Brimeto.GalneNix.Core.Framing;

sealed class SingleByteCommand : BasicFrameSender
{
    private byte value;

    public SingleByteCommand(byte value)
        : base((CommandCode)(ushort)ConstantTable.Get(74))
    {
        this.value = value;
    }

    protected override void FillFrame(FrameBuffer data)
    {
        FrameAccessor.Add(data, value);
    }
}
