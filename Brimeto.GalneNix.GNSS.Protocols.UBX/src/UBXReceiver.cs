/*
 * Runs a UBX receiver over a connection. Open builds a polling host and an input converter, and on
 * connections that can send it also builds a corrections output tied to polling events and arms a
 * one-shot initialisation timer. When the host reports receiver info, OnDeviceCapabilitiesReceived
 * moves the wiring from polling to data mode and publishes initialisation. If polling completes
 * first, initialisation failure is published and the receiver closes. Close and Dispose both tear
 * down through DisposeTimerInitialisation, which suspends the connection, removes every handler
 * and disposes the output and host.
 */
using System.Threading;
using Brimeto.GalneNix.Core.Connections;
using Brimeto.GalneNix.GNSS.Core.CorrectionEngine;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;
using Brimeto.GalneNix.GNSS.System.GNSS.Device;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData;

/// <summary>
/// Implements a device that support the UBX interface standard
/// </summary>
internal sealed partial class UBXReceiver : GNSSReceiverBase
{
    /// <summary>
    /// Time in seconds to wait for initialisation responses
    /// </summary>
    private const int INITIALISATION_RESPONSE_WAIT_TIME = 3; //sec

    /// <summary>
    /// Time in milliseconds before an initialisation response is considered missing
    /// </summary>
    private const int INITIALISATION_RESPONSE_TIMEOUT = 10000;

    /// <summary>
    /// Each path that uses the timer first copies this field and sets it to null, so a path that
    /// runs later sees null and does nothing.
    /// </summary>
    private System.Threading.Timer timerInitialisation;
    private ICorrectionEngine correctionEngine;
    private GNSSDataFactoryStateData gnssDataFactoryStateData;
    private ReceivedDataFactory receivedDataFactory;
    private ReceiverDataFactory dataFactory;
    private InputConverter deviceDataConverter = null;
    private InternetCorrectionsOutput correctionsOutput = null;
    private PollingHost pollingHost = null;
    private int initialisationWaitTime;

    /// <summary>
    /// Initialises a new instance of the GNSSDevice with the specified correction engine.
    /// </summary>
    /// <param name="correctionEngine">correction engine</param>
    public UBXReceiver(ICorrectionEngine correctionEngine)
    {
        this.correctionEngine = correctionEngine;
        this.gnssDataFactoryStateData = new GNSSDataFactoryStateData();
        this.receivedDataFactory = new ReceivedDataFactory();
        // The data factory shares gnssDataFactoryStateData, created alongside it.
        this.dataFactory = new ReceiverDataFactory(this.gnssDataFactoryStateData);
    }

    public override void Open(IConnection connection)
    {
        this.initialisationWaitTime = INITIALISATION_RESPONSE_WAIT_TIME;
        PollingHost host = new PollingHost();

        // The corrections output exists only when the connection can send; otherwise it stays null
        // and its wiring calls return early.
        if (connection.CanSendData == true)
        {
            InternetCorrectionsOutput output = new InternetCorrectionsOutput(connection, correctionEngine);
            AssociateSendDataEvents(output);
            AssociatePollingEvents(host, output);
            this.correctionsOutput = output;
        }

        // The receiver-info and completion handlers are attached before the host starts, so the
        // first report cannot be missed.
        AssociatePollingHostEvents(host);
        InputConverter converter = new InputConverter(receivedDataFactory);
        AssociateConverterEvents(converter, host);
        this.InstallInputConverter(converter);

        if (host != null)
        {
            // The polling host starts before base.Open and is told whether it may send.
            host.Start(connection.CanSendData);
        }
        this.pollingHost = host;
        this.deviceDataConverter = converter;

        base.Open(connection);

        if(connection.CanSendData == true)
        {
            // Fires once, 10000 ms after opening, because the period is Timeout.Infinite.
            this.timerInitialisation =
                new System.Threading.Timer(
                    ExpectInitialisationResponse,
                    null,
                    INITIALISATION_RESPONSE_TIMEOUT,
                    Timeout.Infinite);
        }
    }

    /// <summary>
    /// Closes the UBX receiver.
    /// </summary>
    public override void Close()
    {
        // Teardown runs before base.Close, which then finds no connection in the base.
        DisposeTimerInitialisation();
        base.Close();
    }

