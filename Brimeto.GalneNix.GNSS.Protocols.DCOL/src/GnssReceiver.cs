/*
 * Drives a GNSS receiver through a detection phase and then a data phase, routing events through a
 * ReceiverEventHub2 that is created on each Open. During detection, a receiver identification
 * event removes the detection handlers, attaches DataFactory's status events to this class's
 * handlers and starts device polling. A Closed event instead publishes an initialisation failure
 * and closes. On a connection that can send, an RtcCorrectionDevice answers hub events and takes
 * configure and request calls, and a one-shot timer publishes a device timeout unless frame data
 * arrives first. TearDown, reached from both Close and Dispose, undoes all of this wiring.
 */
using System;
using System.Threading;

using Brimeto.GalneNix.Core.Connections;
using Brimeto.GalneNix.GNSS.System.DeviceDetection;
using Brimeto.GalneNix.GNSS.Core.Data.Epoch;
using Brimeto.GalneNix.GNSS.Core.CorrectionEngine;
using Brimeto.GalneNix.GNSS.System.Core;
using Brimeto.GalneNix.GNSS.System.GNSS;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData;
using Brimeto.GalneNix.GNSS.System.GNSS.Device;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Device.Framework.Frame;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData;
using gnsscore = Brimeto.GalneNix.GNSS.Core;
using System.Collections.ObjectModel;

internal sealed partial class GnssReceiver : GNSSReceiverBase
{
    #region fields
    private const Int32 NMEA_WAIT = 3;
    /// <summary>
    /// Delay in milliseconds passed to the timeout timer, both in Open and in OnFrameDataReceived.
    /// </summary>
    private const Int32 NMEA_INITIAL_WAIT = 10000;

    /// <summary>
    /// Holds the pending timeout timer; it becomes null once the timeout fires, frame data arrives
    /// or TearDown runs. Each user swaps it to null before acting, so a null field means the
    /// timeout has already been dealt with.
    /// </summary>
    private Timer m_nmeaProcessTimer;

    private ICorrectionEngine CorrectionEngine { get; set; }

    private VersionSelector Versions { get; set; }

    private GNSSDataFactoryStateData StateData { get; set; }

    private ReceivedDataFactory2 ReceivedDataFactory { get; set; }

    private ReceiverDataFactory DataFactory { get; set; }

    private ReceivedDataConverter DataConverter { get; set; }

    private RtcCorrectionDevice CorrectionDevice { get; set; }

    private ReceiverEventHub2 EventHub { get; set; }

    private Int32 NmeaWait { get; set; }
    
    #endregion fields

	#region Construction
	#region .ctor
	/// <summary>
	/// Versions is shared with DataFactory here and with the correction device in Open.
	/// ReceivedDataFactory lives for the whole instance, while the hub, converter and device are
	/// rebuilt on every Open.
	/// </summary>
	public GnssReceiver(ICorrectionEngine correctionEngine)
	{
        CorrectionEngine = correctionEngine;
        Versions = new VersionSelector();
        StateData = new GNSSDataFactoryStateData();
        ReceivedDataFactory = new ReceivedDataFactory2();
        DataFactory = new ReceiverDataFactory(StateData, Versions);
    }
    #endregion
    #endregion

    #region Methods

    #region IGNSSReceiver Methods

