/*
 * Sends command ConstantTable.Get(193): a leading constant byte followed by the stored text.
 */
using Brimeto.GalneNix.Core.Framing;

sealed class TextCommand : BasicFrameSender
{
    private string text;

    public TextCommand(string text)
        : base((CommandCode)(ushort)ConstantTable.Get(193))
    {
        this.text = text;
    }

    protected override void FillFrame(FrameBuffer data)
    {
        FrameAccessor.Add(data, (byte)ConstantTable.Get(1));
        // The boolean comes from ConstantTable.Get(1) != 0 and is passed to the string overload of
        // Add.
        FrameAccessor.Add(data, text, ConstantTable.Get(1) != 0);

    }
}
