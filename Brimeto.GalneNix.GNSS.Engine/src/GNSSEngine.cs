using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Brimeto.GalneNix.Authorization.v2;
using Brimeto.GalneNix.Connections.Network;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Authorization;
using Brimeto.GalneNix.Core.Connections;
using Brimeto.GalneNix.GNSS.Core.CorrectionEngine;
using Brimeto.GalneNix.GNSS.Corrections;
using Brimeto.GalneNix.GNSS.System.Core;
using Brimeto.GalneNix.GNSS.System.DeviceDetection;
using Brimeto.GalneNix.GNSS.System.GNSS;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;
using Brimeto.GalneNix.GNSS.System.GNSS.Device;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.SendData;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData;
using Brimeto.GalneNix.GNSS.System.Protocols;

namespace Brimeto.GalneNix.GNSS.Engine
{
    /// <summary>
    /// Represents an interface to the GNSS Engine that supports communication to a 
    /// variety of GNSS receivers.
    /// </summary>
    public sealed class GNSSEngine : GNSSEngineCoreBase, IGNSSEngine, IGNSSEngineConnection, IGNSSEngineReplayLogging, IDisposable
    {
        #region Private Constants

        /// <summary>
        /// Represents the initialisation state where the device
        /// is in an unknown state.
        /// </summary>
        private const Int32 INITIALISE_UNKNOWN = 0;

        /// <summary>
        /// Represents the maximum week value.
        /// </summary>
        private const Int32 Maximum_Day_Week = 2000;

        #endregion Private Constants

        #region Private State

        /// <summary>
        /// Backing delegate of the ConnectFailed event.
        /// </summary>
        private ProtectedEventHandler<ConnectFailedReason> connectFailed;

        /// <summary>
        /// Backing delegate of the LoggingStarted event.
        /// </summary>
        private ProtectedEventHandler<string> loggingStarted;

        /// <summary>
        /// Backing delegate of the LoggingStopped event.
        /// </summary>
        private ProtectedEventHandler<string, string> loggingStopped;

        /// <summary>
        /// Represents the available GNSS protocols. This provides a set of algorithms for
        /// performing the detection and decoding of the data streams associated with a
        /// specific GNSS receiver.
        /// </summary>
        private GNSSProtocolCollection gnssProtocols;

        /// <summary>
        /// Represents the connection object that provides the mechanism for setting up the
        /// data streams that are communicated to a GNSS receiver.
        /// </summary>
        private IConnection connection;

        /// <summary>
        /// Represents the device detector to be used when scanning the comms selected by
        /// the system.
        /// </summary>
        private DeviceDetector deviceDetector;

        /// <summary>
        /// Represents the connection to the GNSS receiver that was detected by the Device
        /// Detector.
        /// </summary>
        private IGNSSReceiver receiver;

        /// <summary>
        /// Represents the internet correction engine used to load corrections into the 
        /// receiver.
        /// </summary>
        private InternetCorrectionEngine internetCorrectionEngine;

        /// <summary>
        /// Represents the connection timeout timer used when the receiver fails to respond
        /// in a specified time.
        /// </summary>
        private Timer connectionTimeout;

        /// <summary>
        /// Represents an install option emulation that is waiting till we establish a connection.
        /// </summary>
        private IInstallOption pendingInstallOption;

        /// <summary>
        /// Disconnection reason
        /// </summary>
        private DisconnectedReason disconnectReason;

        /// <summary>
        /// Replay file writer used to write out replay files
        /// </summary>
        private GNSSReplayFileWriter replayFileWriter;

        /// <summary>
        /// Last Successfull Replay File Name
        /// </summary>
        private string lastReplayFileName;

        /// <summary>
        /// Serial number
        /// </summary>
        private string serialNumber;

        /// <summary>
        /// Replay Logging Folder
        /// </summary>
        private string loggingFolder;

        /// <summary>
        /// Replay Logging Flag
        /// </summary>
        private bool enableReplayLogging;

        /// <summary>
        /// Disposed flag
        /// </summary>
        private bool disposed;

        #endregion Private State

        #region Public Events