    /// <summary>
    /// Opens the GNSS receiver.
    /// </summary>
    /// <param name="connection">Options used when connecting to the GNSS receiver device.</param>
    public override void Open(IConnection connection)
    {
        NmeaWait = NMEA_WAIT;
        ReceiverEventHub2 eventHub = new ReceiverEventHub2();

        // Without a send channel there is no correction device, so request routing and the
        // device-driven hub handlers are never attached.
        if (connection.CanSendData)
        {
            RtcCorrectionDevice device = new RtcCorrectionDevice(connection, CorrectionEngine, Versions);
            InstallRequestMethods(device);
            InstallDeviceEventedMethods(eventHub, device);
            CorrectionDevice = device;
        }

        // Attached for every connection, because identification or Closed decides whether
        // detection succeeds.
        InstallDevInfoEventedMethods(eventHub);
        ReceivedDataConverter converter = new ReceivedDataConverter(ReceivedDataFactory);
        InstallDataReader(converter, eventHub);
        InstallInputConverter(converter);
        // The hub starts only after all handlers are attached, and it is told whether the
        // connection can send.
        eventHub.Start(connection.CanSendData);
        EventHub = eventHub;
        DataConverter = converter;

        // EventHub and DataConverter are stored before base.Open, so handlers that read them after
        // the connection opens find them set.
        base.Open(connection);

        if (connection.CanSendData)
        {
            // A period of Timeout.Infinite makes the timer fire only once, 10000 ms after Open.
            m_nmeaProcessTimer = new Timer(new TimerCallback(OnNmeaProcessTimer), null, NMEA_INITIAL_WAIT, Timeout.Infinite);
        }

    }

    /// <summary>
    /// Closes the GNSS GNSS receiver.
    /// </summary>
    public override void Close()
    {
        // Release the timer, the connection and the handlers
        TearDown();

        // TearDown has already suspended the connection and cleared base.Connection before the
        // base close runs.
        base.Close();
    }

    #region IDisposable
    protected override void Dispose(Boolean disposing)
    {
        // TearDown nulls each field it releases, so a Dispose after Close finds nothing left and
        // its null checks skip the work.
        if (disposing)
        {
            // Release the timer, the connection and the handlers
            TearDown();
        }

        base.Dispose(disposing);
    }
    #endregion IDisposable

    #endregion

    #endregion

    #region IEventedMethods

    /// <summary>
    /// Maps each hub event to a correction device action during detection;
    /// UninstallDeviceEventedMethods removes the same pairs in reverse order. Removing with a new
    /// delegate works because delegates are equal when their target and method match.
    /// </summary>
    private void InstallDeviceEventedMethods(ReceiverEventHub2 eventHub, RtcCorrectionDevice device)
    {
        if (eventHub is null || device is null)
        {
            return;
        }

        eventHub.Connected += new ProtectedEventHandler(device.BeginCycle);
        eventHub.VersionReceived += new ProtectedEventHandler<Int32, IVersionInfo>(device.StartSession);
        eventHub.Reset += new ProtectedEventHandler(device.RequestStatus);
        eventHub.StatusCodeReceived += new ProtectedEventHandler<UInt16>(device.SendCommand);
        eventHub.RawDataReceived += new ProtectedEventHandler<Byte[]>(device.SendPayload);
        eventHub.MessageReceived += new ProtectedEventHandler<ReceiverDataView>(device.ApplyOutputOptions);
        eventHub.TimedOut += new ProtectedEventHandler(device.SendPortSetup);
        eventHub.ErrorReceived += new ProtectedEventHandler<Byte>(device.SendOutputRates);
        eventHub.Idle += new ProtectedEventHandler(device.ClearPending);
        eventHub.ReceiverIdentified += new ProtectedEventHandler<IReceiverInfo, IReceiverCapabilities>(device.ApplyReceiverInfo);
    }

    private void UninstallDeviceEventedMethods(ReceiverEventHub2 eventHub, RtcCorrectionDevice device)
    {
        if (eventHub is null || device is null)
        {
            return;
        }

        eventHub.ReceiverIdentified -= new ProtectedEventHandler<IReceiverInfo, IReceiverCapabilities>(device.ApplyReceiverInfo);
        eventHub.Idle -= new ProtectedEventHandler(device.ClearPending);
        eventHub.ErrorReceived -= new ProtectedEventHandler<Byte>(device.SendOutputRates);
        eventHub.TimedOut -= new ProtectedEventHandler(device.SendPortSetup);
        eventHub.MessageReceived -= new ProtectedEventHandler<ReceiverDataView>(device.ApplyOutputOptions);
        eventHub.RawDataReceived -= new ProtectedEventHandler<Byte[]>(device.SendPayload);
        eventHub.StatusCodeReceived -= new ProtectedEventHandler<UInt16>(device.SendCommand);
        eventHub.Reset -= new ProtectedEventHandler(device.RequestStatus);
        eventHub.VersionReceived -= new ProtectedEventHandler<Int32, IVersionInfo>(device.StartSession);
        eventHub.Connected -= new ProtectedEventHandler(device.BeginCycle);
    }

