/// <summary>
/// Sends command ConstantTable.Get(65) with an empty body, since FillFrame adds nothing.
/// </summary>
sealed class ResetCommand : BasicFrameSender
{
    public ResetCommand()
        : base((CommandCode)(ushort)ConstantTable.Get(65))
    { }

    protected override void FillFrame(FrameBuffer data)
    {
    }
}
