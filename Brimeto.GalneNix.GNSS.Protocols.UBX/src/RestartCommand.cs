using System;

/// <summary>
/// Restart command without payload
/// </summary>
internal sealed class RestartCommand : OutgoingFrame
{
    public RestartCommand()
        : base((FrameCode)(UInt16)BitReader.bas(0))
    {
    }

    #region Protected methods

    /// <summary>
    /// Add frame specific data
    /// </summary>
    /// <param name="frameData">Frame data</param>
    protected override void WritePayload(BitFrame frameData)
    {
        // No payload is written: the frame is started and completed right away.
        frameData.WriteHeader();
        frameData.Complete();
    }

    #endregion
}
