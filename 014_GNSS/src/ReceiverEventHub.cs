using System;
using System.Threading;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.System.Core;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;

/// <summary>
/// Publishes receiver link events and owns the current session stage and its one-shot polling
/// timer.
/// </summary>
internal sealed class ReceiverEventHub : ReceiverBase, IDisposable
{
    private Timer _receiverDetailsTimer;
    private ViewBase _session;

    public event ProtectedEventHandler Started;

    public event ProtectedEventHandler<int, IVersionInfo> VersionReceived;

    public event ProtectedEventHandler Stopped;

    public event ProtectedEventHandler<ushort> ValueReceived;

    public event ProtectedEventHandler<byte[]> DataReceived;

    public event ProtectedEventHandler<ReceiverDataView> StatusChanged;

    public event ProtectedEventHandler Reset;

    public event ProtectedEventHandler<byte> ByteReceived;

    public event ProtectedEventHandler Faulted;

    public event ProtectedEventHandler<IReceiverInfo, IReceiverCapabilities> ReceiverInfoReceived;

    public event ProtectedEventHandler Idle;

    public ViewBase Session
    {
        get
        {
            return _session;
        }
        set
        {
            _session = value;
        }
    }

    public void AttachSession(ViewBase view, ReceiveSettings settings)
    {
        // The outgoing stage gets Initialize before it is dropped. Passing a null view leaves no
        // session attached.
        if (Session != null)
        {
            Session.Initialize();
        }
        Session = null;
        if (view == null)
        {
            return;
        }
        // Settings and the hub are assigned before Activate, so the new stage has both when it
        // activates.
        view.Content = settings;
        view.Label = this;
        Session = view;
        Session.Activate();
    }

    public void RaiseStarted()
    {
        ProtectedEventHandlerExtensions.Publish(Started);
    }

    public void RaiseVersionReceived(int index, IVersionInfo versionInfo)
    {
        ProtectedEventHandlerExtensions.Publish(VersionReceived, index, versionInfo);
    }

    public void RaiseStopped()
    {
        ProtectedEventHandlerExtensions.Publish(Stopped);
    }

    public void RaiseValueReceived(ushort value)
    {
        ProtectedEventHandlerExtensions.Publish(ValueReceived, value);
    }

    public void RaiseDataReceived(byte[] data)
    {
        ProtectedEventHandlerExtensions.Publish(DataReceived, data);
    }

    public void RaiseStatusChanged(ReceiverDataView status)
    {
        ProtectedEventHandlerExtensions.Publish(StatusChanged, status);
    }

    public void RaiseReset()
    {
        ProtectedEventHandlerExtensions.Publish(Reset);
    }

    public void RaiseByteReceived(byte value)
    {
        ProtectedEventHandlerExtensions.Publish(ByteReceived, value);
    }

    public void RaiseFaulted()
    {
        ProtectedEventHandlerExtensions.Publish(Faulted);
    }

    public void RaiseReceiverInfoReceived(IReceiverInfo receiverInfo, IReceiverCapabilities receiverCapabilities)
    {
        ProtectedEventHandlerExtensions.Publish(ReceiverInfoReceived, receiverInfo, receiverCapabilities);
    }

    public void RaiseIdle()
    {
        ProtectedEventHandlerExtensions.Publish(Idle);
    }

    public void StartPolling(int dueTime)
    {
        // Needs an attached session. When its settings are invalid, no timer is created.
        if (!Session.Content.IsValid)
        {
            return;
        }
        // A period of -1 makes the timer fire once, dueTime milliseconds from now. The hub is
        // passed as state so the static callback can reach it.
        _receiverDetailsTimer = new Timer(OnPollingTimer, this, dueTime, -1);
    }

    public void StopPolling()
    {
        // Does nothing when the settings are invalid, so a running timer is then kept.
        if (!Session.Content.IsValid)
        {
            return;
        }
        // Stopping again after a stop does nothing.
        if (_receiverDetailsTimer == null)
        {
            return;
        }
        _receiverDetailsTimer.Dispose();
        _receiverDetailsTimer = null;
    }

    public void Dispose()
    {
        Dispose(ConstantTable.Get(0) != 0);
        GC.SuppressFinalize(this);
    }

    private void TimerFinished()
    {
        StopPolling();
        // Polling is stopped before the restart stage is attached, and that stage reuses the
        // current session's settings.
        AttachSession(new RestartStage(), Session.Content);
    }

    private static void OnPollingTimer(object state)
    {
        // A callback without state is ignored.
        if (state == null)
        {
            return;
        }
        ((ReceiverEventHub)state).TimerFinished();
    }

    private void Dispose(bool disposing)
    {
        // Only the disposing path releases the timer.
        if (!disposing)
        {
            return;
        }
        if (_receiverDetailsTimer == null)
        {
            return;
        }
        _receiverDetailsTimer.Dispose();
        _receiverDetailsTimer = null;
    }
}
