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
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Settings;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData;

/// <summary>
/// Sends this protocol's commands to the receiver: the request of each identification stage, the
/// host's configuration and requests once the receiver is identified, a periodic heartbeat, and the
/// correction bytes of the internet correction engine. Command codes and frame bytes come from the
/// command classes, so what the receiver makes of them depends on the hidden constants.
/// </summary>
internal sealed class RtcCorrectionDevice : GNSSOutputBuilderBase, IDisposable
{
    #region Constants

    /// <summary>
    /// Milliseconds between two heartbeats once polling has started.
    /// </summary>
    private const int POLL_PERIOD_MS = 1000;

    #endregion

    #region Fields

    private ProtectedEventHandler<IRTCStatusInternet> internetStatusReceived;
    private InternetCorrectionEngine correctionEngine;
    private VersionSelector versions;
    private ManualResetEvent ready;
    private Queue<IGNSSSendData> pendingSettings;
    private Timer pollTimer;

    #endregion

    #region Constructors

    /// <summary>
    /// Corrections are forwarded only when the engine is an InternetCorrectionEngine; with any other
    /// engine the receiver is still identified and configured.
    /// </summary>
    public RtcCorrectionDevice(IConnection connection, ICorrectionEngine correctionEngine, VersionSelector versions)
        : base(connection)
    {
        this.correctionEngine = correctionEngine as InternetCorrectionEngine;
        this.versions = versions;
        // Settings that arrive before the receiver is identified are kept until ApplyReceiverInfo.
        ready = new ManualResetEvent(false);
        pendingSettings = new Queue<IGNSSSendData>();

        if (this.correctionEngine != null)
        {
            this.correctionEngine.DataBufferReceived += OnCorrectionDataReceived;
            this.correctionEngine.StatusReceived += OnCorrectionStatusReceived;
        }
    }

    #endregion

    #region Events

    public event ProtectedEventHandler<IRTCStatusInternet> InternetStatusReceived
    {
        add { internetStatusReceived += value; }
        remove { internetStatusReceived -= value; }
    }

    #endregion

    #region Identification requests

    /// <summary>
    /// Asks for the receiver's text report, with the same probe the recogniser sends.
    /// </summary>
    public void BeginCycle()
    {
        SendData(new NoOpCommand());
    }

    /// <summary>
    /// Asks for each capability frame kind that ReceiverDataView reads.
    /// </summary>
    public void StartSession(int portNumber, IVersionInfo version)
    {
        Transaction transaction = new Transaction();
        transaction.Enqueue(new SingleByteCommand((byte)ConstantTable.Get(1)));
        transaction.Enqueue(new SingleByteCommand((byte)ConstantTable.Get(91)));
        transaction.Enqueue(new SingleByteCommand((byte)ConstantTable.Get(92)));
        SendData(transaction);
    }

    /// <summary>
    /// Asks for the receiver type parameter.
    /// </summary>
    public void RequestStatus()
    {
        SendData(new DataCommand());
    }

    /// <summary>
    /// Selects the receiver identifier; the identifier fills the start of the fixed-size content.
    /// </summary>
    public void SendCommand(ushort receiverId)
    {
        byte[] content = new byte[ConstantTable.Get(8)];
        byte[] id = BitConverter.GetBytes(receiverId);
        Array.Copy(id, content, Math.Min(id.Length, content.Length));
        SendData(new DataCommand((byte)DataCommand.DataKind.Value0, content));
    }

    /// <summary>
    /// Sends back the data of the identifier reply to select the mode.
    /// </summary>
    public void SendPayload(byte[] payload)
    {
        SendData(new DataCommand((byte)DataCommand.DataKind.Value2, payload));
    }

    /// <summary>
    /// Asks for the output records the message stage waits for.
    /// </summary>
    public void ApplyOutputOptions(ReceiverDataView view)
    {
        SendData(new EntryListCommand());
    }

    /// <summary>
    /// Asks for the firmware record of a receiver in secure mode.
    /// </summary>
    public void SendPortSetup()
    {
        SendData(new SyncCommand());
    }

    /// <summary>
    /// Asks for the sequence records, passing the count the sequence stage waits for.
    /// </summary>
    public void SendOutputRates(byte count)
    {
        SendData(new PairCommand(count));
    }

    /// <summary>
    /// Drops the settings kept while the receiver is not identified.
    /// </summary>
    public void ClearPending()
    {
        lock (pendingSettings)
        {
            pendingSettings.Clear();
        }
    }

    /// <summary>
    /// Once the receiver is identified, the settings kept so far go to the work queue before new
    /// settings are sent at once.
    /// </summary>
    public void ApplyReceiverInfo(IReceiverInfo info, IReceiverCapabilities capabilities)
    {
        lock (pendingSettings)
        {
            while (pendingSettings.Count != 0)
            {
                WorkQueue.Enqueue<IGNSSSendData>(new ProtectedEventHandler<IGNSSSendData>(ConfigureNow), pendingSettings.Dequeue());
            }

            ready.Set();
        }
    }

    #endregion

    #region Running receiver

    /// <summary>
    /// Starts the heartbeat; its first tick comes at once.
    /// </summary>
    public void StartPolling()
    {
        if (!Connection.CanSendData || pollTimer != null)
        {
            return;
        }

        pollTimer = new Timer(new TimerCallback(OnPollTimer), null, 0, POLL_PERIOD_MS);
    }

    /// <summary>
    /// Every decoded record passes here; none of them changes what this device sends.
    /// </summary>
    public void HandleStateChange(IBasicDataSource data)
    {
    }

