/*
 * Runs one remote connection's session against a GNSS receiver engine. The constructor checks the
 * caller's authorization and derives permission flags from the result. It then creates a
 * ShareableGNSSEngine bound to this client and the manager, and subscribes to that engine's
 * events. The HandleRequest, configuration and acknowledgement methods pass commands from the
 * remote side to the engine. The engine's events are relayed back through the PacketDataHandler,
 * filtered by those permission flags and by the demo time limits checked on each week-time event.
 * Disconnection, connect failure and demo expiry publish ClientClosed. Dispose disconnects, waits
 * on a ManualResetEvent that OnDisconnected signals, then unsubscribes and disposes the engine.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Collections.ObjectModel;

using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Authorization;
using Brimeto.GalneNix.Data.XBO;
using Brimeto.GalneNix.GNSS.Engine;
using Brimeto.GalneNix.GNSS.Core.Data.Epoch;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;

using Brimeto.GNSSDirect.Server.Authorization;

namespace Brimeto.GNSSDirect.Server.v1
{
    /// <summary>
    /// Most handlers below catch and log every exception rather than rethrowing, so failures never
    /// reach the engine's event source or the request dispatcher. AttachEventHandlers and
    /// DetachEventHandlers are the exceptions: they rethrow.
    /// </summary>
    public class GNSSEngineClient : IDisposable, IGNSSEngineClient
    {
        #region Fields

        /// <summary>
        /// Manager handed to the ShareableGNSSEngine created in the constructor.
        /// </summary>
        private GNSSEngineManager _gnssEngineManager;
        /// <summary>
        /// Created once in the constructor and set to null at the start of Dispose, which is why
        /// most handlers check it for null before use.
        /// </summary>
        protected ShareableGNSSEngine _shareableGNSSEngine;
        /// <summary>
        /// Last configuration reported through OnConfigurationChanged. It is null until the first
        /// such event, so the first Changing or Changed notification is always forwarded to the
        /// remote side.
        /// </summary>
        private IReceiverConfiguration _currentConfiguration;
        /// <summary>
        /// Starts unsignaled, is reset on each connect request and is set by OnDisconnected.
        /// Dispose waits on it after asking a connected engine to disconnect.
        /// </summary>
        private EventWaitHandle _engineDisconnected;
        /// <summary>
        /// Created lazily on the first week-time event in demo-duration mode, so the demo period is
        /// measured from that event, not from construction.
        /// </summary>
        private Stopwatch _demoStopwatch;
        /// <summary>
        /// Outbound channel to the remote side; every relayed event and response goes through it,
        /// and ConnectionID is copied from it.
        /// </summary>
        protected readonly PacketDataHandler _packetDataHandler;

        #endregion

        #region Events

        /// <summary>
        /// Event sent when a user's permission is required outside the scope of a user initiated request.
        /// </summary>
        public event ProtectedEventHandler<Guid> UserPermissionRequired;

        /// <summary>
        /// Event announcing that the client has closed.
        /// </summary>
        public event ProtectedEventHandler ClientClosed;

        #endregion

        #region Propeties

        /// <summary>
        /// Gets the API version.
        /// </summary>
        public byte APIVersion { get; private set; }

        /// <summary>
        /// Gets the authorization information used for initializing this client instance.
        /// </summary>
        public IAuthorizationInfo AuthorizationInfo { get; private set; }

        /// <summary>
        /// Gets or sets the receiver configuration for this client.
        /// </summary>
        public IReceiverConfiguration ReceiverConfiguration { get; set; }

        /// <summary>
        /// Gets whether this connection is authorized for receiver access.
        /// </summary>
        public bool ReceiverEnabled { get; private set; }

        /// <summary>
        /// Gets whether this connection is authorized for restricted access.
        /// </summary>
        public bool RestrictedAPIEnabled { get; private set; }

        /// <summary>
        /// Gets whether this connection is authorized for demo access.
        /// </summary>
        public bool DemoEnabled { get; private set; }

        /// <summary>
        /// Gets whether this connection is authorized for demo epoch.
        /// </summary>
        public bool IsDemoEpoch { get; private set; }

        /// <summary>
        /// Gets whether this connection is authorized for demo duration.
        /// </summary>
        public bool IsDemoDuration { get; private set; }

        /// <summary>
        /// Gets the number of minutes the demo duration is authorized for.
        /// </summary>
        public int DemoDurationMinutes { get; private set; }

        /// <summary>
        ///  Gets whether this connection is authorized for high accuracy corrections.
        /// </summary>
        public bool HighAccuracyEnabled { get; private set; }

        /// <summary>
        ///  Gets whether this connection is authorized for multiple hz position solution rates.
        /// </summary>
        public bool MultiHzPositionsEnabled { get; private set; }
        /// <summary>
        /// Validation result kept after construction because OnWeekTimeReceived passes it to
        /// DemoEpochHasExpired.
        /// </summary>
        private XBODataSet ack { get; set; }

        /// <summary>
        /// Copied from the packet data handler and used only to tag log messages.
        /// </summary>
        public int ConnectionID { get; private set; }
        #endregion // Properties

        #region Constructor

        /// <summary>
        /// Throws ArgumentNullException for a null argument and UnauthorizedAccessException when
        /// validation fails. In both cases it throws before any engine is created or subscribed, so
        /// a rejected client leaves nothing to dispose.
        /// </summary>
        public GNSSEngineClient(IAuthorizationInfo authorizationInfo, GNSSEngineManager gnssEngineManager, PacketDataHandler packetDataHandler)
        {
            if (authorizationInfo == null)
            {
                throw new ArgumentNullException("authorizationInfo");
            }

            if (gnssEngineManager == null)
            {
                throw new ArgumentNullException("gnssEngineManager");
            }

            if (packetDataHandler == null)
            {
                throw new ArgumentNullException("connection");
            }

            // Taken from the handler before validation.
            this.ConnectionID = packetDataHandler.ConnectionID;

            // This local shadows the ack property of the same name; it is copied into the property
            // further down once all flags are derived.
            XBODataSet ack;
            if (!AuthorizationManager.ValidateAuthorizationInfoV1(authorizationInfo, out ack))
            {
                throw new UnauthorizedAccessException();
            }

            // Check for restricted access
            this.RestrictedAPIEnabled = AuthorizationManager.RestrictedAPIEnabled(ack);

            // Check for receiver access
            this.ReceiverEnabled = AuthorizationManager.ReceiverEnabled(ack);

            // Check for demo mode
            this.DemoEnabled = AuthorizationManager.DemoEnabled(ack);

            // Check for demo epoch only.
            this.IsDemoEpoch = AuthorizationManager.IsDemoEpoch(ack);

            // Check for demo duration mode and duration limit.
            this.IsDemoDuration = AuthorizationManager.IsDemoDuration(ack);
            // DemoDurationMinutes is read only in duration mode; otherwise it stays 0 and is never
            // compared.
            if (this.IsDemoDuration)
            {
                this.DemoDurationMinutes = AuthorizationManager.DemoDurationMinutes(ack);
            }

            // Check for high accuracy
            this.HighAccuracyEnabled = AuthorizationManager.HighAccuracyEnabled(ack);

            // Check for multiple hz positions
            this.MultiHzPositionsEnabled = AuthorizationManager.MultiHzPositionsEnabled(ack);

            this.AuthorizationInfo = authorizationInfo;
            this.ack = ack;

            // Starts as a new ReceiverConfiguration instance. Configuration requests go to the
            // engine and do not update this property.
            this.ReceiverConfiguration = new ReceiverConfiguration();

            // Save a reference to the GNSS engine manager.
            this._gnssEngineManager = gnssEngineManager;

            // Save a reference to the (shared) packet data handler.
            _packetDataHandler = packetDataHandler;

            // Create a shareable GNSSEngine instance unique to this instance of the server.
            _shareableGNSSEngine = new ShareableGNSSEngine(this, _gnssEngineManager);
            // Subscribing here means engine events reach this client from the moment it exists.
            // OnDisconnected tolerates _engineDisconnected being null, which it still is until the
            // next statement runs.
            AttachEventHandlers(_shareableGNSSEngine);

            // Make sure _engineDisconnected is initialized to false.
            _engineDisconnected = new ManualResetEvent(false);
        }

        #endregion

        #region Request Members

        /// <summary>
        /// Asks the shared engine to connect to the requested URI. Exceptions are logged only, so
        /// the caller gets no error back from this method.
        /// </summary>
        public void HandleRequest(ConnectRequest connectRequest)
        {
            try
            {
                Log.Instance<GNSSEngineClient>(this).DebugFormat("Attempting Connect to Connection {0}.", ConnectionID);
                Log.Instance<GNSSEngineClient>(this).InfoFormat("Connecting Connection {0} to URI {1}.", ConnectionID, connectRequest.ConnectionUri.ToString());
                if (_engineDisconnected != null)
                {
                    // Returns the handle to unsignaled so that a later Dispose waits for the
                    // Disconnected event of this connection, not one left over from a previous
                    // connection.
                    _engineDisconnected.Reset();
                }
                // The outcome arrives through the Connected or ConnectFailed event handlers
                // subscribed in AttachEventHandlers.
                _shareableGNSSEngine.Connect(connectRequest.ConnectionUri);
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngineClient>(this).ErrorFormat("Unexpected error:  " + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Dispatches the packet IDs that carry no payload. IDs other than the three handled here
        /// fall through the switch and are ignored without logging.
        /// </summary>
        public void HandleRequest(GNSSPacketID packetID)
        {
            switch (packetID)
            {
                case GNSSPacketID.DisconnectRequest:
                {
                    Log.Instance<GNSSEngineClient>(this).DebugFormat("Disconnecting Connection {0}", ConnectionID);
                    // Only asks the engine to disconnect. When the engine raises Disconnected,
                    // OnDisconnected sends the reason to the remote side and closes the client.
                    Disconnect();
                    break;
                }

                case GNSSPacketID.ResetRequest:
                {
                    Log.Instance<GNSSEngineClient>(this).DebugFormat("Resetting Receiver Connection {0}", ConnectionID);
                    try
                    {
                        // The null check covers requests that arrive after Dispose has cleared the
                        // engine field.
                        if (null != _shareableGNSSEngine)
                        {
                            _shareableGNSSEngine.Reset();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Instance<GNSSEngineClient>(this).ErrorFormat("Unexpected error:  " + ex.Message, ConnectionID, ex);
                    }
                    break;
                }

                case GNSSPacketID.PowerDownRequest:
                {
                    Log.Instance<GNSSEngineClient>(this).DebugFormat("Powering down receiver Connection {0}", ConnectionID);
                    try
                    {
                        if (null != _shareableGNSSEngine)
                        {
                            _shareableGNSSEngine.PowerDown();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Instance<GNSSEngineClient>(this).ErrorFormat("Unexpected error:  " + ex.Message, ConnectionID, ex);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Forwards the option key unchanged to the engine; errors are logged, not reported back.
        /// </summary>
        public void HandleRequest(InstallOptionRequest installOptionRequest)
        {
            Log.Instance<GNSSEngineClient>(this).DebugFormat("Installing option on Connection {0}", ConnectionID);
            try
            {
                if (null != _shareableGNSSEngine)
                {
                    _shareableGNSSEngine.InstallOption(installOptionRequest.OptionKey);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngineClient>(this).ErrorFormat("Unexpected error:  " + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Forwards the NMEA output settings object unchanged to the engine.
        /// </summary>
        public void HandleRequest(ApplyNMEAOutputSettingsRequest applyNMEAOutputRequest)
        {
            Log.Instance<GNSSEngineClient>(this).DebugFormat("Applying NMEA output settings on Connection {0}", ConnectionID);
            try
            {
                if (null != _shareableGNSSEngine)
                {
                    _shareableGNSSEngine.ApplyNMEAOutputSettings(applyNMEAOutputRequest.Settings);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngineClient>(this).ErrorFormat("Unexpected error:  " + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Hands the whole requested configuration to the engine by assigning its Configuration
        /// property.
        /// </summary>
        public void HandleConfigurationRequest(IReceiverConfiguration configurationRequest)
        {
            Log.Instance<GNSSEngineClient>(this).DebugFormat("Attempting configuration change on Connection {0}", ConnectionID);
            try
            {
                if (null != _shareableGNSSEngine)
                {
                    _shareableGNSSEngine.Configuration = configurationRequest;
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngineClient>(this).ErrorFormat("Unexpected error:  " + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Remote-side acknowledgements complete the handshakes that OnConfigurationChanging and
        /// OnOperationOccurring start by sending packets. Any other packet ID is ignored.
        /// </summary>
        public void HandleAcknowledgement(GNSSPacketID packetID)
        {
            switch (packetID)
            {
                case GNSSPacketID.ConfigurationChangingReceivedAck:
                {
                    Log.Instance<GNSSEngineClient>(this).DebugFormat("ACK from Client received for Connection {0}", ConnectionID);
                    try
                    {
                        if (null != _shareableGNSSEngine)
                        {
                            _shareableGNSSEngine.AcknowledgeConfigChangingReceived();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Instance<GNSSEngineClient>(this).ErrorFormat("Unexpected error:  " + ex.Message, ConnectionID, ex);
                    }
                    break;
                }
                case GNSSPacketID.OperationOccurringAck:
                {
                    Log.Instance<GNSSEngineClient>(this).DebugFormat("Recieved operation occurring acknowledgment on Connection {0}.", ConnectionID);
                    try
                    {
                        if (null != _shareableGNSSEngine)
                        {
                            _shareableGNSSEngine.AcknowledgeOperationOccurringReceived();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Instance<GNSSEngineClient>(this).ErrorFormat("Unexpected error:  " + ex.Message, ConnectionID, ex);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Gives callers outside the engine the same handling as the engine's ConnectFailed event:
        /// the remote side gets a reply and the client is closed.
        /// </summary>
        public void HandleConnectFailed(UriConnectFailedReason reason)
        {
            this.OnConnectFailed(reason);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            // protected virtual method
            this.Dispose(true);
            // No need for finalizer, if I don't want it
            GC.SuppressFinalize(this);
        }

        #endregion // IDisposable Members

        #region Methods

        /// <summary>
        /// Attempts to disconnect from any engine connection to cleanup ready for another client to connect.
        /// This is a shared ShareableGNSSEngine object, so we must ensure that upon leaving we cleanup on a
        /// like new instance.
        /// </summary>
        private void Disconnect()
        {
            // Reading the field into a local first means a Dispose that nulls the field between
            // the check and the call cannot cause a null dereference here.
            try
            {
                ShareableGNSSEngine shareableGNSSEngine = this._shareableGNSSEngine;
                if (shareableGNSSEngine != null)
                {
                    shareableGNSSEngine.Disconnect();
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngineClient>(this).ErrorFormat("Unexpected error:  " + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Subscribes every engine event this class relays. The exception is rethrown so a failed
        /// subscription makes the constructor fail instead of leaving a half-wired client.
        /// </summary>
        private void AttachEventHandlers(ShareableGNSSEngine shareableGNSSEngine)
        {
            try
            {
                // Make sure we monitor event
                shareableGNSSEngine.Connected += OnConnected;
                shareableGNSSEngine.Disconnected += OnDisconnected;
                shareableGNSSEngine.ConnectFailed += OnConnectFailed;

                shareableGNSSEngine.HardwareStatusReceived += OnHardwareStatusReceived;
                shareableGNSSEngine.TrackingStateReceived += OnTrackingStateReceived;

                shareableGNSSEngine.WeekTimeReceived += OnWeekTimeReceived;
                shareableGNSSEngine.PositionSolutionReceived += OnPositionSolutionReceived;

                shareableGNSSEngine.RTCStatusReceived += OnRTCStatusReceived;
                shareableGNSSEngine.InternetStatusReceived += OnInternetStatusReceived;
                shareableGNSSEngine.OmniSTARStatusReceived += OnOmniSTARStatusReceived;
                shareableGNSSEngine.SBASStatusReceived += OnSBASStatusReceived;
                shareableGNSSEngine.ITRFEpochStatusReceived += OnITRFEpochStatusReceived;
                shareableGNSSEngine.RTXSubscriptionStatusReceived += OnRTXSubscriptionStatusReceived;

                shareableGNSSEngine.OperationOccurring += OnOperationOccurring;
                shareableGNSSEngine.OperationOccurred += OnOperationOccurred;
                shareableGNSSEngine.OperationRequestDenied += OnOperationRequestDenied;

                shareableGNSSEngine.ConfigurationChanging += OnConfigurationChanging;
                shareableGNSSEngine.ConfigurationChanged += OnConfigurationChanged;
                shareableGNSSEngine.ConfigurationChangeDenied += OnConfigurationChangeDenied;
                shareableGNSSEngine.ConfigurationChangeUserPermissionRequired += OnConfigurationChangeUserPermissionRequired;

                shareableGNSSEngine.OperationUserPermissionRequired += OnOperationUserPermissionRequired;
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngineClient>(this).ErrorFormat("Unexpected error:  " + ex.Message, ConnectionID, ex);
                throw;
            }
        }

        /// <summary>
        /// Unsubscribes in reverse order using the same method groups as AttachEventHandlers,
        /// because removal only matches delegates with the same target and method. Any handler
        /// added to one method must be added to the other.
        /// </summary>
        private void DetachEventHandlers(ShareableGNSSEngine shareableGNSSEngine)
        {
            try
            {
                shareableGNSSEngine.OperationUserPermissionRequired -= OnOperationUserPermissionRequired;

                shareableGNSSEngine.ConfigurationChangeUserPermissionRequired -= OnConfigurationChangeUserPermissionRequired;
                shareableGNSSEngine.ConfigurationChangeDenied -= OnConfigurationChangeDenied;
                shareableGNSSEngine.ConfigurationChanged -= OnConfigurationChanged;
                shareableGNSSEngine.ConfigurationChanging -= OnConfigurationChanging;

                shareableGNSSEngine.OperationRequestDenied -= OnOperationRequestDenied;
                shareableGNSSEngine.OperationOccurred -= OnOperationOccurred;
                shareableGNSSEngine.OperationOccurring -= OnOperationOccurring;

                shareableGNSSEngine.RTXSubscriptionStatusReceived -= OnRTXSubscriptionStatusReceived;
                shareableGNSSEngine.ITRFEpochStatusReceived -= OnITRFEpochStatusReceived;
                shareableGNSSEngine.SBASStatusReceived -= OnSBASStatusReceived;
                shareableGNSSEngine.OmniSTARStatusReceived -= OnOmniSTARStatusReceived;
                shareableGNSSEngine.InternetStatusReceived -= OnInternetStatusReceived;
                shareableGNSSEngine.RTCStatusReceived -= OnRTCStatusReceived;

                shareableGNSSEngine.PositionSolutionReceived -= OnPositionSolutionReceived;
                shareableGNSSEngine.WeekTimeReceived -= OnWeekTimeReceived;

                shareableGNSSEngine.TrackingStateReceived -= OnTrackingStateReceived;
                shareableGNSSEngine.HardwareStatusReceived -= OnHardwareStatusReceived;

                shareableGNSSEngine.ConnectFailed -= OnConnectFailed;
                shareableGNSSEngine.Disconnected -= OnDisconnected;
                shareableGNSSEngine.Connected -= OnConnected;
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngineClient>(this).ErrorFormat("Unexpected error:  " + ex.Message, ConnectionID, ex);
                throw;
            }
        }

        /// <summary>
        /// Event handler for the UserPermissionRequred event from the ShareableGNSSEngine.
        /// </summary>
        /// <param name="requestId">Id associated with the request that induced the event.</param>
        protected virtual void OnOperationUserPermissionRequired(Guid requestId)
        {
            try
            {
                // When the server handles permission itself, subscribers to UserPermissionRequired
                // receive the request id. Otherwise the remote side is asked through a
                // UserPermissionRequest typed as an operation request.
                if (UserPermissionHandler.HandledByServer)
                {
                    this.UserPermissionRequired.Publish(requestId);
                }
                else if (_packetDataHandler != null)
                {
                    _packetDataHandler.Send(new UserPermissionRequest(requestId, UserPermissionRequest.RequestType.Operation));
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngineClient>(this).ErrorFormat("Unexpected error:  " + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Event handler for the ConfigurationChangeUserPermissionRequred event from the ShareableGNSSEngine.
        /// </summary>
        /// <param name="requestId">Id associated with the request that induced the event.</param>
        protected virtual void OnConfigurationChangeUserPermissionRequired(Guid requestId)
        {
            // Same routing as OnOperationUserPermissionRequired, but the packet is typed as a
            // configuration request and the path is traced.
            try
            {
                if (UserPermissionHandler.HandledByServer)
                {
                    this.UserPermissionRequired.Publish(requestId);
                }
                else
                {
                    Log.Instance<GNSSEngineClient>(this).TraceFormat("User permission required on Connection {0} with requestId {1}", ConnectionID, requestId);

                    if (_packetDataHandler != null)
                    {
                        _packetDataHandler.Send(new UserPermissionRequest(requestId, UserPermissionRequest.RequestType.Configuration));

                        Log.Instance<GNSSEngineClient>(this).TraceFormat("User permission sent on Connection {0}", ConnectionID);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngineClient>(this).ErrorFormat("Unexpected error:  " + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Sends the receiver's info and capabilities to the remote side as the connect reply.
        /// </summary>
        protected virtual void OnConnected(IReceiverInfo info, IReceiverCapabilities capabilities)
        {
            try
            {
                if (_packetDataHandler != null)
                {
                    _packetDataHandler.Send(new ConnectedResponse(info, capabilities));
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngineClient>(this).ErrorFormat("Unexpected error:  " + ex.Message, ConnectionID, ex);
            }
        }

        protected virtual void OnDisconnected(DisconnectedReason reason)
        {
            try
            {
                // The handle is signaled before anything else so that a Dispose blocked in WaitOne
                // is released even if sending the reason or closing throws.
                EventWaitHandle engineDisconnected = _engineDisconnected;
                if (engineDisconnected != null)
                {
                    // Free up the event in case if the engine is still trying to cleanup.
                    engineDisconnected.Set();
                }

                if (null != this._packetDataHandler)
                {
                    this._packetDataHandler.Send(reason);
                }

                // Every disconnect ends the session. This also runs while Dispose is waiting,
                // since Dispose's own Disconnect call leads here.
                this.CloseClient();
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngineClient>(this).ErrorFormat("Unexpected error:  " + ex.Message, ConnectionID, ex);
            }
        }

        protected virtual void OnConnectFailed(UriConnectFailedReason reason)
        {
            try
            {
                // The ergonomic connection limit is reported as an authorization failure response.
                // Every other reason is sent as the reason value itself.
                switch (reason)
                {
                    case UriConnectFailedReason.ExceedsDeviceSDKErgonomicLimit:
                        {
                            if (_packetDataHandler != null)
                            {
                                _packetDataHandler.Send(new AuthorizationResponse(AuthorizationResponse.ResponseType.ExceedsErgonomicConnectionLimitFailure));
                            }

                            break;
                        }
                    default:
                        {
                            if (this._packetDataHandler != null)
                            {
                                this._packetDataHandler.Send(reason);
                            }
                            break;
                        }
                }

                // Both branches end the session, so a failed connect never leaves the client open.
                this.CloseClient();
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngineClient>(this).ErrorFormat("Unexpected error:  " + ex.Message, ConnectionID, ex);
            }
        }

        protected virtual void OnHardwareStatusReceived(IHardwareStatus status)
        {
            try
            {
                if (null != _packetDataHandler)
                {
                    _packetDataHandler.Send(status);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngineClient>(this).ErrorFormat("Unexpected error:  " + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Converts the receiver's week time to UTC and passes it to AuthorizationManager.Update
        /// before any demo check. Demo checks happen only when week-time events arrive. For
        /// example, with DemoDurationMinutes = 30, the first event starts the stopwatch, an event
        /// at 29.9 elapsed minutes is forwarded, and the first event at or after 30.0 minutes
        /// triggers expiry.
        /// </summary>
        protected virtual void OnWeekTimeReceived(IWeekTime status)
        {
            try
            {
                DateTime dateTimeUTC = status.DateTime.ToUTC();
                Authorization.AuthorizationManager.Update(dateTimeUTC);

                // Duration mode takes precedence: epoch expiry is only checked when IsDemoDuration
                // is false.
                if (IsDemoDuration)
                {
                    if (null == this._demoStopwatch)
                    {
                        this._demoStopwatch = new Stopwatch();
                        this._demoStopwatch.Start();
                    }
                    else
                    {
                        // Elapsed.TotalMinutes is fractional, so the limit is compared to the
                        // minute with sub-minute precision.
                        if (this._demoStopwatch.Elapsed.TotalMinutes >= DemoDurationMinutes)
                        {
                            this._demoStopwatch.Stop();
                            this._demoStopwatch = null;

                            if (null != _packetDataHandler)
                            {
                                // On expiry the remote side is told access is unauthorized,
                                // ClientClosed is published, and the return keeps this final week
                                // time from being forwarded.
                                _packetDataHandler.SendUnauthorizedAccessResponse();
                            }
                            this.ClientClosed.Publish();
                            return;
                        }
                    }
                }
                else if (IsDemoEpoch)
                {
                    // Epoch mode uses the stored validation result, so expiry depends on the time
                    // AuthorizationManager was just given rather than on a stopwatch.
                    if (Authorization.AuthorizationManager.DemoEpochHasExpired(ack))
                    {
                        if (null != _packetDataHandler)
                        {
                            _packetDataHandler.SendUnauthorizedAccessResponse();
                        }
                        this.ClientClosed.Publish();
                        return;
                    }
                }

                if (null != _packetDataHandler)
                {
                    _packetDataHandler.Send(status);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngineClient>(this).ErrorFormat("Unexpected error:  " + ex.Message, ConnectionID, ex);
            }
        }

        protected virtual void OnTrackingStateReceived(ITrackingState status)
        {
            try
            {
                if (null != _packetDataHandler)
                {
                    _packetDataHandler.Send(status);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngineClient>(this).ErrorFormat("Unexpected error:  " + ex.Message, ConnectionID, ex);
            }
        }

        protected virtual void OnPositionSolutionReceived(IPositionSolution status)
        {
            try
            {
                // Logs the time of week and the horizontal and vertical values from CEA before
                // forwarding; the arguments are passed as an object array to fill placeholders 0
                // to 3.
                Log.Instance<GNSSEngineClient>(this).DebugFormat("Time {1} on Connection: {0} Horiz: {2} Vert: {3}", new object[]
                {
                    ConnectionID,
                    status.WeekTime.TimeOfWeekMS,
                    status.CEA.Horizontal,
                    status.CEA.Vertical
                });

                if (null != _packetDataHandler)
                {
                    _packetDataHandler.Send(status);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngineClient>(this).ErrorFormat("Unexpected error:  " + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Forwards the status object unchanged; the status handlers below follow the same pattern.
        /// </summary>
        protected virtual void OnRTCStatusReceived(IRTCStatus status)
        {
            try
            {
                if (null != _packetDataHandler)
                {
                    _packetDataHandler.Send(status);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngineClient>(this).ErrorFormat("Unexpected error:  " + ex.Message, ConnectionID, ex);
            }
        }

        protected virtual void OnInternetStatusReceived(IRTCStatusInternet status)
        {
            try
            {
                if (null != _packetDataHandler)
                {
                    _packetDataHandler.Send(status);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngineClient>(this).ErrorFormat("Unexpected error:  " + ex.Message, ConnectionID, ex);
            }
        }

        protected virtual void OnSBASStatusReceived(IRTCStatusSBAS status)
        {
            try
            {
                if (null != _packetDataHandler)
                {
                    _packetDataHandler.Send(status);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngineClient>(this).ErrorFormat("Unexpected error:  " + ex.Message, ConnectionID, ex);
            }
        }

        protected virtual void OnOmniSTARStatusReceived(IRTCStatusOmniSTAR status)
        {
            try
            {
                if (null != _packetDataHandler)
                {
                    _packetDataHandler.Send(status);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngineClient>(this).ErrorFormat("Unexpected error:  " + ex.Message, ConnectionID, ex);
            }
        }

        protected virtual void OnITRFEpochStatusReceived(IRTCStatusITRFEpoch status)
        {
            try
            {
                if (null != _packetDataHandler)
                {
                    _packetDataHandler.Send(status);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngineClient>(this).ErrorFormat("Unexpected error:  " + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Forwards the whole subscription dictionary, keyed by subscription type, as one object.
        /// </summary>
        protected virtual void OnRTXSubscriptionStatusReceived(ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription> status)
        {
            try
            {
                if (null != _packetDataHandler)
                {
                    _packetDataHandler.Send(status);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngineClient>(this).ErrorFormat("Unexpected error:  " + ex.Message, ConnectionID, ex);
            }
        }

        protected virtual void OnConfigurationChanging(IReceiverConfiguration destination)
        {
            try
            {
                // A change is announced to the remote side when no configuration has been recorded
                // yet or when the destination differs in any way from the recorded one. The remote
                // side must then answer with ConfigurationChangingReceivedAck.
                if (_currentConfiguration == null || _currentConfiguration.Differences(destination) != ReceiverConfigurationDifference.NoDifferences)
                {
                    if (null != _packetDataHandler)
                    {
                        _packetDataHandler.Send(new ConfigurationChanging(destination));
                    }
                }
                else
                {
                    // Pretend that we have gotten an acknowledgement back from the client.
                    if (_shareableGNSSEngine != null)
                    {
                        // For a change that makes no difference, the engine receives the same
                        // acknowledgement the remote side would send, without a round trip.
                        _shareableGNSSEngine.AcknowledgeConfigChangingReceived();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngineClient>(this).ErrorFormat("Unexpected error:  " + ex.Message, ConnectionID, ex);
            }
        }

        protected virtual void OnConfigurationChanged(IReceiverConfiguration current)
        {
            try
            {
                // ConfigurationChanged is sent only when the new configuration differs from the
                // recorded one or none is recorded.
                if (_currentConfiguration == null || _currentConfiguration.Differences(current) != ReceiverConfigurationDifference.NoDifferences)
                {
                    if (null != _packetDataHandler)
                    {
                        _packetDataHandler.SendConfigurationChanged();
                    }
                }
                // Recorded even when nothing changed, so the next Changing and Changed comparisons
                // use the engine's latest reported configuration.
                _currentConfiguration = current;
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngineClient>(this).ErrorFormat("Unexpected error:  " + ex.Message, ConnectionID, ex);
            }
        }

        protected virtual void OnConfigurationChangeDenied()
        {
            try
            {
                // We need to tell the client that owns this client session that
                // it has tried to change its configuration and was not allowed
                // to do it.
                if (null != _packetDataHandler)
                {
                    // Sent as a dedicated denial packet with no payload.
                    _packetDataHandler.SendConfigurationChangeDenied();
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngineClient>(this).ErrorFormat("Unexpected error:  " + ex.Message, ConnectionID, ex);
            }
        }

        protected virtual void OnOperationOccurring(IReceiverOperation operation, bool isOriginator)
        {
            try
            {
                // SurveyPointLastChanged operations are hidden from clients without restricted API
                // access. The engine still gets its acknowledgement so the handshake completes,
                // and the early return skips the packet.
                switch (operation.Operation)
                {
                    case ReceiverOperationType.SurveyPointLastChanged:
                        {
                            if (this.RestrictedAPIEnabled == false)
                            {
                                this._shareableGNSSEngine.AcknowledgeOperationOccurringReceived();
                                return;
                            }
                            break;
                        }
                }

                if (null != _packetDataHandler)
                {
                    // isOriginator is passed through so the remote side can tell whether this
                    // client started the operation.
                    _packetDataHandler.Send(new OperationOccurring(operation, isOriginator));
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngineClient>(this).ErrorFormat("Unexpected error:  " + ex.Message, ConnectionID, ex);
            }
        }

        protected virtual void OnOperationOccurred(IReceiverOperation operation, bool originator)
        {
            try
            {
                switch (operation.Operation)
                {
                    // Mirrors OnOperationOccurring's filter; no acknowledgement is needed for a
                    // completed operation, so the method simply returns.
                    case ReceiverOperationType.SurveyPointLastChanged:
                        {
                            if (this.RestrictedAPIEnabled == false)
                            {
                                return;
                            }
                            break;
                        }
                }

                if (null != _packetDataHandler)
                {
                    _packetDataHandler.Send(new OperationOccurred(operation, originator));
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngineClient>(this).ErrorFormat("Unexpected error:  " + ex.Message, ConnectionID, ex);
            }
        }

        protected virtual void OnOperationRequestDenied()
        {
            try
            {
                if (null != _packetDataHandler)
                {
                    // Sent as a dedicated denial packet with no payload.
                    _packetDataHandler.SendOperationRequestDenied();
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngineClient>(this).ErrorFormat("Unexpected error:  " + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// This code added to correctly implement the disposable pattern.
        /// </summary>
        /// <param name="disposing">True if method called by user code, false if called by someone else.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The class declares no finalizer, so only subclasses could call this with false, and
            // then nothing is released.
            try
            {
                Log.Instance<GNSSEngineClient>(this).TraceFormat("Disposing client {0} Builtin {1}", this.ConnectionID, disposing);
                if (disposing)
                {
                    // Dispose of the underlying shared gnss mode.
                    EventWaitHandle engineDisconnected = this._engineDisconnected;

                    // The field is cleared before any cleanup so request handlers and Disconnect
                    // see null and stop using the engine while it is being torn down.
                    ShareableGNSSEngine shareableGNSSEngine = this._shareableGNSSEngine;
                    this._shareableGNSSEngine = null;
                    if (null != shareableGNSSEngine)
                    {
                        if (shareableGNSSEngine.IsConnected)
                        {
                            // For a connected engine, Disconnect is followed by a WaitOne with no
                            // timeout, which blocks until OnDisconnected signals the handle.
                            // Dispose therefore does not return until the engine reports the
                            // disconnect.
                            shareableGNSSEngine.Disconnect();

                            if (null != engineDisconnected)
                            {
                                engineDisconnected.WaitOne();
                            }
                        }

                        // Handlers are detached only after the wait, because OnDisconnected must
                        // still be subscribed to release it.
                        DetachEventHandlers(shareableGNSSEngine);
                        shareableGNSSEngine.Dispose();

                        shareableGNSSEngine = null;
                    }

                    // Cleared only after the wait; OnDisconnected reads this field to find the
                    // handle it signals.
                    this._engineDisconnected = null;

                    if (null != engineDisconnected)
                    {
                        engineDisconnected.Dispose();
                        engineDisconnected = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngineClient>(this).ErrorFormat("Unexpected error:  " + ex.Message, ConnectionID, ex);
            }
        }

        /// <summary>
        /// Force the publishing of the ClientClosed event.
        /// </summary>
        public void CloseClient()
        {
            // Called by OnDisconnected and OnConnectFailed. The demo expiry path in
            // OnWeekTimeReceived publishes the same event directly.
            ClientClosed.Publish();
        }

        #endregion
    }

}