        /// <summary>
        /// Triggered when a failed connection attempt occurred.
        /// </summary>
        public event ProtectedEventHandler<ConnectFailedReason> ConnectFailed
        {
            // The add and remove accessors swap the delegate with compare-and-exchange in a loop,
            // so concurrent subscribers never lose each other's handlers; if another thread
            // changes the field between the read and the swap, the loop reads it again and
            // retries.
            add
            {
                ProtectedEventHandler<ConnectFailedReason> original;

                do
                {
                    original = connectFailed;
                }
                // Retries until the field still holds the delegate that was read, so only one
                // combined delegate is stored.
                while (Interlocked.CompareExchange(ref connectFailed, original + value,
                    original) != original);
            }

            remove
            {
                ProtectedEventHandler<ConnectFailedReason> original;

                do
                {
                    original = connectFailed;
                }
                // Same retry as in add; removing a handler that was never added leaves the
                // delegate unchanged.
                while (Interlocked.CompareExchange(ref connectFailed, original - value,
                    original) != original);
            }
        }

        /// <summary>
        /// Triggered when logging has been turned on.
        /// </summary>
        public event ProtectedEventHandler<string> LoggingStarted
        {
            add
            {
                ProtectedEventHandler<string> original;

                do
                {
                    original = loggingStarted;
                }
                while (Interlocked.CompareExchange(ref loggingStarted, original + value,
                    original) != original);
            }

            remove
            {
                ProtectedEventHandler<string> original;

                do
                {
                    original = loggingStarted;
                }
                while (Interlocked.CompareExchange(ref loggingStarted, original - value,
                    original) != original);
            }
        }

        /// <summary>
        /// Triggered when logging has been turned off.
        /// </summary>
        public event ProtectedEventHandler<string, string> LoggingStopped
        {
            add
            {
                ProtectedEventHandler<string, string> original;

                do
                {
                    original = loggingStopped;
                }
                while (Interlocked.CompareExchange(ref loggingStopped, original + value,
                    original) != original);
            }

            remove
            {
                ProtectedEventHandler<string, string> original;

                do
                {
                    original = loggingStopped;
                }
                while (Interlocked.CompareExchange(ref loggingStopped, original - value,
                    original) != original);
            }
        }

        #endregion Public Events

        #region Public Properties

        /// <summary>
        /// 'Gets or Sets the current receiver configuration to be used by the engine.
        /// </summary>
        public override IReceiverConfiguration ReceiverConfiguration
        {
            get
            {
                return base.ReceiverConfiguration;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Receiver Settings is Null");
                }

                if (Object.Equals(value, _receiverConfiguration))
                {
                    return;
                }

                _receiverConfiguration = value;

                if (receiver != null && !Disposed)
                {
                    receiver.Configure(_receiverConfiguration);
                }
            }
        }

