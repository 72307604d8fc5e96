/// <summary>
/// One step of the polling run.
/// </summary>
internal abstract class PollJob
{
    /// <summary>
    /// Called by Poller.Schedule after Request and Owner are assigned.
    /// </summary>
    public abstract void Execute();

    public PollRequest Request { get; set; }

    public IPollOwner Owner { get; set; }

    public PollJob()
    {
    }

    public PollJob(PollRequest request)
    {
        Request = request;
    }

    /// <summary>
    /// Default does nothing; steps override it to stop their own work.
    /// </summary>
    public virtual void Cancel()
    {
    }
}
