/*
 * Connects an internet correction engine to a receiver connection. Correction bytes from the
 * engine are written straight to the connection, and engine status is republished as
 * RtcStatusChanged events. Configuration reaches the receiver as transactions of commands. Until
 * Attach signals the ready event, settings are held in a FIFO buffer guarded by a second event.
 * Attach then posts default settings and the buffered items to the work queue, starts a periodic
 * heartbeat and marks the output ready. After that, settings are sent at once. Dispose stops the
 * heartbeat, detaches from the engine, disposes it and closes both events.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Connections;
using Brimeto.GalneNix.GNSS.Core.CorrectionEngine;
using Brimeto.GalneNix.GNSS.Core.Data.Epoch;
using Brimeto.GalneNix.GNSS.Corrections;
using Brimeto.GalneNix.GNSS.System;
using Brimeto.GalneNix.GNSS.System.Core;
using Brimeto.GalneNix.GNSS.System.GNSS;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;
using Brimeto.GalneNix.GNSS.System.GNSS.Device;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.SendData;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData;

// ReSharper disable PossibleMultipleEnumeration

internal sealed class InternetCorrectionsOutput : GNSSOutputBuilderBase, IDisposable
{
    #region Constants

    private const byte SYNCHRO_CHAR_1 = 5;
    private const byte SYNCHRO_CHAR_2 = 0xF0;

    internal const int UBX_PROTOCOL_DETECTION_TIME_MS = 5000;

    #endregion

    #region Property Fields

    /// <summary>
    /// Backing delegate for RtcStatusChanged, raised through Publish by
    /// OnSystemCorrectionsStatusReceived.
    /// </summary>
    private ProtectedEventHandler<IRTCStatusInternet> statusInternetReceived;
    #endregion

    #region Member Fields

    /// <summary>
    /// Cleanup sets this to null, so each method that uses it checks for null first and becomes a
    /// no-op after disposal.
    /// </summary>
    private InternetCorrectionEngine internetCorrectionEngine;
    /// <summary>
    /// Unsignalled until Attach, and reset again by QueueStartup. OnConfigure and OnRequest poll it
    /// with a zero timeout, so they never block on it.
    /// </summary>
    private EventWaitHandle bEventWaitReady;
    /// <summary>
    /// Starts signalled. It is unsignalled while ConfigureLast adds to the buffer or
    /// FlushPendingSettings drains it; a ConfigureLast that finds it unsignalled re-posts its item
    /// instead of touching the queue.
    /// </summary>
    private EventWaitHandle bEventWaitConfiguring;
    /// <summary>
    /// Settings that arrive before the ready event is set; FlushPendingSettings posts them in
    /// arrival order.
    /// </summary>
    private Queue<IGNSSSendData> qwSettings;
    private IReceiverInfo boardInfo;
    /// <summary>
    /// Null until Attach; ConfigureReceiverSettings reads SupportsOutputMessages from it.
    /// </summary>
    private ReceiverCapabilityFlags capabilities;
    private IVersionInfo ubxVersion;
    /// <summary>
    /// Records the last receiver and realtime settings applied or buffered; FlushPendingSettings
    /// checks both parts to decide which defaults to post.
    /// </summary>
    private IReceiverConfiguration receiverConfiguration;
    /// <summary>
    /// Created by StartHeartbeat and disposed by StopHeartbeat.
    /// </summary>
    private Timer periodicTimer;

    #endregion

    #region Constructors

    /// <summary>
    /// Because of the as-cast, a null engine or any other engine type ends in ArgumentException.
    /// The engine's handlers are attached here, before the wait handles exist.
    /// </summary>
    public InternetCorrectionsOutput(IConnection connection, ICorrectionEngine correctionEngine)
        : base(connection)
    {
        var engine = correctionEngine as InternetCorrectionEngine;

        if (engine == null)
        {
            throw new ArgumentException("Ubx protocol requires Internet Correction Engine.");
        }

        internetCorrectionEngine = engine;
        AddInternetCorrectionEngineEventHandlers();

        bEventWaitReady = new ManualResetEvent(false);
        bEventWaitConfiguring = new ManualResetEvent(true);

        qwSettings = new Queue<IGNSSSendData>();

        boardInfo = null;
        capabilities = null;
        ubxVersion = null;
        receiverConfiguration = new ReceiverConfiguration();
    }

    public event ProtectedEventHandler<IRTCStatusInternet> RtcStatusChanged
    {
        add { statusInternetReceived += value; }
        remove { statusInternetReceived -= value; }
    }

    #endregion

    #region Device Configuration
    /// <summary>
    /// These private properties only pass through to the fields above, and the methods mix them
    /// freely with direct field access.
    /// </summary>
    private EventWaitHandle DeriveWaitReady
    {
        get { return this.bEventWaitReady; }
        set { this.bEventWaitReady = value; }
    }
    private EventWaitHandle DeriveWaitConfiguring
    {
        get { return this.bEventWaitConfiguring; }
        set { this.bEventWaitConfiguring = value; }
    }
    private Queue<IGNSSSendData> DeriveSettingsQueue
    {
        get { return this.qwSettings; }
        set { this.qwSettings = value; }
    }
    private IReceiverInfo DeriveBoardInfo
    {
        get { return this.boardInfo; }
        set { this.boardInfo = value; }
    }
    private ReceiverCapabilityFlags DeriveCapabilities
    {
        get { return this.capabilities; }
        set { this.capabilities = value; }
    }

    private IVersionInfo DeriveUbxVersion
    {
        get { return this.ubxVersion; }
        set { this.ubxVersion = value; }
    }

    private IReceiverConfiguration DeriveReceiverConfiguration
    {
        get { return this.receiverConfiguration; }
        set { this.receiverConfiguration = value; }
    }

    private Timer DeriveTimer
    {
        get { return this.periodicTimer; }
        set { this.periodicTimer = value; }
    }
    /// <summary>
    /// Resetting the ready event first makes any configuration that follows go to the buffer until
    /// the next Attach; the two writers then go out as one transaction.
    /// </summary>
    public void QueueStartup()
    {
        DeriveWaitReady.Reset();

        Transaction transaction = new Transaction();

        transaction.Enqueue(new CompleteOnlyWriter());
        transaction.Enqueue(new PayloadWriter());

        this.SendData(transaction);
    }
    /// <summary>
    /// Enables ten fixed output messages at rate 1, then picks a tail based on defaultSetting. If
    /// it matches either resource string, a shutdown command follows, and the first match also
    /// enables one more message; any other value enables a different message instead. A null
    /// defaultSetting throws on ToUpper.
    /// </summary>
    public void SendOutputSettings(string defaultSetting)
    {
        Transaction transaction = new Transaction();

        this.ConfigureOutputMessage(transaction, (ushort)BitReader.bas(13), 1);
        this.ConfigureOutputMessage(transaction, (ushort)BitReader.bas(18), 1);
        this.ConfigureOutputMessage(transaction, (ushort)BitReader.bas(12), 1);
        this.ConfigureOutputMessage(transaction, (ushort)BitReader.bas(17), 1);
        this.ConfigureOutputMessage(transaction, (ushort)BitReader.bas(21), 1);
        this.ConfigureOutputMessage(transaction, (ushort)BitReader.bas(20), 1);
        this.ConfigureOutputMessage(transaction, (ushort)BitReader.bas(10), 1);
        this.ConfigureOutputMessage(transaction, (ushort)BitReader.bas(19), 1);
        this.ConfigureOutputMessage(transaction, (ushort)BitReader.bas(11), 1);
        this.ConfigureOutputMessage(transaction, (ushort)BitReader.bas(15), 1);

        // CompareTo returns 0 only for equal strings, so each flag is an exact match of the
        // upper-cased input against the resource text.
        Boolean defaultPortSettings = defaultSetting.ToUpper().CompareTo(ResourceText.bao(15976)) == 0;
        Boolean customPortSettings = defaultSetting.ToUpper().CompareTo(ResourceText.bao(15968)) == 0;
        if (defaultPortSettings || customPortSettings)
        {
            if (defaultPortSettings)
            {
                this.ConfigureOutputMessage(transaction, (ushort)BitReader.bas(22), 1);
            }

            transaction.Enqueue(new ShutdownCommand());
        }
        else
        {
            this.ConfigureOutputMessage(transaction, (ushort)BitReader.bas(14), 1);
        }

        // Every transaction built here ends with a CompleteOnlyWriter, whichever branch was taken.
        transaction.Enqueue(new CompleteOnlyWriter());
        SendData(transaction);
    }
    /// <summary>
    /// Board info and capabilities are stored before the flush because the posted ConfigureNow
    /// calls read the capabilities. The ready event is set only after the buffer has been posted,
    /// and a first heartbeat is sent straight away rather than waiting for the timer.
    /// </summary>
    public void Attach(IReceiverInfo deviceInfo, ReceiverCapabilityFlags capabilities)
    {
        DeriveBoardInfo = deviceInfo;
        DeriveCapabilities = capabilities;

        FlushPendingSettings();
        StartHeartbeat();

        bEventWaitReady.Set();

        SendHeartbeat();
    }

    /// <summary>
    /// A heartbeat is a one-command transaction holding a RestartCommand; it is sent by Attach and,
    /// through the work queue, by each timer tick.
    /// </summary>
    public void SendHeartbeat()
    {
        Transaction transaction = new Transaction();
        transaction.Enqueue(new RestartCommand());
        SendData(transaction);
    }

    /// <summary>
    /// No timer is created when the connection cannot send. A due time of 0 makes the first tick
    /// fire at once, and the period comes from a table value.
    /// </summary>
    public void StartHeartbeat()
    {
        if (Connection.CanSendData)
        {
            periodicTimer = new Timer(new TimerCallback(this.OnHeartbeatTimer), null, 0, BitReader.bas(36));
        }
    }

    /// <summary>
    /// The field is cleared before the timer is disposed, so a second call finds null and the
    /// null-conditional skips Dispose.
    /// </summary>
    public void StopHeartbeat()
    {
        var timer = DeriveTimer;
        {
            DeriveTimer = null;

            timer?.Dispose();

            timer = null;
        }
    }

    public void IgnoreMessage(IReceivedMessage message)
    {
        _ = message.Id;
    }

    /// <summary>
    /// Passes the solution on to the engine; does nothing once Cleanup has cleared the engine.
    /// </summary>
    public void ForwardPositionSolution(IPositionSolution position)
    {
        if (internetCorrectionEngine != null)
        {
            this.internetCorrectionEngine.OnPositionSolutionReceived(position);
        }
    }

    public void Dispose()
    {
        Cleanup(true);

        GC.SuppressFinalize(this);
    }

    #endregion

    #region GNSSOutputBuilderBase

    /// <summary>
    /// Before Attach, settings are buffered; afterwards they become a transaction immediately.
    /// </summary>
    protected override void OnConfigure(IGNSSSendData settings)
    {
        if (!DeriveWaitReady.WaitOne(0, false))
        {
            ConfigureLast(settings);
        }
        else
        {
            ConfigureNow(settings);
        }
    }

    /// <summary>
    /// Requests arriving before Attach are dropped without sending anything. After that, the
    /// transaction carries the request's TransactionID. Only DeviceNameString adds a writer; the
    /// other listed IDs, and any unlisted ones, pass an empty transaction to SendData together with
    /// request.WaitEvent.
    /// </summary>
    protected override void OnRequest(IGNSSRequest request)
    {
        if (!DeriveWaitReady.WaitOne(0, false))
        {
            return;
        }

        Transaction transaction = new Transaction(request.TransactionID);

        switch (request.RequestID)
        {
            case GNSSRequestID.DeviceNameString:
                {
                    transaction.Enqueue(new SimpleFrameWriter());
                    break;
                }
            case GNSSRequestID.DeviceCompatibilityString:
                break;

            case GNSSRequestID.DeviceFirmware:
                break;
        }

        SendData(request.WaitEvent, transaction);
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Settings are matched against the interfaces in this order: IReceiverConfiguration,
    /// IReceiverSettings, INMEAOutputSettings, IRealtimeSettings, IInternetState. An object
    /// implementing several is handled only as the first match. IInternetState adds no commands and
    /// only updates the engine. The transaction is sent with settings.WaitEvent in every case, even
    /// when it is empty or nothing matched.
    /// </summary>
    private void ConfigureNow(IGNSSSendData settings)
    {
        Transaction transaction = new Transaction();

        var receiverConfig = settings as IReceiverConfiguration;

        if (receiverConfig != null)
        {
            this.ConfigureNow(transaction, receiverConfig);
        }
        else
        {
            var receiverSettings = settings as IReceiverSettings;
            if (receiverSettings != null)
            {
                this.ConfigureReceiverSettings(transaction, (IReceiverSettings)settings);
            }
            else
            {
                var nmeaSettings = settings as INMEAOutputSettings;
                if (nmeaSettings != null)
                {
                    this.ConfigureSendSettings(transaction, nmeaSettings);
                }
                else
                {
                    var realtimeSettings = settings as IRealtimeSettings;
                    if (realtimeSettings != null)
                    {
                        this.ConfigureRTCSettings(transaction, realtimeSettings);
                    }
                    else
                    {
                        var systemCorrectionsFormat = settings as IInternetState;
                        if (systemCorrectionsFormat != null)
                        {
                            this.SetRTCCorrectionProtocol(systemCorrectionsFormat);
                        }
                    }
                }
            }
        }

        base.SendData(settings.WaitEvent, transaction);
    }
    /// <summary>
    /// When the guard is unsignalled, the item is posted back to OnConfigure, which checks
    /// readiness again; if Attach has completed by then, the item goes straight to ConfigureNow.
    /// Realtime settings are also recorded here, so that FlushPendingSettings does not post a
    /// default for them.
    /// </summary>
    private void ConfigureLast(IGNSSSendData settings)
    {
        bool handle = DeriveWaitConfiguring.WaitOne(0, false);
        if (!handle)
        {
            WorkQueue.Enqueue<IGNSSSendData>(OnConfigure, settings);
            return;
        }

        // Marks the buffer as busy until the Set at the end.
        this.bEventWaitConfiguring.Reset();

        var rtcsetting = settings as IRealtimeSettings;

        if (rtcsetting != null)
        {
            receiverConfiguration.RealtimeSettings = rtcsetting;
        }
        DeriveSettingsQueue.Enqueue(settings);

        DeriveWaitConfiguring.Set();
    }

    /// <summary>
    /// The timer callback runs on a thread-pool thread; the heartbeat is posted to the work queue
    /// rather than sent from that thread.
    /// </summary>
    private void OnHeartbeatTimer(object state)
    {
        WorkQueue.Enqueue(new Action(SendHeartbeat));
    }

    /// <summary>
    /// Posts work instead of executing it. Defaults go first, for any part of the configuration
    /// never recorded, and buffered items follow in arrival order. Example: if only one
    /// IRealtimeSettings arrived before Attach, the work queue receives a default ReceiverSettings,
    /// then that realtime item, and no default RealtimeSettings.
    /// </summary>
    private void FlushPendingSettings()
    {
        DeriveWaitConfiguring.Reset();

        IReceiverSettings receiverSettings = DeriveReceiverConfiguration.ReceiverSettings;
        if (receiverSettings == null)
        {
            WorkQueue.Enqueue<IGNSSSendData>(new ProtectedEventHandler<IGNSSSendData>(ConfigureNow), new ReceiverSettings());
        }

        if (DeriveReceiverConfiguration.RealtimeSettings == null)
        {
            WorkQueue.Enqueue<IGNSSSendData>(new ProtectedEventHandler<IGNSSSendData>(ConfigureNow), new RealtimeSettings());
        }

        while (DeriveSettingsQueue.Count != 0)
        {
            WorkQueue.Enqueue<IGNSSSendData>(new ProtectedEventHandler<IGNSSSendData>(ConfigureNow), DeriveSettingsQueue.Dequeue());
        }

        DeriveWaitConfiguring.Set();
    }

    /// <summary>
    /// Both parts go into the same transaction, receiver settings first.
    /// </summary>
    private void ConfigureNow(Transaction transaction, IReceiverConfiguration receiverConfiguration)
    {
        ConfigureReceiverSettings(transaction, receiverConfiguration.ReceiverSettings);
        ConfigureRTCSettings(transaction, receiverConfiguration.RealtimeSettings);
    }

    /// <summary>
    /// Records the settings, then builds two commands from table values and the capability flag. A
    /// call before Attach has set the capabilities throws on the null flags.
    /// </summary>
    private void ConfigureReceiverSettings(Transaction transaction, IReceiverSettings receiverSettings)
    {
        this.receiverConfiguration.ReceiverSettings = receiverSettings;
        SettingsCommand.SettingsOption option = (SettingsCommand.SettingsOption)BitReader.bas(16);
        SettingsCommand.SettingsMode mode = SettingsCommand.SettingsMode.Off;
        // The flags pass through ushort here and uint at the constructor, so only the low 16 bits
        // of the table value survive.
        SettingsCommand.SettingsFlags flags = (SettingsCommand.SettingsFlags)(ushort)BitReader.bas(50);

        transaction.Enqueue(new ExtendedHeaderWriter((byte)BitReader.bas(47), false, DeriveCapabilities.SupportsOutputMessages));
        transaction.Enqueue(new SettingsCommand((uint)(ushort)flags, (byte)option, (byte)mode, (byte)BitReader.bas(49), (byte)BitReader.bas(51)));
    }

    /// <summary>
    /// Ports that are neither serial nor USB are ignored. Each listed item type becomes one
    /// ConfigurationCommand carrying the port byte, a fixed message id and item.Interval as the
    /// rate; other types are skipped. An ArgumentException from GetPortIndex propagates out of
    /// ConfigureNow before SendData, so nothing is sent for that settings object.
    /// </summary>
    private void ConfigureSendSettings(Transaction transaction, INMEAOutputSettings nmeaSettings)
    {
        if (!(nmeaSettings.Port is SerialReceiverPort) && !(nmeaSettings.Port is USBReceiverPort))
        {
            return;
        }

        foreach (NMEAOutputSettingsItem item in nmeaSettings.Items)
        {
            switch (item.Type)
            {
                case NMEAOutputSettingsItem.NMEAOutputType.DTM:
                    ConfigureOutputMessage(transaction, GetPortIndex(nmeaSettings.Port), (ushort)BitReader.bas(52), item.Interval);
                    break;
                case NMEAOutputSettingsItem.NMEAOutputType.GBQ:
                    ConfigureOutputMessage(transaction, GetPortIndex(nmeaSettings.Port), (ushort)BitReader.bas(53), item.Interval);
                    break;
                case NMEAOutputSettingsItem.NMEAOutputType.GLL:
                    ConfigureOutputMessage(transaction, GetPortIndex(nmeaSettings.Port), (ushort)BitReader.bas(54), item.Interval);
                    break;
                case NMEAOutputSettingsItem.NMEAOutputType.GNQ:
                    ConfigureOutputMessage(transaction, GetPortIndex(nmeaSettings.Port), (ushort)BitReader.bas(55), item.Interval);
                    break;
                case NMEAOutputSettingsItem.NMEAOutputType.GST:
                    ConfigureOutputMessage(transaction, GetPortIndex(nmeaSettings.Port), (ushort)BitReader.bas(56), item.Interval);
                    break;
                case NMEAOutputSettingsItem.NMEAOutputType.GSV:
                    ConfigureOutputMessage(transaction, GetPortIndex(nmeaSettings.Port), (ushort)BitReader.bas(57), item.Interval);
                    break;
                case NMEAOutputSettingsItem.NMEAOutputType.VLW:
                    ConfigureOutputMessage(transaction, GetPortIndex(nmeaSettings.Port), (ushort)BitReader.bas(58), item.Interval);
                    break;
                case NMEAOutputSettingsItem.NMEAOutputType.VTG:
                    ConfigureOutputMessage(transaction, GetPortIndex(nmeaSettings.Port), (ushort)BitReader.bas(59), item.Interval);
                    break;
                case NMEAOutputSettingsItem.NMEAOutputType.ZDA:
                    ConfigureOutputMessage(transaction, GetPortIndex(nmeaSettings.Port), (ushort)BitReader.bas(60), item.Interval);
                    break;
            }
        }
    }

    /// <summary>
    /// Serial index 0 maps to port byte 1, serial index 1 and USB index 0 map to table values, and
    /// every other port or index throws ArgumentException. Example: a SerialReceiverPort with
    /// PortIndex 0 returns 1.
    /// </summary>
    private byte GetPortIndex(ReceiverPort port)
    {
        var serial = port as SerialReceiverPort;

        if (serial != null)
        {
            var serialPort = port.PortIndex;
            switch (serialPort)
            {
                case 0:
                    return 1;
                case 1:
                    return (byte)BitReader.bas(23);
            }
            throw new ArgumentException();
        }

        if (port is USBReceiverPort)
        {
            if (port.PortIndex == 0)
            {
                return (byte)BitReader.bas(16);
            }
            throw new ArgumentException();
        }

        throw new ArgumentException();
    }
    /// <summary>
    /// A null argument switches the engine off and returns without recording anything. Internet
    /// configures the engine from the settings, RTX and Demodulator switch it off, and BaseReceiver
    /// or unknown sources leave it unchanged. The backup source is only logged. The settings are
    /// recorded last, so an exception in the switches leaves the previous record in place.
    /// </summary>
    private void ConfigureRTCSettings(Transaction transaction, IRealtimeSettings realtimeSettings)
    {
        var rtcSettings = realtimeSettings;
        if (rtcSettings == null)
        {
            Log.Instance<InternetCorrectionsOutput>(this).Debug("Realtime Generic settings null");
            ConfigureRTCInputNone(transaction);
            return;
        }

        Log.Instance<InternetCorrectionsOutput>(this).Debug("Realtime source not None");

        switch (rtcSettings.RTCSettings.Source)
        {
            case RTCSourceType.None:
                Log.Instance<InternetCorrectionsOutput>(this).Debug("Realtime source: None");
                ConfigureRTCInputNone(transaction);
                break;
            case RTCSourceType.Internet:
                Log.Instance<InternetCorrectionsOutput>(this).Debug("Realtime Generic source: Internet");
                ConfigureSystemCorrectionProtocol(transaction, rtcSettings);
                break;
            case RTCSourceType.RTX:
                Log.Instance<InternetCorrectionsOutput>(this).Debug("Realtime Generic source: RTX");
                SetRTCCorrectionProtocolNone();
                break;
            case RTCSourceType.Demodulator:
                Log.Instance<InternetCorrectionsOutput>(this).Debug("Realtime source: Demodulator");
                SetRTCCorrectionProtocolNone();
                break;
            case RTCSourceType.BaseReceiver:
                Log.Instance<InternetCorrectionsOutput>(this).Debug("Realtime source: Base Receiver");
                break;
            default:
                break;
        }

        switch (rtcSettings.RTCSettings.BackupSource)
        {
            case RTCBackupSourceType.None:
                Log.Instance<InternetCorrectionsOutput>(this).Debug("Realtime Generic BackupSource: None");
                break;
            case RTCBackupSourceType.RTX:
                Log.Instance<InternetCorrectionsOutput>(this).Debug("Realtime Generic Backup source: RTX");
                break;
            default:
                break;
        }
        this.receiverConfiguration.RealtimeSettings = realtimeSettings;
    }

    /// <summary>
    /// Direct passes the URI and source base, and NTRIP adds the source details and credentials.
    /// RTX switches the engine to its RTX mode; other server values leave the engine as it was.
    /// </summary>
    private void ConfigureSystemCorrectionProtocol(Transaction transaction, IRealtimeSettings realtimeSettings)
    {
        InternetCorrectionEngine systemCorrectionProtocol = this.internetCorrectionEngine;

        if (systemCorrectionProtocol == null)
        {
            return;
        }

        if (realtimeSettings == null)
        {
            systemCorrectionProtocol.ConfigureNone();
            return;
        }

        switch (realtimeSettings.InternetSettings.Server)
        {
            case InternetServerType.Direct:
                systemCorrectionProtocol.ConfigureDirect(realtimeSettings.InternetSettings.Uri, realtimeSettings.InternetSettings.SourceBase);
                break;

            case InternetServerType.NTRIP:
                systemCorrectionProtocol.ConfigureNTRIP(realtimeSettings.InternetSettings.Uri, realtimeSettings.InternetSettings.SourceBase, realtimeSettings.InternetSettings.NTRIPSettings.SourceDetails, realtimeSettings.InternetSettings.NTRIPSettings.Username, realtimeSettings.InternetSettings.NTRIPSettings.Password);
                break;

            case InternetServerType.RTX:
                systemCorrectionProtocol.ConfigureRTX();
                break;
        }
    }
    /// <summary>
    /// Called once, from the constructor; Cleanup removes the same two handlers before the engine
    /// is disposed.
    /// </summary>
    private void AddInternetCorrectionEngineEventHandlers()
    {
        var systemCorrectionsFormat = this.internetCorrectionEngine;
        if (systemCorrectionsFormat == null)
        {
            return;
        }

        systemCorrectionsFormat.DataBufferReceived += OnSystemCorrectionsDataBufferReceived;
        systemCorrectionsFormat.StatusReceived += OnSystemCorrectionsStatusReceived;
    }

    private void RemoveInternetCorrectionEngineEventHandlers()
    {
        var systemCorrectionsFormat = this.internetCorrectionEngine;
        if (systemCorrectionsFormat == null)
        {
            return;
        }

        systemCorrectionsFormat.StatusReceived -= OnSystemCorrectionsStatusReceived;
        systemCorrectionsFormat.DataBufferReceived -= OnSystemCorrectionsDataBufferReceived;
    }

    /// <summary>
    /// Only switches the engine off; the transaction receives no commands.
    /// </summary>
    private void ConfigureRTCInputNone(Transaction transaction)
    {
        SetRTCCorrectionProtocolNone();
    }

    private void SetRTCCorrectionProtocolNone()
    {
        InternetCorrectionEngine systemCorrectionProtocol = this.internetCorrectionEngine;
        if (systemCorrectionProtocol == null)
        {
            return;
        }

        systemCorrectionProtocol.ConfigureNone();
    }

    /// <summary>
    /// Hands the internet state to the engine; no receiver command is produced.
    /// </summary>
    private void SetRTCCorrectionProtocol(IInternetState systemCorrectionsFormat)
    {
        InternetCorrectionEngine systemCorrectionProtocol = this.internetCorrectionEngine;
        if (systemCorrectionProtocol == null)
        {
            return;
        }

        systemCorrectionProtocol.InternetState = systemCorrectionsFormat;
    }

    /// <summary>
    /// The first overload omits a port and the second carries one; both ignore a null transaction.
    /// </summary>
    private void ConfigureOutputMessage(Transaction transaction, ushort messageType, byte rate)
    {
        if (transaction == null)
        {
            return;
        }

        transaction.Enqueue(new ConfigurationCommand(messageType, rate));
    }

    private void ConfigureOutputMessage(Transaction transaction, byte port, ushort messageType, byte rate)
    {
        if (transaction == null)
        {
            return;
        }

        transaction.Enqueue(new ConfigurationCommand(port, messageType, rate));
    }

    /// <summary>
    /// Forwards engine bytes unchanged to the connection. A send failure is logged and swallowed,
    /// so the exception never reaches the engine that raised the event.
    /// </summary>
    private void OnSystemCorrectionsDataBufferReceived(byte[] data)
    {
        try
        {
            Connection.SendData(data);
        }
        catch (Exception e)
        {
            Log.Instance<InternetCorrectionsOutput>(this).Error(e.Message, e);
        }
    }

    /// <summary>
    /// Copies the engine status into a new RTCStatusInternet for subscribers of RtcStatusChanged.
    /// </summary>
    private void OnSystemCorrectionsStatusReceived(InternetCorrectionEngine.Status status)
    {
        RTCStatusInternet correctionStatus = new RTCStatusInternet()
        {
            IsConnected = status.IsConnected,
            TimeConnected = status.TimeConnected,
            BytesReceived = status.BytesReceived,
            ServerType = status.Server,
            ConnectionError = status.ConnectionError,
        };
        statusInternetReceived.Publish(correctionStatus);
    }

    /// <summary>
    /// Does work only when disposing. The timer stops first so no new heartbeats are posted.
    /// Handlers are detached before the engine is disposed, and the engine field is cleared so the
    /// null checks elsewhere turn later calls into no-ops. On a second call the engine is already
    /// null and the method returns early.
    /// </summary>
    private void Cleanup(bool disposing)
    {
        if (!disposing)
        {
            return;
        }

        StopHeartbeat();

        RemoveInternetCorrectionEngineEventHandlers();

        var engine = this.internetCorrectionEngine;
        this.internetCorrectionEngine = null;

        if (engine == null)
        {
            return;
        }

        engine.Dispose();

        // Each wait handle is taken into a local and its field cleared before Close, so the field
        // never refers to a closed handle.
        var ready = DeriveWaitReady;
        bEventWaitReady = null;

        ready?.Close();

        ready = DeriveWaitConfiguring;
        this.bEventWaitConfiguring = null;

        ready?.Close();

        ready = null;
    }
    #endregion
}
