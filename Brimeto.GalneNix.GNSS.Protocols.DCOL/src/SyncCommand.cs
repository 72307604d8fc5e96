/*
 * Sends command ConstantTable.Get(90) whose body repeats one constant byte.
 */
using Brimeto.GalneNix.Core.Framing;

sealed class SyncCommand : BasicFrameSender
{
    public SyncCommand()
        : base((CommandCode)(ushort)ConstantTable.Get(90))
    { }

    protected override void FillFrame(FrameBuffer data)
    {
        // The count is fixed at eight, and every byte is ConstantTable.Get(1).
        for (int count = 0; count < 8; count++)
        {
            FrameAccessor.Add(data, (byte)ConstantTable.Get(1));
        }
    }
}
