/*
 * Turns each overridden receiver call into a matching event published through
 * ProtectedEventHandlerExtensions.Publish, and tracks one active view that Transition replaces. It
 * also runs a one-shot timer: StartTimeout arms it, and when it fires it clears itself and moves
 * to a new RestartStage that carries over the current view's settings. The active view and the
 * timer are shared by these paths, so a view must be active before either timeout method is
 * called.
 */
using System;
using System.Threading;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.Protocols.DCOL;
using Brimeto.GalneNix.GNSS.System.Core;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;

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

    /// <summary>
    /// Backed by _session; Transition sets it, and the timeout methods read its Content.
    /// </summary>
    public override ViewBase ActiveView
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

    /// <summary>
    /// The outgoing view gets Initialize before it is dropped, and a null view leaves no view
    /// active.
    /// </summary>
    public override void Transition(ViewBase view, ReceiveSettings settings)
    {
        if (ActiveView != null)
        {
            ActiveView.Initialize();
        }
        ActiveView = null;
        if (view == null)
        {
            return;
        }
        // Content and Label are set before Enter so the new view sees its settings and this hub
        // when it starts.
        view.Content = settings;
        view.Label = this;
        ActiveView = view;
        ActiveView.Enter();
    }

    public override void SendStartRequest()
    {
        ProtectedEventHandlerExtensions.Publish(Started);
    }

    public override void QueryPorts(int index, IVersionInfo versionInfo)
    {
        ProtectedEventHandlerExtensions.Publish(VersionReceived, index, versionInfo);
    }

    public override void RequestReceiverType()
    {
        ProtectedEventHandlerExtensions.Publish(Stopped);
    }

    public override void SelectReceiverId(ushort value)
    {
        ProtectedEventHandlerExtensions.Publish(ValueReceived, value);
    }

    public override void RequestMode(byte[] data)
    {
        ProtectedEventHandlerExtensions.Publish(DataReceived, data);
    }

    public override void RequestMessages(ReceiverDataView status)
    {
        ProtectedEventHandlerExtensions.Publish(StatusChanged, status);
    }

    public override void RequestFirmwareInfo()
    {
        ProtectedEventHandlerExtensions.Publish(Reset);
    }

    public override void RequestSequence(byte value)
    {
        ProtectedEventHandlerExtensions.Publish(ByteReceived, value);
    }

    public override void EnterIdle()
    {
        ProtectedEventHandlerExtensions.Publish(Faulted);
    }

    public override void SetReceiverInfo(IReceiverInfo receiverInfo, IReceiverCapabilities receiverCapabilities)
    {
        ProtectedEventHandlerExtensions.Publish(ReceiverInfoReceived, receiverInfo, receiverCapabilities);
    }

    public void RaiseIdle()
    {
        ProtectedEventHandlerExtensions.Publish(Idle);
    }

    /// <summary>
    /// The period of -1 means the timer fires once, dueTime milliseconds after this call. No timer
    /// is created while the active view's Content is not valid.
    /// </summary>
    public override void StartTimeout(int dueTime)
    {
        if (!ActiveView.Content.IsValid)
        {
            return;
        }
        _receiverDetailsTimer = new Timer(OnPollingTimer, this, dueTime, -1);
    }

    /// <summary>
    /// The same validity check applies here, so a timer stays armed if Content became invalid after
    /// StartTimeout.
    /// </summary>
    public override void StopTimeout()
    {
        if (!ActiveView.Content.IsValid)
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

    public void Dispose()
    {
        Dispose(ConstantTable.Get(0) != 0);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Runs on the timer's thread. It clears the timer first, then restarts with the same settings
    /// object the current view holds.
    /// </summary>
    private void TimerFinished()
    {
        StopTimeout();
        Transition(new RestartStage(), ActiveView.Content);
    }

    /// <summary>
    /// state is the hub that StartTimeout passed to the Timer constructor.
    /// </summary>
    private static void OnPollingTimer(object state)
    {
        if (state == null)
        {
            return;
        }
        ((ReceiverEventHub)state).TimerFinished();
    }

    /// <summary>
    /// The timer is released only when disposing is true.
    /// </summary>
    private void Dispose(bool disposing)
    {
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
