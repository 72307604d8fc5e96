/*
 * Connects one client connection to a shared GNSS receiver engine. The constructor validates the
 * client's authorization, records the feature flags it grants, wraps the engine manager in a
 * ShareableGNSSEngine and subscribes to that engine's events. Client requests and acknowledgements
 * go straight to the engine. Engine events come back as packets through the PacketDataHandler, or
 * as UserPermissionRequired when the server handles permission prompts. Demo limits are checked on
 * each week-time message and can end the session through ClientClosed. A ManualResetEvent is reset
 * on connect and set on disconnect, so Dispose can wait for the disconnect to finish before it
 * unsubscribes and disposes the engine.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.Engine;
using Brimeto.GalneNix.GNSS.Core;
using Brimeto.GalneNix.GNSS.Core.Data.Epoch;
using Brimeto.GalneNix.GNSS.System.GNSS;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;
using Brimeto.GalneNix.Data.XBO;
using UserPermissionRequest = Brimeto.GNSSDirect.Server.v1.UserPermissionRequest;

namespace Brimeto.GNSSDirect.Server.v2
{
    /// <summary>
    /// Interface to all of the logic associated with a connection from a client and a GNSS receiver
    /// </summary>
    public class GNSSEngineClient : IDisposable, IGNSSEngineClient
    {
        #region Member Data

#pragma warning disable 414
        /// <summary>
        /// Build Version of the API
        /// </summary>
        const int CurrentAPIVersion = 172;
#pragma warning restore 414

        /// <summary>
        /// Event raised if permission must be obtained from the user
        /// </summary>
        public event ProtectedEventHandler<Guid> UserPermissionRequired;

        /// <summary>
        /// Event raised when the client is closed
        /// </summary>
        public event ProtectedEventHandler ClientClosed;

        /// <summary>
        /// The manager of all available gnss receivers
        /// </summary>
        private GNSSEngineManager _gnssEngineManager;

        /// <summary>
        /// Access to the GNSS Receiver
        /// </summary>
        protected ShareableGNSSEngine _shareableGNSSEngine;

        /// <summary>
        /// Configuration of the receiver
        /// </summary>
        private IReceiverConfiguration _currentReceiverConfiguration;

        /// <summary>
        /// State that the configuration is changing
        /// </summary>
        private EventWaitHandle _configChangingEvent;

        /// <summary>
        /// Stopwatch for demo mode
        /// </summary>
        private Stopwatch _stopWatch;

        /// <summary>
        /// Read/Write class to handle streaming data to client
        /// </summary>
        protected readonly PacketDataHandler _packetDataHandler;
        #endregion

        #region Authorization Properties

        /// <summary>
        /// Version of the API being used on the server
        /// </summary>
        private Byte _apiVersion;
        /// <summary>
        /// Version of the API being used on the server
        /// </summary>
        public Byte APIVersion
        {
            // Nothing in this class assigns _apiVersion, so the value read here is whatever the
            // field holds by default.
            get { return _apiVersion; }
            private set { _apiVersion = value; }
        }


        /// <summary>
        /// Authorization information being used by the client
        /// </summary>
        private Brimeto.GalneNix.Core.Authorization.IAuthorizationInfo _authInfo;
        /// <summary>
        /// Authorization information being used by the client
        /// </summary>
        public Brimeto.GalneNix.Core.Authorization.IAuthorizationInfo AuthorizationInfo
        {
            // Set once by the constructor, and only after validation has succeeded, so a
            // constructed client always holds the key that passed either the V1 or the V2 check.
            get { return _authInfo; }
            private set { _authInfo = value; }

        }
        /// <summary>
        /// Backing field for ReceiverConfiguration. The constructor gives it a new
        /// ReceiverConfiguration, and the property only stores and returns it. Configuration
        /// actually sent to the receiver goes through HandleConfigurationRequest, and the
        /// configuration used for change comparisons is _currentReceiverConfiguration.
        /// </summary>
        private IReceiverConfiguration _pendingReceiverConfiguration;
        /// <summary>
        /// Configuration being used by the client
        /// </summary>
        public IReceiverConfiguration ReceiverConfiguration
        {
            get
            {
                // Returns the stored object itself, so a caller that changes it changes this
                // client's copy too.
                return _pendingReceiverConfiguration;
            }
            set
            {
                // Accepts any value, including null; nothing in this class reads the field apart
                // from this getter.
                _pendingReceiverConfiguration = value;
            }

        }


        /// <summary>
        /// This flag and the ones after it are assigned only in the constructor, from the validated
        /// authorization data set. The private setters keep outside code from changing what the
        /// authorization granted.
        /// </summary>
        private bool _receiverEnabled;
        /// <summary>
        /// If the receiver is enabled
        /// </summary>
        public bool ReceiverEnabled
        {
            get { return _receiverEnabled; }
            private set { _receiverEnabled = value; }
        }


        /// <summary>
        /// Read by OnOperationOccurring and OnOperationOccurred. When it is false, firmware-update
        /// operations are kept from the client.
        /// </summary>
        private bool _restrictedAPIEnabled;
        /// <summary>
        /// If the restricted api is enabled
        /// </summary>
        public bool RestrictedAPIEnabled
        {
            get { return _restrictedAPIEnabled; }
            private set { _restrictedAPIEnabled = value; }
        }


        /// <summary>
        /// Set from the data set but not read anywhere in this class; the demo behaviour is driven
        /// by IsDemoDuration and IsDemoEpoch.
        /// </summary>
        private bool _demoEnabled;
        /// <summary>
        /// If the client is utilizing a demo
        /// </summary>
        public bool DemoEnabled
        {
            get { return _demoEnabled; }
            private set { _demoEnabled = value; }
        }


        /// <summary>
        /// Checked in OnWeekTimeReceived only when IsDemoDuration is false. If both flags are set,
        /// the duration limit is the one enforced.
        /// </summary>
        private bool _isDemoEpoch;
        /// <summary>
        /// If the authorization has an epoch limit
        /// </summary>
        public bool IsDemoEpoch
        {
            get { return _isDemoEpoch; }
            private set { _isDemoEpoch = value; }
        }


        /// <summary>
        /// When true, OnWeekTimeReceived times the session with a stopwatch against
        /// DemoDurationMinutes.
        /// </summary>
        private bool _isDemoDuration;
        /// <summary>
        /// If the authoirzation has a duration limit
        /// </summary>
        public bool IsDemoDuration
        {
            get { return _isDemoDuration; }
            private set { _isDemoDuration = value; }
        }


        /// <summary>
        /// Assigned only when IsDemoDuration is true. Otherwise it keeps the default 0, which is
        /// harmless because the comparison that reads it runs only for duration demos.
        /// </summary>
        private int _demoDurationMinutes;
        /// <summary>
        /// Number of minutes allowed for the demo
        /// </summary>
        public int DemoDurationMinutes
        {
            get { return _demoDurationMinutes; }
            private set { _demoDurationMinutes = value; }
        }


        /// <summary>
        /// Recorded from the authorization data set; nothing in this class reads it after
        /// construction.
        /// </summary>
        private bool _highAccuracyEnabled;
        /// <summary>
        /// If the client utilizes high accuracy positions
        /// </summary>
        public bool HighAccuracyEnabled
        {
            get { return _highAccuracyEnabled; }
            private set { _highAccuracyEnabled = value; }
        }


        /// <summary>
        /// Recorded from the authorization data set like HighAccuracyEnabled, and not read
        /// elsewhere in this class.
        /// </summary>
        private bool _multiHzPositionsEnabled;
        /// <summary>
        /// If the client utilizes multi Hz positions
        /// </summary>
        public bool MultiHzPositionsEnabled
        {
            get { return _multiHzPositionsEnabled; }
            private set { _multiHzPositionsEnabled = value; }

        }




        /// <summary>
        /// Auth XBO data set
        /// </summary>
        private Brimeto.GalneNix.Data.XBO.XBODataSet _xbo;
        /// <summary>
        /// Holds the data set produced by validation, so OnWeekTimeReceived can later ask the
        /// authorization manager whether a demo epoch has expired.
        /// </summary>
        private Brimeto.GalneNix.Data.XBO.XBODataSet AuthDataSet
        {
            get { return _xbo; }
            set { _xbo = value; }
        }

        /// <summary>
        /// Copied from the packet data handler. It is the identifier that every log line in this
        /// class formats in.
        /// </summary>
        private int _connectionID;
        /// <summary>
        /// The connection id of the GNSS Client
        /// </summary>
        public int ConnectionID
        {
            get { return _connectionID; }
            private set { _connectionID = value; }
        }

        #endregion

        #region Construction/Destruction

        /// <summary>
        /// Constructor utilized to initialize the engine client with the necessary information
        /// </summary>
        public GNSSEngineClient(Brimeto.GalneNix.Core.Authorization.IAuthorizationInfo authorizationInfo, GNSSEngineManager gnssEngineManager, PacketDataHandler packetDataHandler)
        {
            // All three arguments are checked before any validation runs, so a null argument
            // throws ArgumentNullException instead of failing later inside the authorization
            // manager.
            if (authorizationInfo == null)
                throw new System.ArgumentNullException(nameof(authorizationInfo));

            if (gnssEngineManager == null)
                throw new System.ArgumentNullException(nameof(gnssEngineManager));

            if (packetDataHandler == null)
                throw new System.ArgumentNullException(nameof(packetDataHandler));


            // Taken first so that the error log in InitializeSharedGNSSEngine, which may run
            // during construction, can already name the connection.
            ConnectionID = packetDataHandler.ConnectionID;

            // Filled through the out parameter of whichever validator runs; the flag queries below
            // read it.
            Brimeto.GalneNix.Data.XBO.XBODataSet authDataSet = null;

            Boolean authValid = false;

            // The validator is chosen by key length. A key of exactly 77 characters is checked by
            // ValidateAuthorizationInfoV1 and any other length by ValidateAuthorizationInfoV2.
            // Both report success through their return value and hand back the data set.
            if (authorizationInfo.AuthorizationKey.Length == 77)
                authValid = Authorization.AuthorizationManager.ValidateAuthorizationInfoV1(authorizationInfo, out authDataSet);
            else
                authValid = Authorization.AuthorizationManager.ValidateAuthorizationInfoV2(authorizationInfo, out authDataSet);

            // A failed check throws before any flag is stored or any engine is created. An
            // unauthorized client therefore never subscribes to receiver events and needs no
            // disposal of engine resources.
            if (!authValid)
                throw new System.UnauthorizedAccessException();

            //initialize authorization members
            RestrictedAPIEnabled = Authorization.AuthorizationManager.RestrictedAPIEnabled(authDataSet);
            // Each flag is a separate query against the same authDataSet, so the order of these
            // assignments does not matter.
            ReceiverEnabled = Authorization.AuthorizationManager.ReceiverEnabled(authDataSet);
            DemoEnabled = Authorization.AuthorizationManager.DemoEnabled(authDataSet);
            IsDemoEpoch = Authorization.AuthorizationManager.IsDemoEpoch(authDataSet);
            IsDemoDuration = Authorization.AuthorizationManager.IsDemoDuration(authDataSet);
            // The minute count is queried only when a duration limit applies, matching the only
            // place it is compared.
            if (IsDemoDuration)
            {
                DemoDurationMinutes = Authorization.AuthorizationManager.DemoDurationMinutes(authDataSet);
            }
            HighAccuracyEnabled = Authorization.AuthorizationManager.HighAccuracyEnabled(authDataSet);
            MultiHzPositionsEnabled = Authorization.AuthorizationManager.MultiHzPositionsEnabled(authDataSet);

            // Stored only after the feature flags are read, so a throwing flag query leaves no
            // partial authorization on the object (the constructor fails anyway).
            AuthorizationInfo = authorizationInfo;

            AuthDataSet = authDataSet;

            // Starts the client-facing configuration as a fresh default object, separate from the
            // engine's current configuration.
            ReceiverConfiguration = new ReceiverConfiguration();

            //initialize gnss members
            _gnssEngineManager = gnssEngineManager;
            // The handler is kept for the lifetime of the client; every event handler below sends
            // through it and null-checks it first.
            _packetDataHandler = packetDataHandler;

            //initialize the shareable gnss engine
            this._shareableGNSSEngine = new ShareableGNSSEngine(this, _gnssEngineManager);
			// Subscribes every engine event to this client; the ShareableGNSSEngine is built with
			// this client and the manager. If subscribing throws, the exception is logged and
			// rethrown, so construction fails. Handlers that use _configChangingEvent null-check
			// it because it is created only after this call.
			InitializeSharedGNSSEngine(_shareableGNSSEngine);

            // Create wait handle for replying to connect requests outside of normal Events mechanism
            _configChangingEvent = new ManualResetEvent(false);
        }

        #endregion

        #region IGNSSEngineClient Member Functions

        /// <summary>
        /// Handle a connect request
        /// </summary>
        public void HandleRequest(ConnectRequest connectRequest)
        {
            try
            {
                // Both debug lines run inside the try, so a null request or null URI fails here
                // and is caught and logged like any other connect error.
                Log.Instance<GNSSEngineClient>(this).DebugFormat("[HandleRequest(ConnectRequest)] For ClientSocket ID {0}", ConnectionID);
                Log.Instance<GNSSEngineClient>(this).DebugFormat("[HandleRequest(ConnectRequest)] Calling connect for socket {0} with URI [{1}]", ConnectionID, connectRequest.ConnectionUri.ToString());

                // The handle is reset before connecting so that a later Dispose blocks until
                // OnDisconnected sets it again for this connection, rather than passing straight
                // through a handle left set by an earlier disconnect.
                if (_configChangingEvent != null)
                    _configChangingEvent.Reset();

                // Errors from Connect are caught and logged below and not rethrown, so the caller
                // gets no failure signal from this method itself.
                this._shareableGNSSEngine.Connect(connectRequest.ConnectionUri);
            }
            catch (Exception ex)
            {
                Brimeto.GalneNix.Core.Log.Instance<GNSSEngineClient>(this).ErrorFormat("HandleRequest(ConnectRequest) - Exception: " + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Handle a disconnect, reset or poweroff request
        /// </summary>
        public void HandleRequest(GNSSPacketID packetID)
        {
            // Only the disconnect, reset and power-down IDs are acted on. Any other ID reaches the
            // default case and is ignored without logging.
            switch (packetID)
            {
                case GNSSPacketID.DisconnectRequest:
                    Log.Instance<GNSSEngineClient>(this).DebugFormat("[HandleRequest(GNSSPacketID)] For ClientSocket ID {0} - disconnecting receiver", this.ConnectionID);
                    // Disconnect catches and logs its own exceptions, so this case needs no try
                    // block of its own.
                    this.Disconnect();
                    break;
                case GNSSPacketID.ResetRequest:
                    Log.Instance<GNSSEngineClient>(this).DebugFormat("[HandleRequest(GNSSPacketID)] For ClientSocket ID {0} - resetting receiver", this.ConnectionID);
                    try
                    {
                        // _shareableGNSSEngine is null once Dispose has started, so a reset
                        // arriving during or after teardown does nothing.
                        if (_shareableGNSSEngine != null)
                            _shareableGNSSEngine.Reset();
                    }
                    catch (Exception ex)
                    {
                        Brimeto.GalneNix.Core.Log.Instance<GNSSEngineClient>(this).ErrorFormat("HandleRequest(ResetRequest) - Exception: " + ex.Message, ConnectionID, ex);
                    }
                    break;
                case GNSSPacketID.PowerDownRequest:
                    Brimeto.GalneNix.Core.Log.Instance<GNSSEngineClient>(this).DebugFormat("[HandleRequest(GNSSPacketID)] For ClientSocket ID {0} - powering off receiver", this.ConnectionID);
                    try
                    {
                        // The same null guard as for reset turns a late power-down request into a
                        // no-op. A failure inside PowerDown is only logged.
                        if (_shareableGNSSEngine != null)
                            _shareableGNSSEngine.PowerDown();
                    }
                    catch (Exception ex)
                    {
                        Brimeto.GalneNix.Core.Log.Instance<GNSSEngineClient>(this).ErrorFormat("HandleRequest(PowerOffRequest) - Exception: " + ex.Message, ConnectionID, ex);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Handle an install option request
        /// </summary>
        public void HandleRequest(InstallOptionRequest installOptionRequest)
        {
            // The log line runs before the try, so a null request is caught and logged when
            // OptionKey is read, not here.
            Log.Instance<GNSSEngineClient>(this).DebugFormat("[HandleRequest(InstallOptionRequest)] For ClientSocket ID {0}", ConnectionID);
            try
            {
                // Only the option key is passed on. Whether installation succeeded is not reported
                // back through this method.
                if (_shareableGNSSEngine != null)
                    _shareableGNSSEngine.InstallOption(installOptionRequest.OptionKey);
            }
            catch (Exception ex)
            {
                Brimeto.GalneNix.Core.Log.Instance<GNSSEngineClient>(this).ErrorFormat("HandleRequest(InstallOptionRequest) - Exception: " + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Handle an nmea output request
        /// </summary>
        public void HandleRequest(ApplyNMEAOutputSettingsRequest applyNMEAOutputRequest)
        {
            // Logging happens outside the try; the settings object is forwarded without being
            // checked or copied.
            Log.Instance<GNSSEngineClient>(this).DebugFormat("[HandleRequest(ConnectRequest)] For ClientSocket ID {0}", ConnectionID);
            try
            {
                // When the engine has already been released by Dispose, the settings are dropped
                // silently.
                if (_shareableGNSSEngine != null)
                    _shareableGNSSEngine.ApplyNMEAOutputSettings(applyNMEAOutputRequest.Settings);
            }
            catch (Exception ex)
            {
                Brimeto.GalneNix.Core.Log.Instance<GNSSEngineClient>(this).ErrorFormat("HandleRequest(ApplyNMEAOutputSettingsResponse) - Exception: " + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Handle a configuration request
        /// </summary>
        public void HandleConfigurationRequest(IReceiverConfiguration configurationRequest)
        {
            // The request is not stored in ReceiverConfiguration or _currentReceiverConfiguration.
            // The latter changes only when the engine raises ConfigurationChanged.
            Log.Instance<GNSSEngineClient>(this).DebugFormat("[HandleConfigurationRequest(IReceiverConfiguration)] For ClientSocket ID {0}", ConnectionID);
            try
            {
                // Handing the requested configuration to the engine's Configuration property is
                // the only step here. Any ConfigurationChanging, ConfigurationChanged,
                // ConfigurationChangeDenied or permission events that follow are handled by the
                // subscribed handlers below.
                if (_shareableGNSSEngine != null)
                    _shareableGNSSEngine.Configuration = configurationRequest;
            }
            catch (Exception ex)
            {
                Brimeto.GalneNix.Core.Log.Instance<GNSSEngineClient>(this).ErrorFormat("HandleConfigurationRequest(IReceiverConfiguration) - Exception: " + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Handle a acknowledgement of a notification
        /// </summary>
        public void HandleAcknowledgement(GNSSPacketID packetID)
        {
            // These two acknowledgements answer the ConfigurationChanging and OperationOccurring
            // packets this client sends. Other IDs fall to the default case and are ignored.
            switch (packetID)
            {
                case GNSSPacketID.ConfigurationChangingReceivedAck:
                    Log.Instance<GNSSEngineClient>(this).DebugFormat("[HandleAcknowledgement(GNSSPacketID)] For ClientSocket ID {0} -  Got ACK for ConfigChanging", ConnectionID);
                    try
                    {
                        // Forwards the client's answer to a ConfigurationChanging packet.
                        // OnConfigurationChanging makes the same call itself when the destination
                        // equals the current configuration.
                        if (_shareableGNSSEngine != null)
                            _shareableGNSSEngine.AcknowledgeConfigChangingReceived();
                    }
                    catch (Exception ex)
                    {
                        Brimeto.GalneNix.Core.Log.Instance<GNSSEngineClient>(this).ErrorFormat("HandleAcknowledgement(ConfigChangingReceived) - Exception: " + ex.Message, ConnectionID, ex);
                    }
                    break;

                case GNSSPacketID.OperationOccurringAck:
                    Log.Instance<GNSSEngineClient>(this).DebugFormat("[HandleAcknowledgement(GNSSPacketID)] For ClientSocket ID {0} - Got ACK for OperationOccuring", ConnectionID);
                    try
                    {
                        // Forwards the client's answer to an OperationOccurring packet.
                        // OnOperationOccurring makes the same call itself for firmware updates
                        // when the restricted API is off.
                        if (_shareableGNSSEngine != null)
                            _shareableGNSSEngine.AcknowledgeOperationOccurringReceived();
                    }
                    catch (Exception ex)
                    {
                        Brimeto.GalneNix.Core.Log.Instance<GNSSEngineClient>(this).ErrorFormat("HandleAcknowledgement(OperationOccurringReceived) - Exception: " + ex.Message, ConnectionID, ex);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// If the connection failed
        /// </summary>
        public void HandleConnectFailed(UriConnectFailedReason reason)
        {
            // Uses the same path as the engine's ConnectFailed event, so a failure reported from
            // outside also sends the reason or an authorization response to the client and then
            // raises ClientClosed.
            OnConnectFailed(reason);
        }

        /// <summary>
        /// Public Dispose Method
        /// </summary>
        public void Dispose()
        {
            // Standard dispose pattern. The managed teardown runs in Dispose(true), and
            // finalization is suppressed even though this class declares no finalizer.
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        #endregion


        #region Private Functions


        /// <summary>
        /// Disconnect the shareable gnss engine
        /// </summary>
        private void Disconnect()
        {
            try
            {
                // The field is copied to a local before the null check, so Dispose nulling
                // _shareableGNSSEngine between the check and the call cannot cause a
                // NullReferenceException.
                ShareableGNSSEngine gnssEngine = _shareableGNSSEngine;
                if (gnssEngine != null)
                {
                    gnssEngine.Disconnect();
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so a failed disconnect request leaves the
                // client open and raises no ClientClosed from here.
                Brimeto.GalneNix.Core.Log.Instance<GNSSEngineClient>(this).ErrorFormat("Disconnect() - Exception: " + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Initialize event handler connections to the shared gnss engine
        /// </summary>
        /// <param name="engine"></param>
        private void InitializeSharedGNSSEngine(ShareableGNSSEngine engine)
        {
            // Any handler added here must also be removed in UninitializeSharedGNSSEngine.
            // Otherwise the engine's delegates keep referencing this client after it has been
            // disposed.
            try
            {
                //gnss engine
                engine.Connected += OnConnected;
                engine.Disconnected += OnDisconnected;
                engine.ConnectFailed += OnConnectFailed;
                //messages continued
                engine.HardwareStatusReceived += OnHardwareStatusReceived;
                engine.WeekTimeReceived += OnWeekTimeReceived;
                engine.TrackingStateReceived += OnTrackingStateReceived;
                engine.PositionSolutionReceived += OnPositionSolutionReceived;
                engine.RTCStatusReceived += OnRTCStatusReceived;
                engine.InternetStatusReceived += OnInternetStatusReceived;
                engine.OmniSTARStatusReceived += OnOmniSTARStatusReceived;
                engine.SBASStatusReceived += OnSBASStatusReceived;
                engine.ITRFEpochStatusReceived += OnITRFEpochStatusReceived;
                engine.RTXSubscriptionStatusReceived += OnRTXSubscriptionStatusReceived;
                //operations
                engine.OperationOccurring += OnOperationOccurring;
                engine.OperationOccurred += OnOperationOccurred;
                engine.OperationRequestDenied += OnOperationRequestDenied;
                //configuration
                engine.ConfigurationChanging += OnConfigurationChanging;
                engine.ConfigurationChanged += OnConfigurationChanged;
                engine.ConfigurationChangeDenied += OnConfigurationChangeDenied;
                // Configuration permission prompts and operation permission prompts use separate
                // handlers, so the client sees which kind of request needs approval.
                engine.ConfigurationChangeUserPermissionRequired += OnConfigurationChangeUserPermissionRequired;
                //permissions
                engine.OperationUserPermissionRequired += OnOperationUserPermissionRequired;
            }
            catch (Exception ex)
            {
                Brimeto.GalneNix.Core.Log.Instance<GNSSEngineClient>(this).ErrorFormat("InitializeSharedGNSSEngine() - Exception: " + ex.Message, ConnectionID, ex);
                // Rethrowing makes a subscription failure abort the constructor instead of leaving
                // a half-subscribed client.
                throw;
            }
        }


        /// <summary>
        /// Must remove the event handlers that were attached in order to ensure the proper de-allocation of memory
        /// </summary>
        /// <param name="engine"></param>
        private void UninitializeSharedGNSSEngine(ShareableGNSSEngine engine)
        {
            try
            {
                // Removes exactly the handlers added in InitializeSharedGNSSEngine, in reverse
                // order of subscription.
                engine.OperationUserPermissionRequired -= OnOperationUserPermissionRequired;

                engine.ConfigurationChangeUserPermissionRequired -= OnConfigurationChangeUserPermissionRequired;

                engine.ConfigurationChangeDenied -= OnConfigurationChangeDenied;

                engine.ConfigurationChanged -= OnConfigurationChanged;

                engine.ConfigurationChanging -= OnConfigurationChanging;

                engine.OperationRequestDenied -= OnOperationRequestDenied;

                engine.OperationOccurred -= OnOperationOccurred;

                engine.OperationOccurring -= OnOperationOccurring;

                engine.RTXSubscriptionStatusReceived -= OnRTXSubscriptionStatusReceived;

                engine.ITRFEpochStatusReceived -= OnITRFEpochStatusReceived;

                engine.SBASStatusReceived -= OnSBASStatusReceived;

                engine.OmniSTARStatusReceived -= OnOmniSTARStatusReceived;

                engine.InternetStatusReceived -= OnInternetStatusReceived;

                engine.RTCStatusReceived -= OnRTCStatusReceived;

                engine.PositionSolutionReceived -= OnPositionSolutionReceived;

                engine.TrackingStateReceived -= OnTrackingStateReceived;

                engine.WeekTimeReceived -= OnWeekTimeReceived;

                engine.HardwareStatusReceived -= OnHardwareStatusReceived;

                // The connection handlers are removed last, after Dispose has already waited for
                // the disconnect that OnDisconnected signals.
                engine.ConnectFailed -= OnConnectFailed;
                engine.Disconnected -= OnDisconnected;
                engine.Connected -= OnConnected;
            }
            catch (Exception ex)
            {
                Brimeto.GalneNix.Core.Log.Instance<GNSSEngineClient>(this).ErrorFormat("UninitializeSharedGNSSEngine() - Exception: " + ex.Message, ConnectionID, ex);
                // Dispose catches and logs this rethrown exception, which means the engine
                // disposal and wait-handle disposal that follow the call there are skipped.
                throw;
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Sends a get permission request if user permission is handled by the server
        /// </summary>
        /// <param name="requestId"></param>
        protected virtual void OnOperationUserPermissionRequired(Guid requestId)
        {
            try
            {
                // UserPermissionHandler.HandledByServer decides where the prompt goes. If the
                // server handles it, UserPermissionRequired is raised with the request id.
                // Otherwise a UserPermissionRequest packet of type Operation carries the same id
                // to the client.
                if (UserPermissionHandler.HandledByServer)
                {
                    // Subscribers receive only the Guid; nothing else about the operation is
                    // passed on.
                    UserPermissionRequired.Publish(requestId);
                }
                else
                {
                    // Send a request to the client for user acknowledgement.
                    if (_packetDataHandler != null)
                        _packetDataHandler.Send(new UserPermissionRequest(requestId, UserPermissionRequest.RequestType.Operation));
                }
            }
            catch (Exception ex)
            {
                Brimeto.GalneNix.Core.Log.Instance<GNSSEngineClient>(this).ErrorFormat("OnOperationUserPermissionRequired(Guid) - Exception: " + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Sends a config user permission request if user permission is handled by the server
        /// </summary>
        /// <param name="requestId"></param>
        protected virtual void OnConfigurationChangeUserPermissionRequired(Guid requestId)
        {
            try
            {
                // The routing is the same as OnOperationUserPermissionRequired, but the packet is
                // tagged Configuration and the client-side send is traced before and after.
                if (UserPermissionHandler.HandledByServer)
                {
                    UserPermissionRequired.Publish(requestId);
                }
                else
                {
                    // Send a request to the client for user acknowledgement.
                    Log.Instance<GNSSEngineClient>(this).TraceFormat("Sending UserPermissionRequest for connection {0} for Guid {1}", this.ConnectionID, requestId);
                    // The second trace line is written only when the handler exists, so a missing
                    // "Sent" trace after a "Sending" trace marks a null handler or a failed Send.
                    if (_packetDataHandler != null)
                    {
                        _packetDataHandler.Send(new UserPermissionRequest(requestId, UserPermissionRequest.RequestType.Configuration));
                        Log.Instance<GNSSEngineClient>(this).TraceFormat("Sent UserPermissionRequest for connection {0}", this.ConnectionID);
                    }
                }
            }
            catch (Exception ex)
            {
                Brimeto.GalneNix.Core.Log.Instance<GNSSEngineClient>(this).ErrorFormat("OnConfigurationChangeUserPermissionRequired(Guid) - Exception: " + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Sends a connected message to the client
        /// </summary>
        /// <param name="info"></param>
        /// <param name="capabilities"></param>
        protected virtual void OnConnected(IReceiverInfo info, IReceiverCapabilities capabilities)
        {
            try
            {
                // Combines the receiver information and capabilities reported by the engine into
                // one ConnectedResponse.
                if (_packetDataHandler != null)
                    _packetDataHandler.Send(new ConnectedResponse(info, capabilities));
            }
            catch (Exception ex)
            {
                Brimeto.GalneNix.Core.Log.Instance<GNSSEngineClient>(this).ErrorFormat("OnConnected(IReceiverInfo) - Exception: " + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Sends a disconnected message to the client
        /// </summary>
        /// <param name="reason"></param>
        protected virtual void OnDisconnected(DisconnectedReason reason)
        {
            try
            {
                // The handle is set before anything else, which releases a Dispose blocked in
                // WaitOne after it asked the engine to disconnect. A local copy is used because
                // Dispose nulls the field.
                var changingEvent = _configChangingEvent;
                if (changingEvent != null)
                {
                    changingEvent.Set();
                }

                // The disconnect reason is sent to the client before ClientClosed is raised, so
                // the client learns why the connection ended.
                if (_packetDataHandler != null)
                    _packetDataHandler.Send(reason);

                // Raises ClientClosed on every disconnect, including the one Dispose itself
                // requests, so ClientClosed subscribers are notified during disposal too.
                CloseClient();
            }
            catch (Exception ex)
            {
                Brimeto.GalneNix.Core.Log.Instance<GNSSEngineClient>(this).ErrorFormat("OnDisconnected(DisconnectedReason) - Exception: " + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Sends a connect failed ack to the client if the reason is unauthorized and service must be closed upon that event
        /// </summary>
        /// <param name="reason"></param>
        protected virtual void OnConnectFailed(UriConnectFailedReason reason)
        {
            try
            {
                // A NotAuthorized reason is reported as an AuthorizationResponse with
                // NotAuthorised rather than as the raw reason; every other reason is sent as is.
                switch (reason)
                {
                    case UriConnectFailedReason.NotAuthorized:
                        //Send an authorization response to the client
                        if (_packetDataHandler != null)
                        {
                            _packetDataHandler.Send(new AuthorizationResponse(AuthorizationResponse.ResponseType.NotAuthorised));
                        }
                        break;

                    default:
                        if (_packetDataHandler != null)
                            _packetDataHandler.Send(reason);
                        break;
                }

                // After either branch the client is closed, so a failed connection always ends
                // this client's session.
                CloseClient();
            }
            catch (Exception ex)
            {
                Brimeto.GalneNix.Core.Log.Instance<GNSSEngineClient>(this).ErrorFormat("OnConnectFailed(UriConnectFailedReason) - Exception: " + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Sends all of the geodetic messages to the client
        /// </summary>
        /// <param name="status"></param>
        protected virtual void OnHardwareStatusReceived(IHardwareStatus status)
        {
            // Hardware status is passed to the client unchanged; a failed send is only logged.
            try
            {
                if (_packetDataHandler != null)
                    _packetDataHandler.Send(status);
            }
            catch (Exception ex)
            {
                Brimeto.GalneNix.Core.Log.Instance<GNSSEngineClient>(this).ErrorFormat("OnHardwareStatusReceived(IHardwareStatus) - Exception: " + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Sends all of the geodetic messages to the client
        /// </summary>
        /// <param name="status"></param>
        protected virtual void OnWeekTimeReceived(IWeekTime status)
        {
            try
            {
                // Every week-time message converts the receiver's time to UTC and passes it to the
                // authorization manager's Update before any demo check, so a session past its
                // limit still updates that clock.
                DateTime utcNow = status.DateTime.ToUTC();
                Authorization.AuthorizationManager.Update(utcNow);

                // Duration demos measure elapsed wall-clock time on this server from the first
                // week-time message, not receiver time. The first call only starts the stopwatch
                // and sends the message. For example, with a 30-minute limit, a message arriving
                // 29.9 minutes after the first is forwarded, while one at 30.0 minutes or later
                // ends the session.
                if (IsDemoDuration)
                {
                    if (_stopWatch == null)
                    {
                        _stopWatch = new Stopwatch();
                        _stopWatch.Start();
                    }
                    else if (_stopWatch.Elapsed.TotalMinutes >= DemoDurationMinutes)
                    {
                        // Stopping and clearing the stopwatch means any message that still arrives
                        // starts a new timing period. The session itself is ended by the
                        // ClientClosed raised next.
                        _stopWatch.Stop();
                        _stopWatch = null;

                        // The client is told its access ended before the close is raised.
                        if (_packetDataHandler != null)
                            _packetDataHandler.SendUnauthorizedAccessResponse();

                        // Publishing ClientClosed directly has the same effect as CloseClient. The
                        // return keeps the expired week time from being sent to the client.
                        ClientClosed.Publish();
                        return;
                    }
                }
                else if (IsDemoEpoch)
                {
                    // For epoch demos the stored data set is checked for expiry on every message.
                    // Once it has expired, each later message repeats the unauthorized response
                    // and the close.
                    if (Authorization.AuthorizationManager.DemoEpochHasExpired(AuthDataSet))
                    {
                        if (_packetDataHandler != null)
                            _packetDataHandler.SendUnauthorizedAccessResponse();

                        ClientClosed.Publish();
                        return;
                    }
                }

                // Reached only when no demo limit applies or the limit has not yet run out.
                if (_packetDataHandler != null)
                    _packetDataHandler.Send(status);
            }
            catch (Exception ex)
            {
                Brimeto.GalneNix.Core.Log.Instance<GNSSEngineClient>(this).ErrorFormat("OnWeekTimeReceived(IWeekTime) - Exception: " + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Sends all of the geodetic messages to the client
        /// </summary>
        /// <param name="status"></param>
        protected virtual void OnTrackingStateReceived(ITrackingState status)
        {
            // Tracking state is forwarded unchanged, with no authorization check of its own.
            try
            {
                if (_packetDataHandler != null)
                    _packetDataHandler.Send(status);
            }
            catch (Exception ex)
            {
                Brimeto.GalneNix.Core.Log.Instance<GNSSEngineClient>(this).ErrorFormat("OnTrackingStateReceived(ITrackingState) - Exception: " + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Sends all of the geodetic messages to the client
        /// </summary>
        /// <param name="status"></param>
        protected virtual void OnPositionSolutionReceived(IPositionSolution status)
        {
            try
            {
                // The debug line reads WeekTime and CEA from the solution before sending. If
                // either is null, the exception is caught below and that solution is not sent.
                Brimeto.GalneNix.Core.Log.Instance<GNSSEngineClient>(this).DebugFormat("[OnPositionSolutionReceived(IPositionSolution)] For ClientSocket ID {0} - {1} and {2} {3}", this.ConnectionID, status.WeekTime.TimeOfWeekMS, status.CEA.Horizontal, status.CEA.Vertical);
                if (_packetDataHandler != null)
                    _packetDataHandler.Send(status);
            }
            catch (Exception ex)
            {
                Brimeto.GalneNix.Core.Log.Instance<GNSSEngineClient>(this).ErrorFormat("OnPositionSolutionReceived(IPositionSolution) - Exception: " + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Sends all of the geodetic messages to the client
        /// </summary>
        /// <param name="status"></param>
        protected virtual void OnRTCStatusReceived(IRTCStatus status)
        {
            try
            {
                // RTC status goes to the client as reported; a null status is passed on without a
                // check.
                if (_packetDataHandler != null)
                    _packetDataHandler.Send(status);
            }
            catch (Exception ex)
            {
                Brimeto.GalneNix.Core.Log.Instance<GNSSEngineClient>(this).ErrorFormat("OnRTCStatusReceived(IRTCStatus) - Exception: " + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Sends all of the geodetic messages to the client
        /// </summary>
        /// <param name="status"></param>
        protected virtual void OnInternetStatusReceived(IRTCStatusInternet status)
        {
            try
            {
                // Internet correction status is forwarded without change.
                if (_packetDataHandler != null)
                    _packetDataHandler.Send(status);
            }
            catch (Exception ex)
            {
                Brimeto.GalneNix.Core.Log.Instance<GNSSEngineClient>(this).ErrorFormat("OnInternetStatusReceived(IRTCStatusInternet) - Exception: " + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Sends all of the geodetic messages to the client
        /// </summary>
        /// <param name="status"></param>
        protected virtual void OnSBASStatusReceived(IRTCStatusSBAS status)
        {
            try
            {
                // SBAS status is forwarded without change.
                if (_packetDataHandler != null)
                    _packetDataHandler.Send(status);
            }
            catch (Exception ex)
            {
                Brimeto.GalneNix.Core.Log.Instance<GNSSEngineClient>(this).ErrorFormat("OnSBASStatusReceived(IRTCStatusSBAS) - Exception: " + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Sends all of the geodetic messages to the client
        /// </summary>
        /// <param name="status"></param>
        protected virtual void OnOmniSTARStatusReceived(IRTCStatusOmniSTAR status)
        {
            try
            {
                // Forwarded without change, like the other correction status handlers.
                if (_packetDataHandler != null)
                    _packetDataHandler.Send(status);
            }
            catch (Exception ex)
            {
                Brimeto.GalneNix.Core.Log.Instance<GNSSEngineClient>(this).ErrorFormat("OnOmniSTARStatusReceived(IRTCStatusOmniSTAR) - Exception: " + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Sends all of the geodetic messages to the client
        /// </summary>
        /// <param name="status"></param>
        protected virtual void OnITRFEpochStatusReceived(IRTCStatusITRFEpoch status)
        {
            try
            {
                // ITRF epoch status is forwarded without change.
                if (_packetDataHandler != null)
                    _packetDataHandler.Send(status);
            }
            catch (Exception ex)
            {
                Brimeto.GalneNix.Core.Log.Instance<GNSSEngineClient>(this).ErrorFormat("OnITRFEpochStatusReceived(IRTCStatusITRFEpoch) - Exception: " + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Sends all of the geodetic messages to the client
        /// </summary>
        /// <param name="status"></param>
        protected virtual void OnRTXSubscriptionStatusReceived(ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription> status)
        {
            try
            {
                // The whole read-only dictionary, keyed by subscription type, is sent in one call
                // rather than entry by entry.
                if (_packetDataHandler != null)
                    _packetDataHandler.Send(status);
            }
            catch (Exception ex)
            {
                Brimeto.GalneNix.Core.Log.Instance<GNSSEngineClient>(this).ErrorFormat("OnRTXSubscriptionStatusReceived(RTXSubscriptionType, IRTCStatusRTXSubscription) - Exception: " + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Sends a configuration changing message to the client if the destination differs from the current configuration,
        /// otherwise acknowledges the change directly
        /// </summary>
        /// <param name="destination"></param>
        protected virtual void OnConfigurationChanging(IReceiverConfiguration destination)
        {
            try
            {
                // Without a known current configuration every destination counts as a change
                bool changed = true;
                if (_currentReceiverConfiguration != null)
                {
                    // Differences compares the configuration last reported by
                    // OnConfigurationChanged with the proposed destination; any result other than
                    // None counts as a change.
                    ReceiverConfigurationDifference diff = _currentReceiverConfiguration.Differences(destination);
                    changed = diff != ReceiverConfigurationDifference.None;
                }

                // A real change is announced with a ConfigurationChanging packet. The client's
                // ConfigurationChangingReceivedAck is then forwarded to the engine by
                // HandleAcknowledgement.
                if (changed)
                {
                    if (_packetDataHandler != null)
                        _packetDataHandler.Send(new ConfigurationChanging(destination));
                }
                else
                {
                    // Acknowledge this configuration is equal to the current.
                    if(_shareableGNSSEngine != null)
                    {
                        // Acknowledging on the client's behalf means an unchanged configuration is
                        // never sent to the client for confirmation.
                        _shareableGNSSEngine.AcknowledgeConfigChangingReceived(); 
                    }
                }
            }
            catch (Exception ex)
            {
                Brimeto.GalneNix.Core.Log.Instance<GNSSEngineClient>(this).ErrorFormat("OnConfigurationChanging(IReceiverConfiguration) - Exception: " + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Send a message to the client letting them know the configuration has changed
        /// </summary>
        /// <param name="current"></param>
        protected virtual void OnConfigurationChanged(IReceiverConfiguration current)
        {
            try
            {
                // Without a known current configuration every new configuration counts as a change
                bool changed = true;
                // The comparison is made against the value stored before this call, so it reports
                // whether the newly applied configuration differs from the previous one.
                if (_currentReceiverConfiguration != null)
                {
                    ReceiverConfigurationDifference diff = _currentReceiverConfiguration.Differences(current);
                    changed = diff != ReceiverConfigurationDifference.None;
                }

                // For example, the first call finds _currentReceiverConfiguration null and always
                // sends ConfigurationChanged. A second call with an identical configuration yields
                // None and sends nothing.
                if (changed)
                {
                    if (_packetDataHandler != null)
                        _packetDataHandler.SendConfigurationChanged();
                }

                // Stored even when nothing changed, so later comparisons in
                // OnConfigurationChanging and here use the configuration the engine last reported.
                _currentReceiverConfiguration = current;
            }
            catch (Exception ex)
            {
                Brimeto.GalneNix.Core.Log.Instance<GNSSEngineClient>(this).ErrorFormat("OnConfigurationChanged(IReceiverConfiguration) - Exception: " + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Send a message to the client letting the client know the configuration 
        /// has failed due to the configuration being denied
        /// </summary>
        protected virtual void OnConfigurationChangeDenied()
        {
            try
            {
                // Only a fixed denial notice is sent; no reason or configuration goes with it.
                if (_packetDataHandler != null)
                    _packetDataHandler.SendConfigurationChangeDenied();
            }
            catch (Exception ex)
            {
                Brimeto.GalneNix.Core.Log.Instance<GNSSEngineClient>(this).ErrorFormat("OnConfigurationChangeDenied() - Exception: " + ex.Message, ConnectionID, ex);
            }
        }


        /// <summary>
        /// Sends an operation occuring message to client
        /// </summary>
        /// <param name="operation"></param>
        protected virtual void OnOperationOccurring(IReceiverOperation operation, Boolean isOriginator)
        {
            try
            {
                // UpdateFirmware is the only operation type treated specially; every other type
                // goes straight to the send below.
                switch (operation.Operation)
                {
                    case ReceiverOperationType.UpdateFirmware: // Client-Server implementation utilizes UpdateFirmware to send progress
                        // Without the restricted API, firmware progress is hidden from the client.
                        // The occurring notice is acknowledged here in place of the client's
                        // OperationOccurringAck.
                        if (!RestrictedAPIEnabled)
                        {
                            _shareableGNSSEngine.AcknowledgeOperationOccurringReceived();
                            return;
                        }
                        break;
                }

                // Send a response to the client
                if (_packetDataHandler != null)
                    _packetDataHandler.Send(new OperationOccurring(operation, isOriginator));
            }
            catch (Exception ex)
            {
                Brimeto.GalneNix.Core.Log.Instance<GNSSEngineClient>(this).ErrorFormat("OnOperationOccurring(IReceiverOperation, Boolean) - Exception: " + ex.Message, ConnectionID, ex);
            }
        }


        /// <summary>
        /// Sends a operation occurred message to client
        /// </summary>
        /// <param name="operation"></param>
        protected virtual void OnOperationOccurred(IReceiverOperation operation, Boolean originator)
        {
            try
            {
                // This mirrors OnOperationOccurring, so with the restricted API off the client
                // sees neither the start nor the end of a firmware update.
                switch (operation.Operation)
                {
                    case ReceiverOperationType.UpdateFirmware:
                        // No acknowledgement is made here; the occurred notice is simply dropped.
                        if (!RestrictedAPIEnabled)
                            return;
                        break;
                }

                // Send a response to the client
                if (_packetDataHandler != null)
                    _packetDataHandler.Send(new OperationOccurred(operation, originator));
            }
            catch (Exception ex)
            {
                Brimeto.GalneNix.Core.Log.Instance<GNSSEngineClient>(this).ErrorFormat("OnOperationOccurred(IReceiverOperation, Boolean) - Exception: " + ex.Message, ConnectionID, ex);
            }
        }


        /// <summary>
        /// Sends an operation request denied message to client
        /// </summary>
        protected virtual void OnOperationRequestDenied()
        {
            try
            {
                // The denial carries no operation details, only the fact that the request was
                // refused.
                if (_packetDataHandler != null)
                    _packetDataHandler.SendOperationRequestDenied();
            }
            catch (Exception ex)
            {
                Brimeto.GalneNix.Core.Log.Instance<GNSSEngineClient>(this).ErrorFormat("OnOperationRequestDenied() - Exception: " + ex.Message, ConnectionID, ex);
            }
        }


        #endregion

        #region Protected Functions

        /// <summary>
        /// Dispose Method
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            try
            {
                // The trace records whether disposal came from Dispose() (true) or from elsewhere.
                // Nothing is released when disposing is false.
                Brimeto.GalneNix.Core.Log.Instance<GNSSEngineClient>(this).TraceFormat("[Dispose(Boolean)] {0} {1}", ConnectionID, disposing );
                if (disposing)
                {
                    // The handle is captured before any field is nulled, so it can still be waited
                    // on and disposed at the end.
                    EventWaitHandle tempConfigEvent = _configChangingEvent;

                    //stop listening to the engine and disconnect
                    var gnssEngine = _shareableGNSSEngine;
                    // The field is nulled before the disconnect, so request handlers that check
                    // _shareableGNSSEngine stop using the engine during teardown.
                    _shareableGNSSEngine = null;
                    if (gnssEngine != null)
                    {
                        // A disconnect is requested only while connected, and the thread then
                        // blocks until OnDisconnected sets the handle. OnDisconnected must still
                        // be subscribed for that, which is why unsubscribing comes after the wait.
                        if (gnssEngine.IsConnected)
                        {
                            gnssEngine.Disconnect();
                            if (tempConfigEvent != null)
                                tempConfigEvent.WaitOne();
                        }

                        //uninitialize the shareable gnss engine with gnss engine events
                        UninitializeSharedGNSSEngine(gnssEngine);

                        //dispose of the shared gnss engine
                        gnssEngine.Dispose();
                        // With the handlers removed first, events raised during the engine's own
                        // disposal no longer reach this client.
                        gnssEngine = null;
                    }

                    // The field is nulled before the handle is disposed, so OnDisconnected's null
                    // check skips a handle that is being released.
                    _configChangingEvent = null;
                    if (tempConfigEvent != null)
                    {
                        tempConfigEvent.Dispose();
                        tempConfigEvent = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception during disposal is logged and not rethrown, so the caller of
                // Dispose receives no failure.
                Brimeto.GalneNix.Core.Log.Instance<GNSSEngineClient>(this).ErrorFormat("Dispose - Exception: " + ex.Message, ConnectionID, ex);
            }
        }

        #endregion

        #region Internal Functions

        /// <summary>
        /// Raises ClientClosed. OnDisconnected and OnConnectFailed both end through this call, and
        /// outside code may also call it.
        /// </summary>
        public void CloseClient()
        {
            ClientClosed.Publish();
        }

        #endregion

    }
}