    /// <summary>
    /// Publish_onInfoReceived is subscribed to ReceiverIdentified before
    /// DataFactory.SetReceiverInfo, and the device's ApplyReceiverInfo, attached earlier in Open,
    /// comes before both.
    /// </summary>
    private void InstallDevInfoEventedMethods(ReceiverEventHub2 eventHub)
    {
        if (eventHub is null)
        {
            return;
        }

        eventHub.ReceiverIdentified += new ProtectedEventHandler<IReceiverInfo, IReceiverCapabilities>(Publish_onInfoReceived);
        eventHub.Closed += new ProtectedEventHandler(Publish_invalid);
        eventHub.ReceiverIdentified += new ProtectedEventHandler<IReceiverInfo, IReceiverCapabilities>(DataFactory.SetReceiverInfo);
        eventHub.MessageReceived += new ProtectedEventHandler<ReceiverDataView>(DataFactory.SetReceiverConfig);
    }

    private void UnInstallDevInfoEventedMethods(ReceiverEventHub2 eventHub)
    {
        if (eventHub is null)
        {
            return;
        }

        eventHub.MessageReceived -= new ProtectedEventHandler<ReceiverDataView>(DataFactory.SetReceiverConfig);
        eventHub.ReceiverIdentified -= new ProtectedEventHandler<IReceiverInfo, IReceiverCapabilities>(DataFactory.SetReceiverInfo);
        eventHub.Closed -= new ProtectedEventHandler(Publish_invalid);
        eventHub.ReceiverIdentified -= new ProtectedEventHandler<IReceiverInfo, IReceiverCapabilities>(Publish_onInfoReceived);
    }

    /// <summary>
    /// Attached only after identification, so only frame data that arrives after that point reaches
    /// OnFrameDataReceived and claims the timer.
    /// </summary>
    private void InstallLargeDataEventedMethods()
    {
        ReceivedDataFactory.DataReceived += new ProtectedEventHandler<IBasicDataSource>(OnFrameDataReceived);
    }

    private void UninstallLargeDataEventedMethods()
    {
        ReceivedDataFactory.DataReceived -= new ProtectedEventHandler<IBasicDataSource>(OnFrameDataReceived);
    }

    /// <summary>
    /// DataFactory status events reach this class's handlers only after identification;
    /// UninstallEventedMethods removes them in reverse order.
    /// </summary>
    private void InstallEventedMethods()
    {
        DataFactory.HardwareStatusReceived += new ProtectedEventHandler<IHardwareStatus>(this.OnHardwareStatusReceived);
        DataFactory.WeekTimeReceived += new ProtectedEventHandler<IWeekTime>(this.OnWeekTimeReceived);
        DataFactory.TrackingStateReceived += new ProtectedEventHandler<ITrackingState>(this.OnTrackingStateReceived);
        DataFactory.PositionSolutionReceived += new ProtectedEventHandler<IPositionSolution>(this.OnPositionSolutionReceived);
        DataFactory.RTCStatusReceived += new ProtectedEventHandler<IRTCStatus>(this.OnRTCStatusReceived);
        DataFactory.OmniStarStatusReceived += new ProtectedEventHandler<IRTCStatusOmniSTAR>(this.OnOmniSTARStatusReceived);
        DataFactory.SBASStatusReceived += new ProtectedEventHandler<IRTCStatusSBAS>(this.OnSBASStatusReceived);
        DataFactory.ItrfEpochStatusReceived += new ProtectedEventHandler<IRTCStatusITRFEpoch>(this.OnITRFEpochStatusReceived);
        DataFactory.RtxSubscriptionsReceived += new ProtectedEventHandler<ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription>>(this.OnRTXSubscriptionStatusReceived);
    }

