/*
 * Relays the events of one ReceiverEventHub under its own event names, so subscribers can stay
 * attached to this object while the inner hub is created and dropped. Start builds a fresh hub,
 * wires each of its eleven events to a matching On method, and hands the hub a start stage plus
 * settings that carry this object. Each On method republishes on the corresponding public event.
 * Stop detaches the same handlers and drops the hub without disposing it, while Dispose disposes
 * the hub but leaves the handlers attached.
 */
using System;
using System.IO.Ports;
using System.Runtime;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.Protocols.DCOL;
using Brimeto.GalneNix.GNSS.System.Core;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;

internal sealed class ReceiverEventHub2 : IDisposable
{
	/// <summary>
	/// The inner hub is null before Start, after Stop and after Dispose. Its handlers target this
	/// object, so while they are attached the hub keeps this wrapper reachable.
	/// </summary>
	private ReceiverEventHub hub;

	/// <summary>
	/// The public events rename hub events, and the names do not line up one to one. Reset is fed
	/// by Hub.Stopped, TimedOut by Hub.Reset, Idle by Hub.Faulted and Closed by Hub.Idle, so check
	/// Start before relying on a name.
	/// </summary>
	public event Brimeto.GalneNix.Core.ProtectedEventHandler Connected;

	public event Brimeto.GalneNix.Core.ProtectedEventHandler<int, Brimeto.GalneNix.GNSS.System.Core.IVersionInfo> VersionReceived;

	public event Brimeto.GalneNix.Core.ProtectedEventHandler Reset;

	public event Brimeto.GalneNix.Core.ProtectedEventHandler<ushort> StatusCodeReceived;

	public event Brimeto.GalneNix.Core.ProtectedEventHandler<byte[]> RawDataReceived;

	public event Brimeto.GalneNix.Core.ProtectedEventHandler<ReceiverDataView> MessageReceived;

	public event Brimeto.GalneNix.Core.ProtectedEventHandler TimedOut;

	public event Brimeto.GalneNix.Core.ProtectedEventHandler<byte> ErrorReceived;

	public event Brimeto.GalneNix.Core.ProtectedEventHandler Idle;

	public event Brimeto.GalneNix.Core.ProtectedEventHandler<Brimeto.GalneNix.GNSS.System.GNSS.Data.IReceiverInfo, Brimeto.GalneNix.GNSS.System.GNSS.Data.IReceiverCapabilities> ReceiverIdentified;

	public event Brimeto.GalneNix.Core.ProtectedEventHandler Closed;

	public event Brimeto.GalneNix.Core.ProtectedEventHandler<IBasicDataSource> Received;

	private ReceiverEventHub Hub
	{
		get
		{
			return hub;
		}
		set
		{
			hub = value;
		}
	}

	public void Start(bool flag)
	{
		// The handlers are attached before Transition, so events raised while the session is
		// being attached already reach subscribers.
		ViewBase stage = new ReceiverStartStage();
		// Start overwrites any hub already held without detaching or disposing it, so call Stop or
		// Dispose before starting again.
		Hub = new ReceiverEventHub();
		Hub.Started += new Brimeto.GalneNix.Core.ProtectedEventHandler(OnConnected);
		Hub.VersionReceived += new Brimeto.GalneNix.Core.ProtectedEventHandler<int, Brimeto.GalneNix.GNSS.System.Core.IVersionInfo>(OnVersionReceived);
		Hub.Stopped += new Brimeto.GalneNix.Core.ProtectedEventHandler(OnReset);
		Hub.ValueReceived += new Brimeto.GalneNix.Core.ProtectedEventHandler<ushort>(OnStatusCodeReceived);
		Hub.DataReceived += new Brimeto.GalneNix.Core.ProtectedEventHandler<byte[]>(OnRawDataReceived);
		Hub.StatusChanged += new Brimeto.GalneNix.Core.ProtectedEventHandler<ReceiverDataView>(OnMessageReceived);
		Hub.Reset += new Brimeto.GalneNix.Core.ProtectedEventHandler(OnTimedOut);
		Hub.ByteReceived += new Brimeto.GalneNix.Core.ProtectedEventHandler<byte>(OnErrorReceived);
		Hub.Faulted += new Brimeto.GalneNix.Core.ProtectedEventHandler(OnIdle);
		Hub.ReceiverInfoReceived += new Brimeto.GalneNix.Core.ProtectedEventHandler<Brimeto.GalneNix.GNSS.System.GNSS.Data.IReceiverInfo, Brimeto.GalneNix.GNSS.System.GNSS.Data.IReceiverCapabilities>(OnReceiverIdentified);
		Hub.Idle += new Brimeto.GalneNix.Core.ProtectedEventHandler(OnClosed);
		// The flag reaches the hub only through these settings, and Header hands this wrapper to
		// the hub along with them.
		ReceiveSettings settings = new ReceiveSettings(flag);
		settings.Header = this;
		Hub.Transition(stage, settings);
	}