        /// <summary>
        /// 'Gets or Sets the current receiver settings to be used by the engine.
        /// </summary>
        public override IReceiverSettings ReceiverSettings
        {
            get
            {
                return base.ReceiverSettings;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Receiver Settings is Null");
                }

                if (_receiverConfiguration != null && Object.Equals(value, _receiverConfiguration.ReceiverSettings))
                {
                    return;
                }

                if (_receiverConfiguration != null)
                {
                    _receiverConfiguration.ReceiverSettings = value;
                }
                else
                {
                    _receiverConfiguration = new ReceiverConfiguration();
                    _receiverConfiguration.ReceiverSettings = value;
                }

                if (receiver != null && !Disposed)
                {
                    receiver.Configure(_receiverConfiguration);
                }
            }
        }

        /// <summary>
        /// 'Gets or Sets the current realtime settings to be used by the engine.
        /// </summary>
        public override IRealtimeSettings RealtimeSettings
        {
            get
            {
                return base.RealtimeSettings;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Receiver Settings is Null");
                }

                if (_receiverConfiguration != null && Object.Equals(value, _receiverConfiguration.RealtimeSettings))
                {
                    return;
                }

                if (_receiverConfiguration != null)
                {
                    _receiverConfiguration.RealtimeSettings = value;
                }
                else
                {
                    _receiverConfiguration = new ReceiverConfiguration();
                    _receiverConfiguration.RealtimeSettings = value;
                }

                if (receiver != null && !Disposed)
                {
                    receiver.Configure(_receiverConfiguration);
                }
            }
        }

        /// <summary>
        /// Set and get the local Replay Logging Path.
        /// </summary>
        public string LoggingFolder
        {
            get
            {
                return loggingFolder;
            }

            set
            {
                loggingFolder = value;
            }
        }

        /// <summary>
        /// Set and get Replay Logging Flag.
        /// </summary>
        public bool EnableReplayLogging
        {
            get
            {
                return enableReplayLogging;
            }

            set
            {
                enableReplayLogging = value;
            }
        }

        /// <summary>
        /// Gets whether the engine has been disposed.
        /// </summary>
        public bool Disposed
        {
            get
            {
                return disposed;
            }
            private set
            {
                disposed = value;
            }
        }
        #endregion Public Properties

        #region Construction and Destruction

        /// <summary>
        /// Initialises a new instance of the GNSSEngine class.
        /// </summary>
        /// <param name="gnssProtocols">The GNSS protocols to utilise on connection.</param>
        public GNSSEngine(GNSSProtocolCollection gnssProtocols)
        {
            serialNumber = "Unknown";

            if (AuthorizationManager.IsAuthorized == false)
            {
                throw new AuthorizationException();
            }

            if (gnssProtocols == null)
            {
                throw new ArgumentNullException("gnssProtocols");
            }

            if (gnssProtocols.Count == 0)
            {
                throw new ArgumentException("Empty protocol collection is invalid");
            }

            this.gnssProtocols = gnssProtocols;

            Disposed = false;
        }

        #endregion Construction and Destruction

        #region Public Methods

        /// <summary>
        /// Connects to the specified connection.
        /// </summary>
        /// <param name="connection">The connection to connect to.</param>
        public void Connect(IConnection connection)
        {
            if (this.connection != null)
            {
                throw new ArgumentException("Already Connected");
            }

            if (connection == null)
            {
                throw new ArgumentNullException("Connection is null");
            }

            if (connectionTimeout != null)
            {
                throw new ArgumentNullException("Existing connection timeout timer");
            }

            try
            {
                // Clears any leftover detector, receiver, correction engine and timer before a new
                // attempt, then ResetStatus sets the default disconnect reason and drops any
                // queued install option.
                InternalDisconnect();
                ResetStatus();

                // Subscribed before detection starts, so replay logging can capture the bytes
                // exchanged during detection too.
                connection.DataBufferReceived += OnDataBufferReceived;

                DeviceDetector detector = new DeviceDetector();
                {
                    foreach (IGNSSProtocol ignssProtocol in gnssProtocols)
                    {
                        detector.InstallRecogniser(ignssProtocol.CreateRecogniser());
                    }

                    detector.TimeoutOccurred += OnPortDetectorTimeoutOccurred;
                    detector.DetectionCompleted += OnDetectionCompleted;
                }

                deviceDetector = detector;
                // The connection must be stored before Start, because OnDetectionCompleted ignores
                // results while this field is null.
                this.connection = connection;
                deviceDetector.Start(connection);
            }
            catch (Exception e)
            {
                Log.Instance(this).Error(e.Message, e);
                // On failure the handler is unhooked and all state is torn down before rethrowing,
                // so a later Connect is not rejected as "Already Connected".
                connection.DataBufferReceived -= OnDataBufferReceived;
                InternalDisconnect();

                throw;
            }
        }

        /// <summary>
        /// Applies the specified NMEA output settings and causes them to be sent in a separate thread.
        /// </summary>
        /// <param name="settings">The settings to apply</param>
        public void ApplyNMEAOutputSettings(INMEAOutputSettings settings)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(callback => CommitNMEAOutputSettings(settings)));
        }

        /// <summary>
        /// Requests the installation of an option.
        /// </summary>
        /// <param name="optionKey">The option key.</param>
        public void InstallOption(string optionKey)
        {
            if (false == IsConnected)
            {
                pendingInstallOption = new InstallOption(optionKey);
                return;
            }

            pendingInstallOption = null;

            receiver.Configure(new InstallOption(optionKey));
        }

        /// <summary>
        /// Disconnects the engine from the GNSS Receiver.
        /// </summary>
        public void Disconnect()
        {
            if (null == connectionTimeout)
            {
                // Due time 0 makes the disconnect run at once on a thread-pool thread. If a
                // timeout timer already exists, this call does nothing, and the pending timer
                // decides the disconnect reason.
                connectionTimeout = new Timer(OnNormalTimeout, DisconnectedReason.Normal, 0, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Request the receiver Reset.
        /// </summary>
        public void Reset()
        {
            if (false == IsConnected)
            {
                return;
            }

            EventWaitHandle waitEvent = new ManualResetEvent(false);

            // Request the reset
            receiver.Request(new GNSSRequest(GNSSRequestID.ResetRequest, waitEvent));

            // Blocks the caller until the receiver signals the wait handle; there is no time
            // limit.
            bool completed = waitEvent.WaitOne(Timeout.Infinite, false);

            using (waitEvent)
            {
                waitEvent = null;
            }

            if (null == connectionTimeout)
            {
                // Waits 5000 ms before tearing down, with Reset as the reason, so the request can
                // reach the unit first.
                connectionTimeout = new Timer(OnNormalTimeout, DisconnectedReason.Reset, 1000 * 5, Timeout.Infinite);
            }
        }

        /// <summary>
        /// request the receiver to power down.
        /// </summary>
        public void PowerDown()
        {
            if (false == IsConnected)
            {
                return;
            }

            EventWaitHandle waitEvent = new ManualResetEvent(false);

            // Request the Power Down
            receiver.Request(new GNSSRequest(GNSSRequestID.PowerDownRequest, waitEvent));

            bool completed = waitEvent.WaitOne(Timeout.Infinite, false);

            using (waitEvent)
            {
                waitEvent = null;
            }

            if (null == connectionTimeout)
            {
                // Same 5000 ms delay as Reset, reported with PowerDown as the reason.
                connectionTimeout = new Timer(OnNormalTimeout, DisconnectedReason.PowerDown, 1000 * 5, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Disposer
        /// </summary>
        public void Dispose()
        {
            // Set first so the setting properties stop forwarding configuration to the receiver
            // while teardown runs.
            Disposed = true;

            DisposeObject(true);

            GC.SuppressFinalize(this);
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Resets the GNSS Engine to a standard state at the start of each connection.
        /// </summary>
        protected override void ResetStatus()
        {
            pendingInstallOption = null;

            // DeviceOffline is the reason used when the receiver closes by itself; Reset,
            // PowerDown and the other timeouts overwrite it in OnNormalTimeout.
            disconnectReason = DisconnectedReason.DeviceOffline;

            base.ResetStatus();
        }

        /// <summary>
        /// Raises the DisconnectedEvent
        /// </summary>
        /// <param name="reason"></param>
        protected override void OnDisconnected(DisconnectedReason reason)
        {
            // The receiver is unhooked before the event is raised, so handlers cannot receive more
            // receiver events; the rest of the state is cleared only after they have run.
            InternalReceiverDisconnect();

            base.OnDisconnected(reason);

            InternalDisconnect();
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Writes the received data to the replay log while replay logging is enabled,
        /// and stops an active replay log once it has been disabled.
        /// </summary>
        /// <param name="buffer"></param>
        private void OnDataBufferReceived(byte[] buffer)
        {
            if (EnableReplayLogging)
            {
                // Logging starts lazily on the first buffer after it is enabled, and later calls
                // return at once while a writer exists.
                StartReplayLogging();

                // Copied to a local because StopReplayLogging can null the field on another thread
                // between the check and the write.
                GNSSReplayFileWriter writer = replayFileWriter;
                if (writer != null)
                {
                    writer.Write(buffer);
                }

                return;
            }

            // Disabling the flag closes the file only when the next buffer arrives, not when the
            // property is set.
            if (replayFileWriter != null)
            {
                StopReplayLogging();
            }
        }

        /// <summary>
        /// Commits the NMEA Output Settings through the receiver
        /// </summary>
        /// <param name="settings">The settings to apply</param>
        private void CommitNMEAOutputSettings(INMEAOutputSettings settings)
        {
            // Only ports that accept NMEA input are configured; the others are skipped without a
            // message.
            if ((settings.Port.PortCapabilities & ReceiverPort.PortCapabilitiesType.NMEAInput) != ReceiverPort.PortCapabilitiesType.NMEAInput)
            {
                return;
            }

            IGNSSReceiver engReceiver = receiver;
            if ((engReceiver == null) || (engReceiver.IsOpen == false))
            {
                return;
            }

            IConnection engConnection = connection;
            if (engConnection == null)
            {
                return;
            }

            // A new handle is created for each commit so the wait below cannot be satisfied by an
            // earlier apply.
            settings.WaitEvent = new ManualResetEvent(false);

            engReceiver.Configure(settings);

            if (((settings.Port.PortCapabilities & ReceiverPort.PortCapabilitiesType.NMEAOutput) == ReceiverPort.PortCapabilitiesType.NMEAOutput))
            {
                // A port that also outputs NMEA changes the incoming stream, so the engine waits
                // for the receiver to finish and then schedules a disconnect with RefreshOutput
                // after 5000 ms.
                settings.WaitEvent.WaitOne();

                // kick off the connection timeout again
                if (connectionTimeout == null)
                {
                    connectionTimeout = new Timer(OnNormalTimeout, DisconnectedReason.RefreshOutput, 1000 * 5, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Resets the timeout timer (after apply settings complete)
        /// </summary>
        /// <param name="state"></param>
        private void OnNormalTimeout(object state)
        {
            // Works on a local copy because InternalDisconnect can null and dispose the field
            // while this callback runs.
            Timer callback = connectionTimeout;

            try
            {
                if (callback != null)
                {
                    // Stops the timer from firing again. If it has already been disposed, Change
                    // throws, and the local is dropped so it is not disposed a second time.
                    callback.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
            catch (Exception e)
            {
                callback = null;
            }

            // Stored before the event is raised so any later receiver close reports the same
            // reason.
            disconnectReason = (DisconnectedReason)state;
            OnDisconnected((DisconnectedReason)state);

            if (callback != null)
            {
                callback.Dispose();
                callback = null;
            }
            // Cleared only after the event has been raised, so Disconnect, Reset and the other
            // timeout starters cannot queue a second timer while handlers run.
            connectionTimeout = null;

            // Many places rely on IsConnected, but will not chnage until after the event is raised
            IsConnected = false;
        }

        /// <summary>
        /// Resets the timeout timer (after apply settings complete)
        /// </summary>
        /// <param name="state"></param>
        private void OnResetTimeout(object state)
        {
            // Same timer handling as OnNormalTimeout, but used after a failed connect: only the
            // receiver is closed and no Disconnected event is raised.
            Timer cachedTimeoutTimer = connectionTimeout;

            try
            {
                if (cachedTimeoutTimer != null)
                {
                    cachedTimeoutTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
            catch (Exception exception)
            {
                cachedTimeoutTimer = null;
            }

            InternalReceiverDisconnect();

            if (cachedTimeoutTimer != null)
            {
                cachedTimeoutTimer.Dispose();
                cachedTimeoutTimer = null;
            }

            connectionTimeout = null;

            // Many places rely on IsConnected, but will not change
            IsConnected = false;
        }

        /// <summary>
        /// Raised when a device has been successfully detected.
        /// </summary>
        private void OnDetectionCompleted(DeviceDetectionResult result, IDeviceInfo deviceInfo)
        {
            // Resync through thread
            WaitCallback waitCallback = null;

            // The engine may have been disconnected while detection was running; late results are
            // then dropped.
            if (connection == null)
            {
                return;
            }

            if (connection.WorkQueue == null)
            {
                return;
            }

            if (result == DeviceDetectionResult.Successful)
            {
                // A successful result is passed to the connection's work queue, so the receiver is
                // created on that queue's thread rather than the detector's.
                connection.WorkQueue.Enqueue(OnProtocolDetected, deviceInfo);

                return;
            }

            if (waitCallback == null)
            {
                waitCallback = new WaitCallback(OnDetectionFailedCallback);
            }

            // A failure is handled on the thread pool, so the detector can be closed and disposed
            // outside its own callback.
            ThreadPool.QueueUserWorkItem(waitCallback);
        }

        private void OnProtocolDetected(IDeviceInfo deviceInfo)
        {
            ConnectReceiverToDevice(deviceInfo);
        }

        /// <summary>
        /// Raised when the device detection did not find a supported device.
        /// </summary>
        private void OnDetectionFailed()
        {
            CloseDeviceDetector();

            OnReceiverInitialiseFailed();
        }

        private void OnReceiverClosed()
        {
            ILogger logger = Log.Instance(this);
            const string message = "Timeout";

            logger.Debug(message);

            // A close after initialisation is a disconnect with the stored reason; a close before
            // it counts as an unsupported device.
            if (IsConnected)
            {
                if (connectionTimeout == null)
                {
                    connectionTimeout = new Timer(OnNormalTimeout, disconnectReason, 0, Timeout.Infinite);
                }

                return;
            }

            OnReceiverInitialiseFailed();
        }

        /// <summary>
        /// Shared by the detector and the receiver. A timeout before initialisation reports
        /// NoResponse; after it, the engine disconnects as DeviceOffline.
        /// </summary>
        private void OnPortDetectorTimeoutOccurred()
        {
            ILogger logger = Log.Instance(this);
            const string message = "Connection Timeout";

            logger.Debug(message);

            if (IsConnected)
            {
                if (connectionTimeout == null)
                {
                    const int initialInterval = 0;
                    connectionTimeout = new Timer(OnNormalTimeout, DisconnectedReason.DeviceOffline, initialInterval,
                        Timeout.Infinite);
                }

                return;
            }

            OnConnectFailed(ConnectFailedReason.NoResponse);
        }

        /// <summary>
        /// Raised when a receiver has been initialised with a successful compatible version.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="capabilities"></param>
        private void OnReceiverInitialisedEvent(IReceiverInfo info, IReceiverCapabilities capabilities)
        {
            // Set before publishing so handlers of the connected event already see IsConnected as
            // true.
            IsConnected = true;
            ReceiverInfo = info;
            ReceiverCapabilities = capabilities;
            // Replaces "Unknown", so a replay file started earlier can be renamed with the real
            // serial number when it stops.
            serialNumber = info.DeviceID;

            PublishConnected(ReceiverInfo, ReceiverCapabilities);
        }

        /// <summary>
        /// Raised when a receiver has failed to initialise and has been rendered unsupported.
        /// </summary>
        private void OnReceiverInitialiseFailed()
        {
            OnConnectFailed(ConnectFailedReason.NotSupported);
        }

        /// <summary>
        /// Unhooks, closes and disposes the device detector.
        /// </summary>
        private void CloseDeviceDetector()
        {
            DeviceDetector detector = deviceDetector;
            if (detector == null)
            {
                return;
            }

            // Unhooked before Close so events raised during close do not come back into the
            // engine.
            detector.DetectionCompleted -= OnDetectionCompleted;
            detector.TimeoutOccurred -= OnPortDetectorTimeoutOccurred;

            detector.Close();
            deviceDetector = null;

            detector.Dispose();
            detector = null;
        }

        /// <summary>
        /// Clears down the port detector, the receiver, the correction engine and the timeout timer.
        /// </summary>
        private void InternalDisconnect()
        {
            // Each field is cleared before its object is disposed, so a re-entrant or concurrent
            // call finds null and does not dispose it twice.
            DeviceDetector detector = deviceDetector;
            deviceDetector = null;

            if (detector != null)
            {
                detector.Dispose();
                detector = null;
            }

            IGNSSReceiver currentReceiver = receiver;
            receiver = null;

            if (currentReceiver != null)
            {
                currentReceiver.Dispose();
                currentReceiver = null;
            }

            InternetCorrectionEngine correctionEngine = internetCorrectionEngine;
            internetCorrectionEngine = null;

            if (correctionEngine != null)
            {
                correctionEngine.Dispose();
                correctionEngine = null;
            }

            Timer timeoutTimer = connectionTimeout;
            connectionTimeout = null;

            if (timeoutTimer != null)
            {
                timeoutTimer.Dispose();
                timeoutTimer = null;
            }

            connection = null;
            // Back to the placeholder used to name replay files before a receiver reports its ID.
            serialNumber = "Unknown";
            lastReplayFileName = null;
        }

        /// <summary>
        /// Disconnect the Receiver
        /// </summary>
        private void InternalReceiverDisconnect()
        {
            // Cleared first so OnDataBufferReceived, CommitNMEAOutputSettings and the property
            // setters stop using the receiver being closed.
            IGNSSReceiver rec = receiver;
            receiver = null;

            if (null == rec)
            {
                return;
            }

            // The stream handler is removed before the file is closed, so no further buffers
            // reopen a new replay file.
            IConnection currentConnection = connection;
            if (null != currentConnection)
            {
                currentConnection.DataBufferReceived -= OnDataBufferReceived;
            }

            if (null != replayFileWriter)
            {
                StopReplayLogging();
            }

            // All receiver events are unhooked before Close, so status raised while closing does
            // not reach the engine's handlers.
            rec.RTXSubscriptionStatusReceived -= OnRTXSubscriptionStatusReceived;
            rec.ITRFEpochStatusReceived -= OnITRFEpochStatusReceived;
            rec.SBASStatusReceived -= OnSBASStatusReceived;
            rec.OmniSTARStatusReceived -= OnOmniSTARStatusReceived;
            rec.InternetStatusReceived -= OnInternetStatusReceived;
            rec.RTCStatusReceived -= OnRTCStatusReceived;
            rec.PositionSolutionReceived -= OnPositionSolutionReceived;
            rec.TrackingStateReceived -= OnTrackingStateReceived;
            rec.WeekTimeReceived -= OnWeekTimeReceived;
            rec.HardwareStatusReceived -= OnHardwareStatusReceived;

            rec.Initialised -= OnReceiverInitialisedEvent;
            rec.InitialiseFailed -= OnReceiverInitialiseFailed;

            rec.Closed -= OnReceiverClosed;
            rec.TimeoutOccurred -= OnPortDetectorTimeoutOccurred;

            rec.Close();

            rec.Dispose();
            rec = null;
        }

        /// <summary>
        /// Dispose object to act as the destructor
        /// </summary>
        /// <param name="manual">If we was our dispose method called manually</param>
        private void DisposeObject(bool manual)
        {
            // Teardown runs only from Dispose; on the finalizer path other managed objects may
            // already be finalized.
            if (false == manual)
            {
                return;
            }

            StopReplayLogging();
            InternalDisconnect();
        }

        /// <summary>
        /// Create a new receiver object
        /// </summary>
        /// <param name="deviceInfo"></param>
        private void ConnectReceiverToDevice(IDeviceInfo deviceInfo)
        {
            // The detector has finished its work and is released before the receiver takes over
            // the connection.
            CloseDeviceDetector();

            IGNSSReceiver newReceiver = null;

            IReadOnlyCollection<IGNSSProtocol> collection = gnssProtocols;

            if (collection == null || collection.Count == 0)
            {
                throw new InvalidOperationException("Must have at least one protocol installed");
            }

            foreach (IGNSSProtocol protocol in collection)
            {
                // Protocol IDs are compared without regard to case. If several protocols match,
                // the last one in the collection supplies the receiver.
                if (String.Compare(protocol.ID, deviceInfo.Protocol, true) == 0)
                {
                    internetCorrectionEngine = null;
                    internetCorrectionEngine =
                        new InternetCorrectionEngine(new NetworkConnectionFactory());
                    newReceiver = protocol.CreateReceiver(internetCorrectionEngine);
                }
            }

            if (newReceiver == null)
            {
                // When no protocol matches, no receiver is created and no event is raised here;
                // the engine stays unconnected.
                return;
            }

            // All handlers are attached before Open so initialisation, timeout and status events
            // raised during Open are not missed.
            newReceiver.TimeoutOccurred += OnPortDetectorTimeoutOccurred;
            newReceiver.Closed += OnReceiverClosed;
            newReceiver.Initialised += OnReceiverInitialisedEvent;
            newReceiver.InitialiseFailed += OnReceiverInitialiseFailed;

            newReceiver.HardwareStatusReceived += OnHardwareStatusReceived;
            newReceiver.WeekTimeReceived += OnWeekTimeReceived;
            newReceiver.TrackingStateReceived += OnTrackingStateReceived;
            newReceiver.PositionSolutionReceived += OnPositionSolutionReceived;
            newReceiver.RTCStatusReceived += OnRTCStatusReceived;
            newReceiver.InternetStatusReceived += OnInternetStatusReceived;
            newReceiver.OmniSTARStatusReceived += OnOmniSTARStatusReceived;
            newReceiver.SBASStatusReceived += OnSBASStatusReceived;
            newReceiver.ITRFEpochStatusReceived += OnITRFEpochStatusReceived;
            newReceiver.RTXSubscriptionStatusReceived += OnRTXSubscriptionStatusReceived;

            receiver = newReceiver;

            receiver.Open(connection);

            // A queued install option is sent before the stored configuration, and then it is
            // dropped so it is sent only once.
            if (pendingInstallOption != null)
            {
                receiver.Configure(pendingInstallOption);
                pendingInstallOption = null;
            }

            if (_receiverConfiguration != null)
            {
                receiver.Configure(_receiverConfiguration);
            }
        }

        /// <summary>
        /// Raises the 'ConnectFailed' event.
        /// </summary>
        /// <param name="failedReason">The reason why the connection failed.</param>
        private void OnConnectFailed(ConnectFailedReason failedReason)
        {
            const string message = "CONNECT FAILURE";
            ILogger logger = Log.Instance(this);

            logger.Error(message);

            if (connectionTimeout == null)
            {
                // Schedules OnResetTimeout at once to close the receiver; it is skipped if a
                // timeout timer is already pending.
                connectionTimeout = new Timer(OnResetTimeout, null, 0, Timeout.Infinite);
            }

            OnConnectFailedEvent(failedReason);

            // Teardown runs after the event, so handlers still run while the connection is stored.
            InternalDisconnect();
        }

        private void OnConnectFailedEvent(ConnectFailedReason connectFailedReason)
        {
            connectFailed.Publish(connectFailedReason);
        }

        /// <summary>
        /// Start Replay logging
        /// </summary>
        private void StartReplayLogging()
        {
            if (null != replayFileWriter)
            {
                return;
            }

            try
            {
                // With no folder set, Path.Combine yields a bare file name, which is resolved
                // against the current directory.
                string currentLoggingFolder = LoggingFolder ?? String.Empty;

                if (false == String.IsNullOrEmpty(currentLoggingFolder) && !Directory.Exists(currentLoggingFolder))
                {
                    Directory.CreateDirectory(currentLoggingFolder);
                }

                // The stamp uses local time, for example "Rover-20240102-030405" followed by the
                // scratch extension.
                string fileName = "Rover-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + Constants.SCRATCH_FILE_EXT;
                fileName = Path.Combine(currentLoggingFolder, fileName.Replace(':', '-'));
                // The name is stored before it is formatted, so StopReplayLogging can format it
                // again with "Unknown" and with the serial number.
                lastReplayFileName = fileName;

                string filePath = String.Format(fileName, serialNumber);
                replayFileWriter = new GNSSReplayFileWriter(filePath);

                loggingStarted.Publish(filePath);
            }
            catch (Exception exception)
            {
                // Any failure is only logged and the writer stays null, so the next received
                // buffer tries to start logging again.
                Log.Instance(this).Error(exception.Message, exception);
            }
        }

        /// <summary>
        /// Stop Replay Logging
        /// </summary>
        private void StopReplayLogging()
        {
            try
            {
                GNSSReplayFileWriter currentReplayFileWriter = replayFileWriter;
                // Nulled before closing so OnDataBufferReceived no longer picks up a writer that
                // is being closed.
                replayFileWriter = null;

                if (null == currentReplayFileWriter)
                {
                    return;
                }

                currentReplayFileWriter.Close();
                currentReplayFileWriter.Dispose();
                currentReplayFileWriter = null;

                // The first name is the file as opened with the placeholder serial, and the second
                // uses the serial number currently known; the move renames the one to the other.
                string tempFileName = String.Format(lastReplayFileName, "Unknown");
                string finalFileName = String.Format(lastReplayFileName, serialNumber);

                try
                {
                    File.Move(tempFileName, finalFileName);
                }
                catch (Exception ex)
                {
                    // A failed rename is only logged; LoggingStopped is still published with both
                    // names.
                    Log.Instance(this).Error(ex.Message, ex);
                }

                loggingStopped.Publish(tempFileName, finalFileName);
            }
            catch (Exception exception)
            {
                Log.Instance(this).Error(exception.Message, exception);
            }
        }

        /// <summary>
        /// Callback wrapper for OnDetectionFailed
        /// </summary>
        /// <param name="state"></param>
        private void OnDetectionFailedCallback(object state)
        {
            OnDetectionFailed();
        }
        #endregion Private Methods
    }
}