    private void UninstallEventedMethods()
    {
        DataFactory.RtxSubscriptionsReceived -= new ProtectedEventHandler<ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription>>(this.OnRTXSubscriptionStatusReceived);
        DataFactory.ItrfEpochStatusReceived -= new ProtectedEventHandler<IRTCStatusITRFEpoch>(this.OnITRFEpochStatusReceived);
        DataFactory.SBASStatusReceived -= new ProtectedEventHandler<IRTCStatusSBAS>(this.OnSBASStatusReceived);
        DataFactory.OmniStarStatusReceived -= new ProtectedEventHandler<IRTCStatusOmniSTAR>(this.OnOmniSTARStatusReceived);
        DataFactory.RTCStatusReceived -= new ProtectedEventHandler<IRTCStatus>(this.OnRTCStatusReceived);
        DataFactory.PositionSolutionReceived -= new ProtectedEventHandler<IPositionSolution>(this.OnPositionSolutionReceived);
        DataFactory.TrackingStateReceived -= new ProtectedEventHandler<ITrackingState>(this.OnTrackingStateReceived);
        DataFactory.WeekTimeReceived -= new ProtectedEventHandler<IWeekTime>(this.OnWeekTimeReceived);
        DataFactory.HardwareStatusReceived -= new ProtectedEventHandler<IHardwareStatus>(this.OnHardwareStatusReceived);
    }

    /// <summary>
    /// Routes the base ConfigureData and RequestData events to the device, passes it received data
    /// and position solutions, and relays its internet status through OnInternetStatusReceived.
    /// These handlers stay attached after identification and are removed only by TearDown.
    /// </summary>
    private void InstallRequestMethods(RtcCorrectionDevice device)
    {
        if (device is null)
        {
            return;
        }

        ConfigureData += new ProtectedEventHandler<IGNSSSendData>(device.Configure);
        RequestData += new ProtectedEventHandler<IGNSSRequest>(device.Request);
        ReceivedDataFactory.DataReceived += new ProtectedEventHandler<IBasicDataSource>(device.HandleStateChange);
        DataFactory.PositionSolutionReceived += new ProtectedEventHandler<IPositionSolution>(device.ForwardPositionSolution);
        device.InternetStatusReceived += new ProtectedEventHandler<IRTCStatusInternet>(OnDeviceInternetStatusReceived);
    }

    private void UninstallRequestMethods(RtcCorrectionDevice device)
    {
        if (device is null)
        {
            return;
        }

        device.InternetStatusReceived -= new ProtectedEventHandler<IRTCStatusInternet>(OnDeviceInternetStatusReceived);
        DataFactory.PositionSolutionReceived -= new ProtectedEventHandler<IPositionSolution>(device.ForwardPositionSolution);
        ReceivedDataFactory.DataReceived -= new ProtectedEventHandler<IBasicDataSource>(device.HandleStateChange);
        RequestData -= new ProtectedEventHandler<IGNSSRequest>(device.Request);
        ConfigureData -= new ProtectedEventHandler<IGNSSSendData>(device.Configure);
    }

    #endregion IEventedMethods

    #region gps timer management

    /// <summary>
    /// A timer callback, which reports a timeout if no data arrived from the device in time.
    /// </summary>
    /// <param name="state">State of the timer.</param>
    private void OnNmeaProcessTimer(Object state)
    {
        // Taking and clearing the field first means a timer already claimed by OnFrameDataReceived
        // or TearDown publishes no timeout.
        Timer timer = m_nmeaProcessTimer;
        m_nmeaProcessTimer = null;
        if (timer is null)
        {
            // We have already received data from the GNSS receiver, so there is no timeout.
            return;
        }

        base.PublishDeviceTimeout();
    }
    #endregion gps timer management

