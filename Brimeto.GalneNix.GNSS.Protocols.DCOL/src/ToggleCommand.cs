/*
 * Sends command ConstantTable.Get(11) with either no body or one state byte. Which form is sent
 * depends on the constructor used.
 */
using Brimeto.GalneNix.Core.Framing;

sealed class ToggleCommand : BasicFrameSender
{
    /// <summary>
    /// Chooses between the empty and one-byte body; it is fixed at construction.
    /// </summary>
    private bool hasState;
    private byte state;

    public ToggleCommand()
        : base((CommandCode)(ushort)ConstantTable.Get(11))
    {
        // The state stays zero here, and whether it is sent depends on ConstantTable.Get(1) != 0.
        hasState = ConstantTable.Get(1) != 0;
    }

    public ToggleCommand(byte state)
        : base((CommandCode)(ushort)ConstantTable.Get(11))
    {
        // The overload taking a state sets hasState from ConstantTable.Get(0) != 0.
        hasState = ConstantTable.Get(0) != 0;
        this.state = state;
    }

    protected override void FillFrame(FrameBuffer data)
    {
        // When hasState is false the body stays empty.
        if (hasState)
        {
            FrameAccessor.Add(data, state);
        }
    }

    public enum ToggleState : int
    {
        Value0 = 0,
        Value1 = 1
    }
}