    /// <summary>
    /// Dispose of the receiver instance.
    /// </summary>
    /// <param name="disposing">Boolean value indicating whether Dispose() was called (true), or the finalizer was called (false).</param>
    protected override void Dispose(bool disposing)
    {
        // The managed timer, output and host are cleaned up only when disposing is true, not on
        // the finaliser path.
        if (disposing == true)
        {
            DisposeTimerInitialisation();
        }

        //Base class  dispose the class instance
        base.Dispose(disposing);
    }

    /// <summary>
    /// Ties the output to the polling lifecycle: startup queueing, status-driven settings and
    /// attachment once receiver info is known.
    /// </summary>
    private void AssociatePollingEvents(PollingHost host, InternetCorrectionsOutput output)
    {
        if (host == null || output == null)
        {
            return;
        }
        host.Started += output.QueueStartup;
        host.StatusChanged += output.SendOutputSettings;
        host.ReceiverInfoChanged += output.Attach;
    }

    /// <summary>
    /// Handlers are removed in reverse order of attachment.
    /// </summary>
    private void DissociatePollingEvents(PollingHost host, InternetCorrectionsOutput output)
    {
        if (host == null || output == null)
        {
            return;
        }
        host.ReceiverInfoChanged -= output.Attach;
        host.StatusChanged -= output.SendOutputSettings;
        host.Started -= output.QueueStartup;
    }

    private void AssociatePollingHostEvents(PollingHost host)
    {
        if (host == null)
        {
            return;
        }
        // One receiver-info report both switches this receiver into data mode and configures the
        // data factory.
        host.ReceiverInfoChanged += OnDeviceCapabilitiesReceived;
        host.Completed += OnPollingCompleted;
        host.ReceiverInfoChanged += this.dataFactory.Configure;
    }

    private void DissociatePollingHostEvents(PollingHost host)
    {
        if (host == null)
        {
            return;
        }
        host.ReceiverInfoChanged -= this.dataFactory.Configure;
        host.Completed -= OnPollingCompleted;
        host.ReceiverInfoChanged -= OnDeviceCapabilitiesReceived;
    }

    /// <summary>
    /// Attached only after initialisation succeeds, so OnDataReceived sees only messages that
    /// arrive after that point.
    /// </summary>
    private void AssociateReceivedDataEvents()
    {
        this.receivedDataFactory.DataReceived += this.OnDataReceived;
    }

    private void DissociateReceivedDataEvents()
    {
        this.receivedDataFactory.DataReceived -= this.OnDataReceived;
    }

    private void AssociateDataFactoryEvents()
    {
        dataFactory.HardwareStatusReceived += this.OnHardwareStatusReceived;
        dataFactory.WeekTimeReceived += this.OnWeekTimeReceived;
        dataFactory.TrackingStateReceived += this.OnTrackingStateReceived;
        dataFactory.PositionSolutionReceived += this.OnPositionSolutionReceived;
        dataFactory.RTCStatusReceived += this.OnRTCStatusReceived;
        dataFactory.SBASStatusReceived += this.OnSBASStatusReceived;
    }

    private void DissociateDataFactoryEvents()
    {
        dataFactory.SBASStatusReceived -= this.OnSBASStatusReceived;
        dataFactory.RTCStatusReceived -= this.OnRTCStatusReceived;
        dataFactory.PositionSolutionReceived -= this.OnPositionSolutionReceived;
        dataFactory.TrackingStateReceived -= this.OnTrackingStateReceived;
        dataFactory.WeekTimeReceived -= this.OnWeekTimeReceived;
        dataFactory.HardwareStatusReceived -= this.OnHardwareStatusReceived;
    }

    /// <summary>
    /// Send-side wiring is made in Open and lasts until teardown: configure and request calls go to
    /// the output, received messages and position solutions are passed to it, and its RTC status is
    /// raised to consumers.
    /// </summary>
    private void AssociateSendDataEvents(InternetCorrectionsOutput output)
    {
        if (output == null)
        {
           return;
        }
        ConfigureData += output.Configure;
        this.RequestData += output.Request;
        receivedDataFactory.DataReceived += output.IgnoreMessage;
        dataFactory.PositionSolutionReceived += output.ForwardPositionSolution;
        output.RtcStatusChanged += this.OnRtcStatusChanged;
    }