    #region other imp

    private void Publish_onInfoReceived(IReceiverInfo info, IReceiverCapabilities capabilities)
    {
        ReceiverEventHub2 eventHub = EventHub;
        RtcCorrectionDevice device = CorrectionDevice;
        // Stopping the hub ends the detection phase before its handlers are detached.
        if (!(eventHub is null))
        {
            eventHub.Stop();
        }

        // This also removes the current handler, so identification is handled only once per Open.
        UninstallDeviceEventedMethods(eventHub, device);
        UnInstallDevInfoEventedMethods(eventHub);
        // Data-phase handlers replace the detection ones and stay on ReceivedDataFactory and
        // DataFactory until TearDown.
        InstallLargeDataEventedMethods();
        InstallEventedMethods();

        if (!(device is null))
        {
            // Null when the connection cannot send; in that case no polling starts.
            device.StartPolling();
        }

        // Notify any observers that we have an active and running GNSS receiver.
        base.PublishInitialised(info, capabilities);
    }

    /// <summary>
    /// Subscribed to the hub's Closed event only during detection. Close runs TearDown, so the hub,
    /// device and connection are released after the failure is published.
    /// </summary>
    private void Publish_invalid()
    {
        ReceiverEventHub2 eventHub = EventHub;
        if (eventHub != null)
        {
            eventHub.Stop();
        }

        // Publish the failure.
        base.PublishInitialiseFailed();

        // By closing the device we ensure that the GNSS instrument is cleanly
        // detached and further messages are not forwarded to that device.
        Close();

      }

    private void OnFrameDataReceived(IBasicDataSource data)
    {
        // We are connected to the receiver, so we don't need the NMEA timer.
        Timer timer = m_nmeaProcessTimer;
        // Clearing the field before rescheduling means that when the timer fires,
        // OnNmeaProcessTimer finds the field null and publishes nothing; later frames find null
        // and return at once.
        m_nmeaProcessTimer = null;
        if (timer is null)
        {
            return;
        }

        timer.Change(NMEA_INITIAL_WAIT, Timeout.Infinite);
    }

    private void OnDeviceInternetStatusReceived(IRTCStatusInternet rtcStatusInternet)
    {
        OnInternetStatusReceived(rtcStatusInternet);
    }

    private void TearDown()
    {
        // Each resource is copied to a local and its field nulled before release, so a second call
        // finds nothing to release.
        Timer timer = m_nmeaProcessTimer;
        m_nmeaProcessTimer = null;
        if (!(timer is null))
        {
            timer.Dispose();
        }

        IConnection connection = base.Connection;
        // The connection is suspended here, and base.Close runs afterwards with Connection already
        // null.
        base.Connection = null;
        if (!(connection is null))
        {
            connection.Suspend();
        }

        ReceiverEventHub2 eventHub = EventHub;
        EventHub = null;
        RtcCorrectionDevice device = CorrectionDevice;
        CorrectionDevice = null;
        ReceivedDataConverter converter = DataConverter;
        DataConverter = null;

        // All handlers are removed before the device and hub are disposed; the helpers that need
        // the hub or device return early when those are null.
        UninstallLargeDataEventedMethods();
        UninstallEventedMethods();
        UninstallDeviceEventedMethods(eventHub, device);
        UnInstallDevInfoEventedMethods(eventHub);
        UnInstallDataReader(converter, eventHub);
        UninstallRequestMethods(device);

        // Disposal comes last, once no handler can route events to the device or hub.
        if (!(device is null))
        {
            device.Dispose();
        }

        if (!(eventHub is null))
        {
            eventHub.Dispose();
        }
    }

    #endregion other imp
}
