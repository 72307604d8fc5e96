/// <summary>
/// Sends command ConstantTable.Get(111) with an empty body; FillFrame adds no bytes.
/// </summary>
sealed class NoOpCommand : BasicFrameSender
{
    public NoOpCommand()
        : base((CommandCode)(ushort)ConstantTable.Get(111))
    { }

    protected override void FillFrame(FrameBuffer data)
    {
    }
}