	public void Stop()
	{
		if (Hub == null)
		{
			return;
		}
		// Each removal builds a new delegate, which still matches the one added in Start because
		// delegate equality compares target and method. Handlers are removed in the reverse of
		// their attachment order.
		Hub.Idle -= new Brimeto.GalneNix.Core.ProtectedEventHandler(OnClosed);
		Hub.ReceiverInfoReceived -= new Brimeto.GalneNix.Core.ProtectedEventHandler<Brimeto.GalneNix.GNSS.System.GNSS.Data.IReceiverInfo, Brimeto.GalneNix.GNSS.System.GNSS.Data.IReceiverCapabilities>(OnReceiverIdentified);
		Hub.Faulted -= new Brimeto.GalneNix.Core.ProtectedEventHandler(OnIdle);
		Hub.ByteReceived -= new Brimeto.GalneNix.Core.ProtectedEventHandler<byte>(OnErrorReceived);
		Hub.Reset -= new Brimeto.GalneNix.Core.ProtectedEventHandler(OnTimedOut);
		Hub.StatusChanged -= new Brimeto.GalneNix.Core.ProtectedEventHandler<ReceiverDataView>(OnMessageReceived);
		Hub.DataReceived -= new Brimeto.GalneNix.Core.ProtectedEventHandler<byte[]>(OnRawDataReceived);
		Hub.ValueReceived -= new Brimeto.GalneNix.Core.ProtectedEventHandler<ushort>(OnStatusCodeReceived);
		Hub.Stopped -= new Brimeto.GalneNix.Core.ProtectedEventHandler(OnReset);
		Hub.VersionReceived -= new Brimeto.GalneNix.Core.ProtectedEventHandler<int, Brimeto.GalneNix.GNSS.System.Core.IVersionInfo>(OnVersionReceived);
		Hub.Started -= new Brimeto.GalneNix.Core.ProtectedEventHandler(OnConnected);
		// The hub is dropped here but not disposed, so a later Dispose finds null and releases
		// nothing.
		Hub = null;
	}

	public void Dispose()
	{
		// Whether the hub is released depends on ConstantTable.Get(0) being nonzero. When it is
		// zero, Dispose(bool) returns at once and only finalization is suppressed.
		Dispose(ConstantTable.Get(0) != 0);
		GC.SuppressFinalize(this);
	}

	private void Dispose(bool disposing)
	{
		if (!disposing)
		{
			return;
		}
		// Unlike Stop, this path does not detach the handlers that Start added; it only disposes
		// the hub and clears the field.
		ReceiverEventHub current = Hub;
		if (current != null)
		{
			Hub.Dispose();
			Hub = null;
		}
	}

	/// <summary>
	/// Each On method is public and only republishes through
	/// ProtectedEventHandlerExtensions.Publish, so code outside the hub can raise the public events
	/// as well.
	/// </summary>
	public void OnConnected()
	{
		Brimeto.GalneNix.Core.ProtectedEventHandlerExtensions.Publish(this.Connected);
	}

	/// <summary>
	/// Both arguments are passed on unchanged and in the same order.
	/// </summary>
	public void OnVersionReceived(int d, Brimeto.GalneNix.GNSS.System.Core.IVersionInfo i)
	{
		Brimeto.GalneNix.Core.ProtectedEventHandlerExtensions.Publish<int, Brimeto.GalneNix.GNSS.System.Core.IVersionInfo, int, Brimeto.GalneNix.GNSS.System.Core.IVersionInfo>(this.VersionReceived, d, i);
	}

	public void OnReset()
	{
		Brimeto.GalneNix.Core.ProtectedEventHandlerExtensions.Publish(this.Reset);
	}

	/// <summary>
	/// This is fed by Hub.ValueReceived.
	/// </summary>
	public void OnStatusCodeReceived(ushort d)
	{
		Brimeto.GalneNix.Core.ProtectedEventHandlerExtensions.Publish<ushort, ushort>(this.StatusCodeReceived, d);
	}

	public void OnRawDataReceived(byte[] d)
	{
		Brimeto.GalneNix.Core.ProtectedEventHandlerExtensions.Publish<byte[], byte[]>(this.RawDataReceived, d);
	}

	/// <summary>
	/// This is fed by the hub's StatusChanged event, and the view is forwarded as is.
	/// </summary>
	public void OnMessageReceived(ReceiverDataView d)
	{
		Brimeto.GalneNix.Core.ProtectedEventHandlerExtensions.Publish<ReceiverDataView, ReceiverDataView>(this.MessageReceived, d);
	}

	public void OnTimedOut()
	{
		Brimeto.GalneNix.Core.ProtectedEventHandlerExtensions.Publish(this.TimedOut);
	}

	/// <summary>
	/// This is fed by Hub.ByteReceived, and the byte is forwarded unchanged.
	/// </summary>
	public void OnErrorReceived(byte d)
	{
		Brimeto.GalneNix.Core.ProtectedEventHandlerExtensions.Publish<byte, byte>(this.ErrorReceived, d);
	}

	public void OnIdle()
	{
		Brimeto.GalneNix.Core.ProtectedEventHandlerExtensions.Publish(this.Idle);
	}

	public void OnReceiverIdentified(Brimeto.GalneNix.GNSS.System.GNSS.Data.IReceiverInfo d, Brimeto.GalneNix.GNSS.System.GNSS.Data.IReceiverCapabilities i)
	{
		Brimeto.GalneNix.Core.ProtectedEventHandlerExtensions.Publish<Brimeto.GalneNix.GNSS.System.GNSS.Data.IReceiverInfo, Brimeto.GalneNix.GNSS.System.GNSS.Data.IReceiverCapabilities, Brimeto.GalneNix.GNSS.System.GNSS.Data.IReceiverInfo, Brimeto.GalneNix.GNSS.System.GNSS.Data.IReceiverCapabilities>(this.ReceiverIdentified, d, i);
	}

	public void OnClosed()
	{
		Brimeto.GalneNix.Core.ProtectedEventHandlerExtensions.Publish(this.Closed);
	}

	/// <summary>
	/// Start wires no hub event to this method, so Received is raised only when
	/// OnPacketReceived is called directly.
	/// </summary>
	public void OnPacketReceived(IBasicDataSource d)
	{
		Brimeto.GalneNix.Core.ProtectedEventHandlerExtensions.Publish<IBasicDataSource, IBasicDataSource>(this.Received, d);
	}
}
