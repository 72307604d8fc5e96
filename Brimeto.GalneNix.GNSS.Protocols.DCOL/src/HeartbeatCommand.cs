/// <summary>
/// Sends command ConstantTable.Get(9) with an empty body, since FillFrame writes nothing.
/// </summary>
sealed class HeartbeatCommand : BasicFrameSender
{
    public HeartbeatCommand()
        : base((CommandCode)(ushort)ConstantTable.Get(9))
    { }

    protected override void FillFrame(FrameBuffer data)
    {
    }
}
