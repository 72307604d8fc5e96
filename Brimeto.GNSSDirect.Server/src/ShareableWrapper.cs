/*
 * Shares one GNSS receiver engine among several registered clients, each asking for configuration
 * changes and receiver operations through two policies. Register creates the engine for the first
 * client and subscribes to engine and policy events. Later clients join only when sharing is
 * permitted, and they push their URI parameters into the same engine. Connect queues
 * AcquireConnection on the thread pool; it creates the connection, applies an initial
 * configuration and tells the engine to connect. Requests go to the policies, which call back
 * Change_Configuration or Change_Operation. A connect failure, a disconnect or Dispose releases
 * the engine and the connection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Brimeto.GNSSDirect.Server.Policies;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Connections;
using Brimeto.GalneNix.GNSS.Core;
using Brimeto.GalneNix.GNSS.Engine;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.SendData;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Epoch;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData;

namespace Brimeto.GNSSDirect.Server
{
    /// <summary>
    /// An object that facilitates sharing of a GNSS receiver, 
    /// letting multiple clients independently manage realtime subscriptions while 
    /// the object manages the underlying receiver connection and configuration.
    /// </summary>
    public class ShareableWrapper : ShareableWrapperBase, IDisposable, IShareableWrapper 
    {
        #region Events

        /// <summary>
        /// Backing delegate for ConnectFailed. The add and remove accessors below update it without
        /// a lock.
        /// </summary>
        private ProtectedEventHandler<UriConnectFailedReason> _uriConnectFailed;

        /// <summary>
        /// Event fired when the underlying IGNSSEngine has failed to connect based on the target Uri.
        /// </summary>
        public event ProtectedEventHandler<UriConnectFailedReason> ConnectFailed
        {
            // Reads the current delegate, builds a combined one and swaps it in with
            // CompareExchange. If another thread changed the field in between, the returned value
            // differs from originalValue and the loop retries, so no concurrent subscription is
            // lost.
            add
            {
                ProtectedEventHandler<UriConnectFailedReason> originalValue;
                do
                {
                    originalValue = _uriConnectFailed;
                    ProtectedEventHandler<UriConnectFailedReason> newValue =
                        (ProtectedEventHandler<UriConnectFailedReason>)
                        System.Delegate.Combine(originalValue, value);
                    if (originalValue == Interlocked.CompareExchange(ref _uriConnectFailed, newValue, originalValue))
                        break;
                } while (true);
            }
            // Same retry loop as add, using Delegate.Remove. Removing a handler that is not
            // subscribed leaves the delegate unchanged.
            remove
            {
                ProtectedEventHandler<UriConnectFailedReason> originalValue;
                do
                {
                    originalValue = _uriConnectFailed;
                    ProtectedEventHandler<UriConnectFailedReason> newValue =
                        (ProtectedEventHandler<UriConnectFailedReason>)
                        System.Delegate.Remove(originalValue, value);
                    if (originalValue == Interlocked.CompareExchange(ref _uriConnectFailed, newValue, originalValue))
                        break;
                } while (true);
            }
        }

        /// <summary>
        /// Backing delegate for ConnectionAcquired. It is published with the client, the last
        /// applied configuration and the current IsConnected value.
        /// </summary>
        private ProtectedEventHandler<IGNSSEngineClient, IReceiverConfiguration, bool> _connectionAcquired;

        /// <summary>
        /// Event informing that a client has acquired a connection to the GNSS receiver.
        /// </summary>
        public event ProtectedEventHandler<IGNSSEngineClient, IReceiverConfiguration, bool> ConnectionAcquired
        {
            // Same lock-free compare-and-swap retry loop as ConnectFailed's add accessor.
            add
            {
                ProtectedEventHandler<IGNSSEngineClient, IReceiverConfiguration, bool> originalValue;
                do
                {
                    originalValue = _connectionAcquired;
                    ProtectedEventHandler<IGNSSEngineClient, IReceiverConfiguration, bool> newValue =
                        (ProtectedEventHandler<IGNSSEngineClient, IReceiverConfiguration, bool>)
                        System.Delegate.Combine(originalValue, value);
                    if (originalValue == Interlocked.CompareExchange(ref _connectionAcquired, newValue, originalValue))
                        break;
                } while (true);
            }
            remove
            {
                ProtectedEventHandler<IGNSSEngineClient, IReceiverConfiguration, bool> originalValue;
                do
                {
                    originalValue = _connectionAcquired;
                    ProtectedEventHandler<IGNSSEngineClient, IReceiverConfiguration, bool> newValue =
                        (ProtectedEventHandler<IGNSSEngineClient, IReceiverConfiguration, bool>)
                        System.Delegate.Remove(originalValue, value);
                    if (originalValue == Interlocked.CompareExchange(ref _connectionAcquired, newValue, originalValue))
                        break;
                } while (true);
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Used as a set of registered clients, with each client mapped to itself. Keys compare
        /// with the default equality comparer of the client type.
        /// </summary>
        private Dictionary<IGNSSEngineClient, IGNSSEngineClient> _clients = new Dictionary<IGNSSEngineClient, IGNSSEngineClient>();
        /// <summary>
        /// Guards _clients in Register, Unregister, UnregisterAll and the snapshots taken for
        /// policy requests.
        /// </summary>
        private readonly object _clientsLockObject = new object();
        /// <summary>
        /// Serializes Change_Operation so that only one receiver operation runs on the engine at a
        /// time.
        /// </summary>
        private readonly object _operationLockObject = new object();
        /// <summary>
        /// Guards _connection and the whole of AcquireConnection, so only one client at a time
        /// creates or waits on a connection.
        /// </summary>
        private readonly object _connectionLockObject = new object();

        private readonly IConnectionFactory _connectionFactory;
        private readonly ILicensedGNSSEngineFactory _gnssEngineFactory;
        /// <summary>
        /// When false, Register refuses any client once one is already registered.
        /// </summary>
        private readonly bool _sharingPermitted;

        private IConnection _connection;
        private IDictionary<string, string> _uriParameters;
        private string _friendlyName;
        /// <summary>
        /// Mirrors _clients.Count and is updated inside the clients lock after each add or remove.
        /// </summary>
        private int _clientCount;

        private IGNSSEngine _gnssEngine;
        /// <summary>
        /// Last configuration passed to ApplyConfiguration. Change_Configuration compares each
        /// policy result against it to skip repeats.
        /// </summary>
        private IReceiverConfiguration _receiverConfiguration;

        private IPolicy<IReceiverConfiguration> _configurationPolicy;
        private IPolicy<IReceiverOperation> _operationPolicy;

        #endregion

        #region Properties

        /// <summary>
        /// The URI parameters that defines the receiver.
        /// </summary>
        public IDictionary<string, string> URIParameters { get { return _uriParameters; } private set { _uriParameters = value; } }

        /// <summary>
        /// A friendly name for the shared server object.
        /// </summary>
        public string FriendlyName { get { return _friendlyName; } private set { _friendlyName = value; } }

        /// <summary>
        /// A count of clients registered to view and control connection to the receiver.
        /// </summary>
        public int ClientCount { get { return _clientCount; } private set { _clientCount = value; } }

        /// <summary>
        /// Gets the policy used to derive configuration sent to the receiver.
        /// </summary>
        public IPolicy<IReceiverConfiguration> ConfigurationPolicy { get { return _configurationPolicy; } private set { _configurationPolicy = value; } }

        /// <summary>
        /// Gets the policy used to derive operations sent to the receiver.
        /// </summary>
        public IPolicy<IReceiverOperation> OperationPolicy { get { return _operationPolicy; } private set { _operationPolicy = value; } }

        /// <summary>
        /// Gets the core connection to the GNSS Receiver.
        /// </summary>
        protected override IGNSSEngineCore GNSSEngineCore { get { return _gnssEngine; } }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="connectionFactory">A factory for creating connections to the underlying GNSSEngine.</param>
        /// <param name="gnssEngineFactory">A factory for creating the underlying GNSSEngine.</param>
        /// <param name="sharingPermitted">Flag indicating whether sharing is permitted.</param>
        /// <param name="configurationPolicy">Policy defining how changes to the configuration are handled.</param>
        /// <param name="operationPolicy">Policy defining how operations on the receiver are handled.</param>
        public ShareableWrapper(IConnectionFactory connectionFactory, ILicensedGNSSEngineFactory gnssEngineFactory, bool sharingPermitted, IPolicy<IReceiverConfiguration> configurationPolicy, IPolicy<IReceiverOperation> operationPolicy)
        {
            if (connectionFactory == null)
                throw new ArgumentNullException("connectionFactory cannot be null");

            if (gnssEngineFactory == null)
                throw new ArgumentNullException("gnssEngineFactory cannot be null");

            if (configurationPolicy == null)
                throw new ArgumentNullException("configurationPolicy cannot be null");

            if (operationPolicy == null)
                throw new ArgumentNullException("operationPolicy cannot be null");

            ClientCount = 0;

            _connectionFactory = connectionFactory;
            _gnssEngineFactory = gnssEngineFactory;
            _sharingPermitted = sharingPermitted;

            ConfigurationPolicy = configurationPolicy;
            OperationPolicy = operationPolicy;
        }

        #endregion

        #region Public

        /// <summary>
        /// Registers a client that wishes to share the object.
        /// </summary>
        /// <param name="gnssEngineClient">The client to register.</param>
        /// <param name="connectionUri">The URI that specifics how to connect.</param>
        /// <param name="uriParameters">The URI parameters defining how to connect to the receiver.</param>
        /// <returns>
        /// <see langword="true"/> if the client was registered. <see langword="false"/> if sharing is not 
        /// permitted and the receiver is already in use by another client.
        /// </returns>
        public bool Register(IGNSSEngineClient gnssEngineClient, Uri connectionUri, IDictionary<string, string> uriParameters)
        {
            // A null client raises NullReferenceException and null parameters raise
            // ArgumentNullException; both happen before any state changes.
            if (gnssEngineClient == null)
                throw new NullReferenceException("gnssEngineClient cannot be null");

            if (uriParameters == null)
                throw new ArgumentNullException("uriParameters cannot be null");

            Log.Instance<ShareableWrapper>(this).TraceFormat("Gnss Engine Client {0} attempting to register through connection.", gnssEngineClient.ConnectionID);
            // connecting ends false only for the first client, which is the case when the
            // registered set was empty on entry.
            bool connecting = false;
            lock (_clientsLockObject)
            {
                connecting = true;
                // The first client to register, or any client while no engine exists, creates the
                // engine and subscribes to its events. Other clients only push their URI parameters
                // into the existing engine.
                if (_clients.Count == 0)
                {
                    connecting = false;
                }
                else if (!_sharingPermitted)
                {
                    // Returns without adding the client and without touching the policies, so a
                    // refused client leaves no trace.
                    return false;
                }

                // Dictionary.Add throws ArgumentException if this client is already registered,
                // leaving the engine and parameters unchanged.
                _clients.Add(gnssEngineClient, gnssEngineClient);
                ClientCount = _clients.Count;

                if (connecting == false || _gnssEngine == null)
                {
                    FriendlyName = _connectionFactory.FriendlyName(uriParameters);
                    // Runs for the first client, or for a later one after the engine has been
                    // released by a disconnect or a failed connect.
                    _gnssEngine = _gnssEngineFactory.Create(uriParameters);

                    // GNSSEngineCore now returns the new engine, so the base class cache refresh
                    // and event subscription work against it.
                    RefreshCache();
                    SubscribeToEvents();
                }
                else
                {
                    // The existing engine is kept and only given the new client's parameters, so
                    // the shared receiver is not recreated.
                    _gnssEngineFactory.UpdateParameters(_gnssEngine, uriParameters);
                }

                // The latest registrant's parameters replace the stored ones, and
                // AcquireConnection later builds the connection from them.
                URIParameters = uriParameters;
            }

            // Policies are told about the client outside the clients lock, and only after it has
            // been added.
            ConfigurationPolicy.AddFor(gnssEngineClient);
            OperationPolicy.AddFor(gnssEngineClient);

            return true;
        }

        /// <summary>
        /// Unregister a client that no longer wishes to share the object.
        /// </summary>
        /// <param name="gnssEngineClient">The gnss engine client that has connected.</param>
        public void Unregister(IGNSSEngineClient gnssEngineClient)
        {
            if (gnssEngineClient == null)
                throw new NullReferenceException("gnssEngineClient cannot be null");

            Log.Instance<ShareableWrapper>(this).TraceFormat("Gnss Engine Client {0} unregistering from connection.", gnssEngineClient.ConnectionID);
            // Policies are cancelled for the client before the membership check, even if it turns
            // out not to be registered.
            ConfigurationPolicy.CancelFor(gnssEngineClient);
            OperationPolicy.CancelFor(gnssEngineClient);

            lock (_clientsLockObject)
            {
                if (_clients.Count == 0)
                    return;

                if (!_clients.ContainsKey(gnssEngineClient))
                    return;

                _clients.Remove(gnssEngineClient);
                ClientCount = _clients.Count;

                // When the last client leaves, the receiver is told to disconnect. The engine
                // itself is released later, in OnDisconnected.
                if (_clients.Count == 0)
                {
                    Disconnect();
                }
            }
        }

        /// <summary>
        /// Unregister all clients.
        /// </summary>
        public void UnregisterAll()
        {
            lock (_clientsLockObject)
            {
                if (_clients.Count == 0)
                    return;

                // ToList takes a snapshot because Unregister removes entries. Unregister takes the
                // same lock again, which a Monitor allows on the thread that already holds it.
                foreach (var kvp in _clients.ToList())
                    Unregister(kvp.Value);
            }
        }

        /// <summary>
        /// Inheriting classes must override this method to subscribe their event handlers.
        /// </summary>
        protected override void SubscribeToEvents()
        {
            // Base subscription runs first, then the policy callbacks, then the engine's
            // connect-failure event.
            base.SubscribeToEvents();

            OperationPolicy.ApplyChange += Change_Operation;
            ConfigurationPolicy.ApplyChange += Change_Configuration;

            // The cast throws InvalidCastException if the engine does not implement
            // IGNSSEngineConnection.
            var connection = (IGNSSEngineConnection)_gnssEngine;
            connection.ConnectFailed += Gnss_ConnectFailed;
        }

        /// <summary>
        /// Inheriting classes must override this method to unsubscribe their event handlers.
        /// </summary>
        protected override void UnsubscribeFromEvents()
        {
            // The null checks let this run after Dispose has cleared the policies, or after
            // OnDisconnected has cleared the engine.
            if (ConfigurationPolicy != null)
                ConfigurationPolicy.ApplyChange -= Change_Configuration;
            if (OperationPolicy != null)
                OperationPolicy.ApplyChange -= Change_Operation;
            if (_gnssEngine != null)
            {
                var connection = (IGNSSEngineConnection)_gnssEngine;
                connection.ConnectFailed -= Gnss_ConnectFailed;
            }

            base.UnsubscribeFromEvents();
        }

        void Change_Configuration(IReceiverConfiguration wish)
        {
            // object.Equals compares the policy's result with the last applied configuration; an
            // equal result is logged and not sent again.
            if (Equals(_receiverConfiguration, wish))
            {
                Log.Instance<ShareableWrapper>(this).Warn("Skipping ConfigurationPolicy because it is not changed from the previous state");
                return;
            }
            // While disconnected, policy results are dropped. The initial configuration is applied
            // directly by AcquireConnection instead.
            if (!IsConnected)
            {
                Log.Instance<ShareableWrapper>(this).WarnFormat("Skipping ConfigurationPolicy hook for {0} skipping application because not connected", wish);
                return;
            }

            ApplyConfiguration(wish);
        }

        /// <summary>
        /// Processes a request to send a configuration to the receiver.
        /// </summary>
        /// <param name="gnssEngineClient">The client that has requested the change.</param>
        public void SendConfigurationRequest(IGNSSEngineClient gnssEngineClient)
        {
            if (gnssEngineClient== null)
                throw new NullReferenceException("gnssEngineClient cannot be null");

            Log.Instance<ShareableWrapper>(this).TraceFormat("Gnss Engine Client {0} sending configuration.", gnssEngineClient.ConnectionID);
            // A client that is not registered here gets ArgumentException before any policy is
            // consulted.
            if (!_clients.ContainsKey(gnssEngineClient))
                throw new ArgumentException(string.Format("Client {0} does not belong to this wrapper", gnssEngineClient.ConnectionID));

            // The client's configuration is cloned so the policy can change the request without
            // touching the client's own object.
            IReceiverConfiguration wish = (IReceiverConfiguration)gnssEngineClient.ReceiverConfiguration.Clone();
            
            if (wish.RealtimeSettings == null)
            {
                Log.Instance<ShareableWrapper>(this).DebugFormat("Client {0} did not provide realtime settings.  Assigning existing settings by default.", gnssEngineClient.ConnectionID);

                // If no realtime settings are provided by the client, 
                // treat this as though the consumer does not wish to change this
                // configuration parameter.
                wish.RealtimeSettings = RealtimeSettings;
            }

            Dictionary<IGNSSEngineClient, IGNSSEngineClient> otherClients;
            // The registered set is copied under the lock and the requester is removed from the
            // copy, so the policy sees only the other clients and later registrations do not
            // affect it.
            lock (_clientsLockObject)
                otherClients = new Dictionary<IGNSSEngineClient, IGNSSEngineClient>(_clients);

            otherClients.Remove(gnssEngineClient);

            Log.Instance<ShareableWrapper>(this).DebugFormat("Client {0} will be comparing against {1} other clients.", gnssEngineClient.ConnectionID, otherClients.Count);

            // The request carries the requester, the wrapper name, the other clients, the wanted
            // configuration and the engine's connected port.
            var change = new ReceiverChangeRequest<IReceiverConfiguration>(
                gnssEngineClient,
                FriendlyName,
                otherClients,
                wish,
                _gnssEngine.ReceiverCapabilities.ConnectedPort);

            // Builds the list of other clients' application IDs only when info logging is enabled,
            // so the loop is avoided otherwise.
            if (Log.Instance<ShareableWrapper>(this).IsInfoEnabled)
            {
                var aids = new List<Guid>();
                foreach (var client in otherClients)
                    aids.Add(client.Key.AuthorizationInfo.AppID);
                Log.Instance<ShareableWrapper>(this).DebugFormat("Client {0} reviewing configuration change for {1} with other clients: {2}, Change: {3}",
                    gnssEngineClient.ConnectionID,
                    FriendlyName,
                    string.Join(", ", aids.ToArray()), wish);
            }
            // The policy decides the outcome; a result to apply comes back through ApplyChange
            // into Change_Configuration.
            ConfigurationPolicy.ProcessRequest(change);
        }

        void Change_Operation(IReceiverOperation operation)
        {
            Log.Instance<ShareableWrapper>(this).TraceFormat("Executing operation {0}...", operation);

            // Operations are checked and run under one lock, so a disconnect check and its engine
            // call are not interleaved with another operation.
            lock (_operationLockObject)
            {
                if (!IsConnected)
                {
                    Log.Instance<ShareableWrapper>(this).Debug("Skipping because not connected");
                    return;
                }
                // Each operation type is cast to its concrete class to get its payload. Reset and
                // PowerDown carry no payload.
                switch (operation.Operation)
                {
                    case ReceiverOperationType.NMEAOutputApplied:
                        var nmeaOperation = (NMEAOutputOperation)operation;
                        _gnssEngine.ApplyNMEAOutputSettings(nmeaOperation.Settings);
                        break;
                    case ReceiverOperationType.InstallOption:
                        var installOption = (InstallOptionOperation)operation;
                        _gnssEngine.InstallOption(installOption.OptionKey);
                        break;
                    case ReceiverOperationType.Reset:
                        _gnssEngine.Reset();
                        break;
                    case ReceiverOperationType.PowerDown:
                        _gnssEngine.PowerDown();
                        break;

                    // An unknown operation type throws while the operation lock is held. The lock
                    // is still released as the exception leaves the lock block.
                    default:
                        {
                            throw new InvalidOperationException("Illegal type sent as gnss operation");
                        }
                }

                Log.Instance<ShareableWrapper>(this).DebugFormat("Done operation {0}", operation);
            }
        }

        /// <summary>
        /// Processes a request to perform an operation on the receiver.
        /// </summary>
        /// <param name="gnssEngineClient">The client that has requested the operation.</param>
        /// <param name="operation">The operation to perform.</param>
        public void SendOperationRequest(IGNSSEngineClient gnssEngineClient, IReceiverOperation operation)
        {
            // A null client or one without authorization info is ignored silently, unlike a null
            // operation, which throws.
            if (gnssEngineClient == null)
                return;
            if (gnssEngineClient.AuthorizationInfo == null)
                return;

            if (operation == null)
                throw new ArgumentNullException("operation cannot be null");

            if (!_clients.ContainsKey(gnssEngineClient))
                throw new ArgumentException(string.Format("Client {0} does not belong to this wrapper", gnssEngineClient.ConnectionID));

            Dictionary<IGNSSEngineClient, IGNSSEngineClient> otherClients;
            lock (_clientsLockObject)
            {
                otherClients = new Dictionary<IGNSSEngineClient, IGNSSEngineClient>();
                foreach (var kvp in _clients)
                {
                    // Extension operations are shown only to clients with the restricted API
                    // enabled. For example, with requester A, B enabled and C not enabled, an
                    // extension operation leaves {B} and an ordinary one leaves {B, C} once A is
                    // removed.
                    if (!operation.IsExtension || (operation.IsExtension && kvp.Value.RestrictedAPIEnabled))
                        otherClients.Add(kvp.Key, kvp.Value);
                }
            }

            // The requester is removed after filtering, so it never counts as one of the other
            // clients.
            otherClients.Remove(gnssEngineClient);
            {
                var change = new ReceiverChangeRequest<IReceiverOperation>(
                    gnssEngineClient,
                    FriendlyName,
                    otherClients,
                    operation,
                    _gnssEngine.ReceiverCapabilities.ConnectedPort);
                OperationPolicy.ProcessRequest(change);
            }
        }

        /// <summary>
        /// Explicitly disposes the object.
        /// </summary>
        public void Dispose()
        {
            Log.Instance<ShareableWrapper>(this).TraceFormat("Disposing instance for URI: {0}", URIParameters != null ? URIParameters : "<null>");
            // Dispose(true) unregisters clients, releases the engine and the connection, and then
            // disposes both policies.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Private

        private void ApplyConfiguration(IReceiverConfiguration wish)
        {
            Log.Instance<ShareableWrapper>(this).InfoFormat("Skeleton '{0}' applying configuration {1}", FriendlyName, wish);
            // Both a null wish and missing realtime settings throw here, before the engine is
            // changed.
            if (wish == null || wish.RealtimeSettings == null)
                throw new ArgumentNullException("'wish' configuration must have a RealtimeSettings value");

            // The engine is set before the cache, so if the engine rejects the configuration,
            // _receiverConfiguration keeps the previous value.
            _gnssEngine.ReceiverConfiguration = wish;
            _receiverConfiguration = wish;
        }

        private void Disconnect()
        {
            // The engine is read into a local once, so a concurrent release that sets the field to
            // null does not change which engine is used below.
            var engine = _gnssEngine;

            if (engine == null)
                return;
            var connection = engine as IGNSSEngineConnection;
            // This only asks the engine to disconnect; disposal happens in OnDisconnected.
            connection.Disconnect();
        }

        private void OnDisconnected()
        {
            try
            {
                // Handlers are removed while _gnssEngine still refers to the engine, so the
                // connect-failure handler can be detached from it.
                UnsubscribeFromEvents();

                var engine = _gnssEngine;
                // The field is cleared before disposal, so a second call finds null and returns,
                // and the engine is disposed only once.
                _gnssEngine = null;
                if (engine == null)
                    return;

                engine.Dispose();

                engine = null;
            }
            catch (Exception ex)
            {
                // Failures during release are logged and not rethrown, so the steps that call this
                // can continue.
                Log.Instance<ShareableWrapper>(this).Error(ex.Message, ex);
            }
        }

        private void DisconnectConnection()
        {
            try
            {
                IConnection connection;
                lock (_connectionLockObject)
                {
                    // The connection is taken and the field cleared under the lock, so only one
                    // caller disposes it. The lock is reentrant when called from AcquireConnection
                    // on the same thread.
                    connection = _connection;
                    _connection = null;
                    if (connection == null)
                        return;
                    connection.Dispose();
                    connection = null;
                }
            }
            catch (Exception ex)
            {
                Log.Instance<ShareableWrapper>(this).Error(ex.Message, ex);
            }
        }

        private void Dispose(bool disposing)
        {
            Log.Instance<ShareableWrapper>(this).TraceFormat("Disposing, explicit = {0}...", disposing);

            // With false nothing is released; only an explicit Dispose performs the cleanup.
            if (!disposing)
                return;

            // Clients are unregistered first, which cancels their policy entries and, for the last
            // one, asks the receiver to disconnect.
            UnregisterAll();

            // The engine is released before the connection, mirroring the order used after a
            // failed connect or a disconnect.
            OnDisconnected();

            DisconnectConnection();

            if (OperationPolicy != null)
            {
                // Each policy property is cleared before its disposal, so UnsubscribeFromEvents
                // and other null checks treat it as gone.
                var operation = OperationPolicy;
                OperationPolicy = null;
                operation.Dispose();
            }

            if (ConfigurationPolicy != null)
            {
                var configuration = ConfigurationPolicy;
                ConfigurationPolicy = null;
                configuration.Dispose();
            }
        }

        #endregion

        #region GNSS Event Handlers

        void Gnss_ConnectFailed(ConnectFailedReason reason)
        {
            UriConnectFailedReason uriReason;
            // Maps engine reasons to the wrapper's reasons; NotReachable becomes FailedToConnect.
            switch (reason)
            {
                // Receiver Connection Failures.
                case ConnectFailedReason.Timeout:
                    uriReason = UriConnectFailedReason.TimeoutOccurred;
                    break;
                case ConnectFailedReason.NonCompatibleReceiver:
                    uriReason = UriConnectFailedReason.NonCompatibleReceiver;
                    break;
                case ConnectFailedReason.NotReachable:
                    uriReason = UriConnectFailedReason.FailedToConnect;
                    break;
                case ConnectFailedReason.PasswordIsRequiredAndNotProvided:
                    uriReason = UriConnectFailedReason.PasswordIsRequiredAndNotProvided;
                    break;

                // Any reason not listed, including ones added to the enum later, is reported as
                // Unknown.
                default:
                    uriReason = UriConnectFailedReason.Unknown;
                    break;
            }

            OnConnectFailed(uriReason);
        }

        private void OnConnectFailed(UriConnectFailedReason reason)
        {
            var handler = _uriConnectFailed;

            // Subscribers are told of the failure before the engine and connection are released.
            handler.Publish(reason);

            // Releasing the engine here lets a later Register create a fresh engine, and it ends
            // the wait loop of any client in AcquireConnection.
            OnDisconnected();

            DisconnectConnection();
        }

        protected override void OnDisconnected(DisconnectedReason reason)
        {
            // Base handling runs first, then the engine and the connection are released as after a
            // failed connect.
            base.OnDisconnected(reason);
            OnDisconnected();
            DisconnectConnection();
        }

        protected override void OnRTXSubscriptionStatusReceived(ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription> status)
        {
            // ReadOnlyDictionary cannot be changed, so it is copied, the None entry is dropped and
            // a new read-only view is built. Remove on an absent key does nothing.
            var tmp = new Dictionary<RTXSubscriptionType, IRTCStatusRTXSubscription>(status);
            tmp.Remove(RTXSubscriptionType.None);
            status = new ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription>(tmp);

            base.OnRTXSubscriptionStatusReceived(status);
        }

        #endregion

        #region Connecting

        /// <summary>
        /// Informs the wrapper to connect to the GNSS Receiver.
        /// </summary>
        /// <param name="gnssEngineClient">The gnss engine client that has connected.</param>
        public void Connect(IGNSSEngineClient gnssEngineClient)
        {
            if (gnssEngineClient == null)
                return;
            var cid = gnssEngineClient.ConnectionID;
            var authorizationInfo = gnssEngineClient.AuthorizationInfo;
            if (authorizationInfo == null)
                return;

            Log.Instance<ShareableWrapper>(this).TraceFormat("Gnss Engine Client {0} acquiring connection through Thread Pool.", cid);
            // The work runs on the thread pool because AcquireConnection can block on the
            // connection lock and in its wait loop.
            ThreadPool.QueueUserWorkItem(state => AcquireConnection(gnssEngineClient));
        }

        void AcquireConnection(IGNSSEngineClient gnssEngineClient)
        {
            // The client, its authorization info and its configuration are each checked again,
            // since the work item runs later; any one missing ends the attempt silently.
            if (gnssEngineClient == null)
                return;
            var cid = gnssEngineClient.ConnectionID;

            var info = gnssEngineClient.AuthorizationInfo;
            if (info == null)
                return;
            var configuration = gnssEngineClient.ReceiverConfiguration;
            if (configuration == null)
                return;

            Log.Instance<ShareableWrapper>(this).DebugFormat("Gnss Engine Client {0} will trigger connection.", cid);
            lock (_connectionLockObject)
            {
                // The event is local and never set, so WaitOne always waits the full five seconds
                // before the condition is checked again.
                var connected = new ManualResetEvent(false);

                // Only a second or later registered client waits here, in 5-second slices, until
                // the first client's connection attempt succeeds. The event is never signalled, so
                // each WaitOne simply times out and IsConnected is checked again. The wait ends
                // early once a failed attempt has released the engine or the connection.
                while (_clients.Count > 1 && _gnssEngine != null && _connection != null && !IsConnected)
                    connected.WaitOne(5000);

                // Reached when a failed attempt released the engine while this client was waiting,
                // or when no engine exists yet; no connection is tried.
                if (_gnssEngine == null)
                {
                    Log.Instance<ShareableWrapper>(this).ErrorFormat("Gnss Engine Client {0} has no receiver engine for {1}.  Connection failed.", cid, FriendlyName);
                    return;
                }

                // A waiting client that sees the receiver connected is only told so and reuses the
                // stored configuration. Nothing is sent to the receiver.
                if (IsConnected)
                {
                    Log.Instance<ShareableWrapper>(this).DebugFormat("Gnss Engine Client {0} reports already connected to receiver {1}.", cid, FriendlyName);
                    _connectionAcquired.Publish(gnssEngineClient, _receiverConfiguration, IsConnected);
                    return;
                }
                try
                {
                    Log.Instance<ShareableWrapper>(this).InfoFormat("Gnss Engine Client {0} connecting to receiver {1}.", cid, FriendlyName);

                    // The connection is built from the most recently registered parameters. A null
                    // result is turned into an exception so both cases take the same failure path.
                    _connection = _connectionFactory.Create(URIParameters);
                    if (_connection == null)
                    {
                        throw new InvalidOperationException("Connection factory does not provide an object that implements IConnection");
                    }
                }
                catch (Exception e)
                {
                    Log.Instance<ShareableWrapper>(this).ErrorFormat("Gnss Engine Client {0} encountered exception.  Connection failed: {1}", cid, e);
                    // Any failure to create the connection, including a null result, is reported
                    // as FailedToConnect.
                    OnConnectFailed(UriConnectFailedReason.FailedToConnect);
                    return;
                }

                Log.Instance<ShareableWrapper>(this).InfoFormat("Gnss Engine Client {0} sending initial empty request.", cid);
                // Clone keeps the client's configuration unchanged. Missing realtime settings fall
                // back to the current ones, or to a new default instance when none exist.
                var tmp = (IReceiverConfiguration)configuration.Clone();
                if (tmp.RealtimeSettings == null)
                {
                    Log.Instance<ShareableWrapper>(this).DebugFormat("Client {0} did not provide realtime settings.  Assigning existing settings by default.", cid);
                    tmp.RealtimeSettings = RealtimeSettings;
                    if (tmp.RealtimeSettings == null)
                        tmp.RealtimeSettings = new RealtimeSettings();
                }

                try
                {
                    // The configuration is applied to the engine and cached before the engine
                    // connects, which bypasses Change_Configuration and its IsConnected check.
                    ApplyConfiguration(tmp);
                    var request = new ReceiverChangeRequest<IReceiverConfiguration>(
                        gnssEngineClient,
                        FriendlyName,
                        new Dictionary<IGNSSEngineClient, IGNSSEngineClient>(),
                        tmp,
                        null);
                    // The initial request lists no other clients and passes a null port.
                    ConfigurationPolicy.InitialRequest(request);
                    // The event carries the value of IsConnected at this point, which is before
                    // the engine has been told to connect.
                    _connectionAcquired.Publish(gnssEngineClient, _receiverConfiguration, IsConnected);

                    Log.Instance<ShareableWrapper>(this).InfoFormat("Gnss Engine Client {0} instructing receiver to connect.", cid);
                    var engineConnection = _gnssEngine as IGNSSEngineConnection;
                    // The engine receives the connection created above. The wrapper still owns it
                    // and releases it in DisconnectConnection.
                    engineConnection.Connect(_connection);
                    Log.Instance<ShareableWrapper>(this).InfoFormat("Gnss Engine Client {0} published connection acquired event.", cid);
                }
                catch (Exception ex)
                {
                    // Failures from here on are only logged. The connection stays assigned, and no
                    // ConnectFailed is raised from this path.
                    Log.Instance<ShareableWrapper>(this).ErrorFormat("Gnss Engine Client {0} encountered exception.  Connection failed: {1}", cid, ex);
                }
            }
        }
        #endregion
    }
}