    public void ForwardPositionSolution(IPositionSolution position)
    {
        InternetCorrectionEngine engine = correctionEngine;
        if (engine != null)
        {
            engine.OnPositionSolutionReceived(position);
        }
    }

    public void Dispose()
    {
        Timer timer = pollTimer;
        pollTimer = null;
        if (timer != null)
        {
            timer.Dispose();
        }

        InternetCorrectionEngine engine = correctionEngine;
        correctionEngine = null;
        if (engine != null)
        {
            engine.StatusReceived -= OnCorrectionStatusReceived;
            engine.DataBufferReceived -= OnCorrectionDataReceived;
            engine.Dispose();
        }

        ManualResetEvent readyEvent = ready;
        ready = null;
        if (readyEvent != null)
        {
            readyEvent.Close();
        }
    }

    #endregion

    #region GNSSOutputBuilderBase

    /// <summary>
    /// Before the receiver is identified settings are kept; afterwards they are sent at once.
    /// </summary>
    protected override void OnConfigure(IGNSSSendData settings)
    {
        lock (pendingSettings)
        {
            if (!ready.WaitOne(0, false))
            {
                pendingSettings.Enqueue(settings);
                return;
            }
        }

        ConfigureNow(settings);
    }

    /// <summary>
    /// Requests made before the receiver is identified are dropped.
    /// </summary>
    protected override void OnRequest(IGNSSRequest request)
    {
        if (!ready.WaitOne(0, false))
        {
            return;
        }

        Transaction transaction = new Transaction();
        switch (request.RequestID)
        {
            case GNSSRequestID.ResetReceiver:
                transaction.Enqueue(new ResetCommand());
                break;
            case GNSSRequestID.PowerDown:
                transaction.Enqueue(new ToggleCommand((byte)ToggleCommand.ToggleState.Value0));
                break;
        }

        SendData(request.WaitEvent, transaction);
    }

    #endregion

    #region Private methods

    private void ConfigureNow(IGNSSSendData settings)
    {
        Transaction transaction = new Transaction();

        IReceiverConfiguration configuration = settings as IReceiverConfiguration;
        IRealtimeSettings realtimeSettings = settings as IRealtimeSettings;
        IInstallOption installOption = settings as IInstallOption;
        if (configuration != null)
        {
            ConfigureRealtime(configuration.RealtimeSettings);
        }
        else if (realtimeSettings != null)
        {
            ConfigureRealtime(realtimeSettings);
        }
        else if (installOption != null)
        {
            transaction.Enqueue(new TextCommand(installOption.OptionKey));
        }

        // The transaction goes out even when empty, so the caller's wait event is passed on.
        SendData(settings.WaitEvent, transaction);
    }

    /// <summary>
    /// The antenna type goes to the selector the data factory reports from; an internet source
    /// configures the correction engine, any other source turns it off.
    /// </summary>
    private void ConfigureRealtime(IRealtimeSettings realtimeSettings)
    {
        if (realtimeSettings == null || realtimeSettings.RTCSettings == null)
        {
            return;
        }

        versions.Index = realtimeSettings.RTCSettings.AntennaType;

        InternetCorrectionEngine engine = correctionEngine;
        if (engine == null)
        {
            return;
        }

        RTCSourceType source = realtimeSettings.RTCSettings.Source;
        IRTCSettingsInternet internet = realtimeSettings.InternetSettings;
        if ((source != RTCSourceType.Internet && source != RTCSourceType.OmniSTAR_and_Internet) || internet == null)
        {
            engine.ConfigureNone();
            return;
        }

        switch (internet.Server)
        {
            case InternetServerType.Direct:
                engine.ConfigureDirect(internet.Uri, internet.SourceBase);
                break;
            case InternetServerType.NTRIP:
                engine.ConfigureNTRIP(internet.Uri, internet.SourceBase, internet.NTRIPSettings.SourceDetails, internet.NTRIPSettings.Username, internet.NTRIPSettings.Password);
                break;
            case InternetServerType.RTX:
                engine.ConfigureRTX();
                break;
            default:
                engine.ConfigureNone();
                break;
        }
    }

    /// <summary>
    /// Runs on a timer thread; the send is handed to the work queue so it goes out in order with
    /// other work.
    /// </summary>
    private void OnPollTimer(object state)
    {
        WorkQueue.Enqueue(new Action(SendHeartbeat));
    }

    private void SendHeartbeat()
    {
        SendData(new HeartbeatCommand());
    }

    /// <summary>
    /// Correction bytes go to the receiver in commands of at most MaxPayloadLength bytes each.
    /// </summary>
    private void OnCorrectionDataReceived(byte[] data)
    {
        try
        {
            Transaction transaction = new Transaction();
            for (int offset = 0; offset < data.Length; offset += KeyedPayloadCommand.MaxPayloadLength)
            {
                byte[] chunk = new byte[Math.Min(KeyedPayloadCommand.MaxPayloadLength, data.Length - offset)];
                Array.Copy(data, offset, chunk, 0, chunk.Length);
                transaction.Enqueue(new KeyedPayloadCommand((byte)KeyedPayloadCommand.PayloadKind.Value11, chunk));
            }

            SendData(transaction);
        }
        catch (Exception e)
        {
            Log.Instance<RtcCorrectionDevice>(this).Error(e.Message, e);
        }
    }

    private void OnCorrectionStatusReceived(InternetCorrectionEngine.Status status)
    {
        RTCStatusInternet internetStatus = new RTCStatusInternet()
        {
            IsConnected = status.IsConnected,
            TimeConnected = status.TimeConnected,
            BytesReceived = status.BytesReceived,
            ServerType = status.Server,
            ConnectionError = status.ConnectionError,
        };
        internetStatusReceived.Publish(internetStatus);
    }

    #endregion
}
