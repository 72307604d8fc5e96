/*
 * Runs one polling job at a time and, when a job asks for it, restarts the run from a fresh
 * InitialStep after a one-shot timer delay. Jobs get this poller as Owner and report back through
 * the Raise methods, each of which publishes the matching event. The restart timer is only created
 * while the request is enabled.
 */
using System;
using System.Threading;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;

/// <summary>
/// Runs the polling jobs one at a time and restarts them by timer.
/// </summary>
internal sealed class Poller
    : IDisposable, IPollOwner
{
    #region Events

    public event ProtectedEventHandler Tick;

    public event ProtectedEventHandler<string> Error;

    public event ProtectedEventHandler<IReceiverInfo, ReceiverCapabilityFlags> ReceiverInfoUpdated;

    public event ProtectedEventHandler Finished;
    #endregion Events

    private Timer m_Timer;

    public PollJob Job { get; set; }

    /// <summary>
    /// Any current job is cancelled before the new one is taken, and a null job leaves the poller
    /// idle. The job runs synchronously inside this call, so its events can fire before Schedule
    /// returns.
    /// </summary>
    public void Schedule(PollJob job, PollRequest request)
    {
        if (Job != null)
        {
            Job.Cancel();
        }
        Job = null;

        if (job == null)
            return;

        job.Request = request;
        job.Owner = this;
        Job = job;
        Job.Execute();
    }

    public void RaiseTick()
    {
        Tick.Publish();
    }

    public void RaiseError(string message)
    {
        Error.Publish(message);
    }

    public void RaiseReceiverInfoUpdated(IReceiverInfo info, ReceiverCapabilityFlags flags)
    {
        ReceiverInfoUpdated.Publish(info, flags);
    }

    public void RaiseFinished()
    {
        Finished.Publish();
    }

    /// <summary>
    /// Job must be set before this is called. A period of Timeout.Infinite makes the timer fire
    /// once, after dueTime milliseconds. A disabled request creates no timer.
    /// </summary>
    public void StartTimer(int dueTime)
    {
        if (!Job.Request.IsEnabled)
            return;

        m_Timer = new Timer(new TimerCallback(OnTimer), this, dueTime, Timeout.Infinite);
    }

    public void StopTimer()
    {
        if (!Job.Request.IsEnabled)
            return;

        if (m_Timer == null)
            return;

        m_Timer.Dispose();
        m_Timer = null;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Restart()
    {
        StopTimer();
        Schedule(new InitialStep(), Job.Request);
    }

    /// <summary>
    /// This runs on a thread-pool thread. state is the poller passed to the Timer constructor, and
    /// the restart reuses its current request.
    /// </summary>
    private static void OnTimer(object state)
    {
        if (state == null)
            return;

        ((Poller)state).Restart();
    }

    private void Dispose(bool disposing)
    {
        if (!disposing)
            return;

        if (m_Timer != null)
        {
            m_Timer.Dispose();
            m_Timer = null;
        }
    }
}