    private void DissociateSendDataEvents(InternetCorrectionsOutput output)
    {
        if (output == null)
        {
            return;
        }
        output.RtcStatusChanged -= this.OnRtcStatusChanged;
        dataFactory.PositionSolutionReceived -= output.ForwardPositionSolution;
        receivedDataFactory.DataReceived -= output.IgnoreMessage;
        this.RequestData -= output.Request;
        ConfigureData -= output.Configure;
    }

    /// <summary>
    /// Stops polling and drops the polling wiring, then attaches the data handlers, starts the
    /// output heartbeat if an output exists, and publishes the receiver info and capabilities.
    /// </summary>
    private void OnDeviceCapabilitiesReceived(IReceiverInfo deviceInfo, IReceiverCapabilities deviceCapabilities)
    {
        PollingHost host = this.pollingHost;
        InternetCorrectionsOutput output = this.correctionsOutput;

        if (host != null)
        {
            host.Stop();
        }
        DissociatePollingEvents(host, output);
        DissociatePollingHostEvents(host);
        AssociateReceivedDataEvents();
        AssociateDataFactoryEvents();

        if (output != null)
        {
            output.StartHeartbeat();
        }
        PublishInitialised(deviceInfo, deviceCapabilities);
    }

    /// <summary>
    /// Polling ended without receiver info being reported.
    /// </summary>
    private void OnPollingCompleted()
    {
        PollingHost host = this.pollingHost;
        if (host != null)
        {
            host.Stop();
        }
        PublishInitialiseFailed();
        // Close runs the full teardown, including suspending the connection.
        Close();
    }

    private void OnDataReceived(IReceivedMessage data)
    {
        // The first message after initialisation takes the timer out of the field. The timer is
        // rescheduled, but its callback will then find the field null and publish nothing.
        System.Threading.Timer initialisationTimer = this.timerInitialisation;
        this.timerInitialisation = null;

        if (initialisationTimer != null)
        {
            initialisationTimer.Change(INITIALISATION_RESPONSE_TIMEOUT, Timeout.Infinite);
        }
    }

    /// <summary>
    /// A timeout is published only if no data message has cleared the field within 10000 ms of
    /// Open.
    /// </summary>
    private void ExpectInitialisationResponse(object state)
    {
        System.Threading.Timer initialisationTimer = this.timerInitialisation;
        this.timerInitialisation = null;

        if (initialisationTimer != null)
        {
            PublishDeviceTimeout();
        }
    }

    // Simply pass the OnInternetStatusReceived event along to consumers of this library
    private void OnRtcStatusChanged(IRTCStatusInternet data)
    {
        OnInternetStatusReceived(data);
    }

    /// <summary>
    /// Despite its name, this performs the whole teardown. On a repeat call the fields are already
    /// null, so the disposals are skipped.
    /// </summary>
    private void DisposeTimerInitialisation()
    {
        System.Threading.Timer initialisationTimer = this.timerInitialisation;
        this.timerInitialisation = null;

        if(initialisationTimer != null)
        {
            initialisationTimer.Dispose();
            initialisationTimer = null;
        }

        // The connection is detached from the base and suspended before any handlers are removed.
        IConnection connection = base.Connection;
        base.Connection = null;
        if (connection != null)
        {
            connection.Suspend();
        }

        PollingHost host = this.pollingHost;
        this.pollingHost = null;
        InternetCorrectionsOutput output = this.correctionsOutput;
        this.correctionsOutput = null;
        InputConverter converter = this.deviceDataConverter;
        this.deviceDataConverter = null;

        // Every Dissociate call runs whichever Associate calls were made, and the null checks
        // cover the host-dependent and output-dependent ones.
        DissociateReceivedDataEvents();
        DissociateDataFactoryEvents();
        DissociatePollingEvents(host, output);
        DissociatePollingHostEvents(host);
        UnAssociateConverterEvents(converter, host);
        DissociateSendDataEvents(output);

        // The output and host are disposed only after all their handlers are removed.
        if (output != null)
        {
            output.Dispose();
            output = null;
        }

        if (host != null)
        {
            host.Dispose();
            host = null;
        }
    }
}
