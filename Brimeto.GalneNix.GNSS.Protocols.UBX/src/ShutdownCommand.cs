using System;

/// <summary>
/// Shutdown command without payload
/// </summary>
internal sealed class ShutdownCommand : OutgoingFrame
{
    public ShutdownCommand()
        : base((FrameCode)(UInt16)BitReader.bas(1))
    {
    }

    #region Protected methods

    /// <summary>
    /// Add frame specific data
    /// </summary>
    /// <param name="frameData">Frame data</param>
    protected override void WritePayload(BitFrame frameData)
    {
        // Empty payload, just like RestartCommand; only the header code differs.
        frameData.WriteHeader();
        frameData.Complete();
    }

    #endregion
}
