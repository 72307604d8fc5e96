/*
 * Starts receiver polling by creating a Poller, subscribing to its events and scheduling a
 * ReceiverStartStep. Each poller event is then published again under this class's own name: Tick
 * as Started, Error as StatusChanged, ReceiverInfoUpdated as ReceiverInfoChanged and Finished as
 * Completed. Stop or Dispose releases the poller together with any pending restart timer.
 * DataReceived has no poller source here and fires only through RaiseDataReceived.
 */
using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;

/// <summary>
/// Hosts the receiver polling and passes its events on.
/// </summary>
internal sealed class PollingHost
    : IDisposable
{
    #region Events

    public event ProtectedEventHandler Started;

    public event ProtectedEventHandler<string> StatusChanged;

    public event ProtectedEventHandler<IReceiverInfo, ReceiverCapabilityFlags> ReceiverInfoChanged;

    public event ProtectedEventHandler Completed;

    public event ProtectedEventHandler<IReceivedMessage> DataReceived;
    #endregion

    #region Commands

    private Poller m_CommandHandler;

    #endregion // Commands

    #region Full Constructor

    /// <summary>
    /// enabled decides whether the poller may arm its restart timer. Each call builds a new poller
    /// and a new request.
    /// </summary>
    public void Start(bool enabled)
    {
        PollJob job = new ReceiverStartStep();
        m_CommandHandler = new Poller();

        // Subscribe to events from our own poller
        m_CommandHandler.Tick +=
            new ProtectedEventHandler(RaiseStarted);
        m_CommandHandler.Error +=
            new ProtectedEventHandler<string>(RaiseStatusChanged);
        m_CommandHandler.ReceiverInfoUpdated +=
            new ProtectedEventHandler<IReceiverInfo, ReceiverCapabilityFlags>(RaiseReceiverInfoChanged);
        m_CommandHandler.Finished +=
            new ProtectedEventHandler(RaiseCompleted);

        // Owner gives code that holds the request a way back to this host. The subscriptions above
        // must be in place first, because Schedule runs the job at once and it may raise events
        // before Start returns.
        var request = new PollRequest(enabled);
        request.Owner = this;
        m_CommandHandler.Schedule(job, request);
    }

    /// <summary>
    /// Tidy up the polling part.
    /// </summary>
    public void Stop()
    {
        if (m_CommandHandler == null)
            return;

        // Removing a newly created delegate still works, because delegates compare equal when they
        // wrap the same method on the same target.
        m_CommandHandler.Finished -=
            new ProtectedEventHandler(RaiseCompleted);
        m_CommandHandler.ReceiverInfoUpdated -=
            new ProtectedEventHandler<IReceiverInfo, ReceiverCapabilityFlags>(RaiseReceiverInfoChanged);
        m_CommandHandler.Error -=
            new ProtectedEventHandler<string>(RaiseStatusChanged);
        m_CommandHandler.Tick -=
            new ProtectedEventHandler(RaiseStarted);

        // The poller is disposed and released, so a pending timer does not keep running.
        m_CommandHandler.Dispose();
        m_CommandHandler = null;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    #endregion // Full Constructor

    #region IDisposable Members

    /// <summary>
    /// Unlike Stop, this disposes the poller without unsubscribing from its events.
    /// </summary>
    private void Dispose(Boolean disposing)
    {
        if (disposing == false)
            return;

        if (m_CommandHandler != null)
        {
            m_CommandHandler.Dispose();
        }

        m_CommandHandler = null;
    }
    #endregion // IDisposable Members

    #region Events

    public void RaiseStarted()
    {
        // Pass the event on
        Started.Publish();
    }

    public void RaiseStatusChanged(string msg)
    {
        // Pass the event on
        StatusChanged.Publish(msg);
    }

    public void RaiseReceiverInfoChanged(IReceiverInfo info, ReceiverCapabilityFlags flags)
    {
        // Pass the event on
        ReceiverInfoChanged.Publish(info, flags);
    }

    public void RaiseCompleted()
    {
        // Pass the event on
        Completed.Publish();
    }

    public void RaiseDataReceived(IReceivedMessage data)
    {
        // Pass the event on
        DataReceived.Publish(data);
    }
    #endregion // Events
}
