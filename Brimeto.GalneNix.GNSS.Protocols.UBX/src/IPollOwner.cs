using Brimeto.GalneNix.GNSS.System.GNSS.Data;

/// <summary>
/// What a polling step may ask of the poller that runs it (Poller): move on to the next step, arm
/// or stop the retry timer, and raise the polling events.
/// </summary>
internal interface IPollOwner
{
    PollJob Job { get; }

    void Schedule(PollJob job, PollRequest request);

    void StartTimer(int dueTime);

    void StopTimer();

    void RaiseTick();

    void RaiseError(string message);

    void RaiseReceiverInfoUpdated(IReceiverInfo info, ReceiverCapabilityFlags flags);

    void RaiseFinished();
}
