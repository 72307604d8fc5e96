/*
 * Builds a command frame whose code comes from ConstantTable.Get(182), carrying a kind byte and,
 * for some kinds, a content array. The constructors only store kind and content. FillFrame writes
 * the kind first and then decides from it whether the content follows.
 */
using Brimeto.GalneNix.Core.Framing;

sealed class DataCommand : BasicFrameSender
{
    private byte kind;
    private byte[] content;

    private byte Kind
    {
        get { return kind; }
        set { kind = value; }
    }

    private byte[] Content
    {
        get { return content; }
        set { content = value; }
    }

    public DataCommand(byte kind, byte[] content)
        : base((CommandCode)(ushort)ConstantTable.Get(182))
    {
        Kind = kind;
        Content = content;
    }

    /// <summary>
    /// Takes its kind from ConstantTable.Get(7) and leaves Content null, so which body FillFrame
    /// writes depends on what that kind turns out to be.
    /// </summary>
    public DataCommand()
        : base((CommandCode)(ushort)ConstantTable.Get(182))
    {
        Kind = (byte)ConstantTable.Get(7);
        Content = null;
    }

    protected override void FillFrame(FrameBuffer data)
    {
        FrameAccessor.Add(data, Kind);
        // Only kinds 0 and 2 append Content, each with a different short argument from
        // ConstantTable. Any other kind, including the listed value 4, sends the kind byte alone
        // and never reads Content.
        switch ((DataKind)Kind)
        {
            case DataKind.Value0:
                FrameAccessor.Add(data, Content, (short)ConstantTable.Get(8));
                break;
            case DataKind.Value2:
                FrameAccessor.Add(data, Content, (short)ConstantTable.Get(18));
                break;
        }
    }

    public enum DataKind : byte
    {
        Value0 = 0,
        Value2 = 2,
        Value4 = 4
    }
}
