using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.GNSSDirect.Server.Policies;
using Brimeto.GalneNix.Connections;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Connections;
using Brimeto.GalneNix.GNSS.Core.Data.Epoch;
using Brimeto.GalneNix.GNSS.Engine;
using Brimeto.GalneNix.GNSS.System.GNSS;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData;

namespace Brimeto.GNSSDirect.Server
{
    /// <summary>
    /// This class provides functionality for registering GNSS Engine client and registers
    /// them with specific GNSS Engines
    /// </summary>
    public class GNSSEngineManager : IDisposable
    {
        #region Events
        /// <summary>
        /// This event gets triggered whenever a new receiver is registered
        /// </summary>
        public event ProtectedEventHandler<int> ReceiverRegistered;

        /// <summary>
        /// This event gets triggered whenever a receiver is unregistered
        /// </summary>
        public event ProtectedEventHandler<int> ReceiverUnregistered;

        /// <summary>
        /// This event gets triggered when the week and time is received
        /// </summary>
        public event ProtectedEventHandler<IWeekTime> WeekTimeReceived;

        /// <summary>
        /// This event gets triggered when the GNSS Engines processes new data and
        /// that new tracking state is received
        /// </summary>
        public event ProtectedEventHandler<ITrackingState> TrackingStateReceived;

        /// <summary>
        /// This event gets triggered when the GNSS Engines processes new data and
        /// that new position solution is received
        /// </summary>
        public event ProtectedEventHandler<IPositionSolution> PositionSolutionReceived;
        #endregion

        #region Public Properties

        /// <summary>
        /// Returns total number of registered clients
        /// </summary>
        public int RegisteredClients { get; private set; }

        /// <summary>
        /// Path to the folder where GNSS data is stored
        /// </summary>
        public string GNSSDataFolder { get; set; }

        #endregion

        #region Private Fields
        private readonly Dictionary<Uri, IShareableWrapper> m_Registry = new Dictionary<Uri, IShareableWrapper>();
        private readonly object m_LockObject = new object();

        private readonly SchemeFactoryMapper<IConnectionFactory, ILicensedGNSSEngineFactory, bool> m_SchemeFactoryMapper;
        private IConnectionFactory m_LatestConnectionFactory;
        private ILicensedGNSSEngineFactory m_LatestLicensedGNSSEngineFactory;
        #endregion

        #region Initialization

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="schemeFactoryMapper">Provides a mapping from a URI Scheme to the connection
        /// and engine factories for that scheme</param>
        public GNSSEngineManager(
            SchemeFactoryMapper<IConnectionFactory, ILicensedGNSSEngineFactory, bool> schemeFactoryMapper)
        {
            if (schemeFactoryMapper == null) throw new ArgumentNullException("schemeFactoryMapper");

            m_SchemeFactoryMapper = schemeFactoryMapper;
        }

        /// <summary>
        /// Registers specified GNSS client with the GNSS Engine manager and attempts to attach itself to
        /// specified type of GNSS Engine
        /// </summary>
        /// <param name="gnssEngineClient">GNSS Engine client to register</param>
        /// <param name="connectionUri">Type of receiver that the client is connecting to</param>
        /// <returns>The receiver wrapper that the client was registered with</returns>
        public IShareableWrapper Register(IGNSSEngineClient gnssEngineClient, Uri connectionUri)
        {
            // Both null arguments are reported as UriFormatException, not ArgumentNullException,
            // unlike Unregister.
            if (gnssEngineClient == null) throw new UriFormatException(ParameterNames.ClientObject);
            if (connectionUri == null) throw new UriFormatException(Resources.ErrorInvalidUriFormat);

            int clientId = gnssEngineClient.ConnectionID;
            IShareableWrapper registeredWrapper = null;

            lock (m_LockObject)
            {
                try
                {
                    // Create or retrieve factories based on specified url
                    IConnectionFactory connectionFactory = null;
                    ILicensedGNSSEngineFactory engineFactory = null;
                    bool createdNew = false;

                    // Resolves the connection and engine factories from the URI scheme; createdNew
                    // reports whether the mapper built them on this call.
                    m_SchemeFactoryMapper.Get(connectionUri, out connectionFactory, out engineFactory, out createdNew);

                    // Set the client instance on the engine factory
                    engineFactory.SetGNSSEngineClient(gnssEngineClient);

                    // Convert the specified connection parameters that were supplied by the client to an identifier
                    IDictionary<string, string> uriParameters = UriParameters.Parse(connectionUri);
                    // The data folder is added to the parsed parameters before the identifier is
                    // built, so clients with identical URIs share a receiver only while
                    // GNSSDataFolder is unchanged. Add throws if the URI already carries this key.
                    uriParameters.Add(NewUriParameterKeys.GNSSDataFolder, GNSSDataFolder);

                    // Get Identifier
                    Uri identifier = connectionFactory.ToIdentifier(uriParameters);

                    // Check to see if a receiver registry exist with same connection parameters
                    if (m_Registry.TryGetValue(identifier, out registeredWrapper) == false)
                    {
                        // No receiver exists with same connection parameters, so we will create one...

                        OperationPolicy policy = new OperationPolicy();
                        ConfigurationPolicy configurationPolicy = new ConfigurationPolicy();

                        // createdNew comes from the mapper and is passed through so the wrapper
                        // knows whether the factories were freshly made.
                        registeredWrapper = ShareableWrapperFactory.Create(
                            connectionFactory,
                            engineFactory,
                            createdNew,
                            configurationPolicy,
                            policy);

                        // Register for time, tracking and position events
                        registeredWrapper.WeekTimeReceived += OnWeekTimeReceived;
                        registeredWrapper.TrackingStateReceived += OnTrackingStateReceived;
                        registeredWrapper.PositionSolutionReceived += OnPositionSolutionReceived;

                        // Add the receiver to our registry
                        m_Registry.Add(identifier, registeredWrapper);
                        // Published under the lock with the new receiver count, so handlers run
                        // while the lock is held.
                        ReceiverRegistered.Publish(m_Registry.Count);

                        // Record the latest factories
                        m_LatestConnectionFactory = connectionFactory;
                        m_LatestLicensedGNSSEngineFactory = engineFactory;
                    }

                    // Only null if ShareableWrapperFactory.Create returned null; an existing
                    // registry entry is always used.
                    if (registeredWrapper != null)
                    {
                        // Now register the client with the receiver
                        if (registeredWrapper.Register(gnssEngineClient, connectionUri, uriParameters) == false)
                            throw new FailedToOpenException(Resources.ErrorRegisteringReceiverClient);

                        // Counted only after the wrapper accepts the client; a failed registration
                        // throws first, but a newly created wrapper has already been added to the
                        // registry by then.
                        RegisteredClients++;
                    }
                }
                catch (Exception ex)
                {
                    // The message is concatenated into the format string, so braces in it can
                    // break ErrorFormat.
                    Log.Instance<GNSSEngineManager>(this).ErrorFormat(
                        "An error occurred while registering client ID: {0} with registry. Error: " + ex.Message,
                        clientId, ex);
                    // Rethrown so the caller sees the failure; the lock is released on the way
                    // out.
                    throw;
                }
            }

            return registeredWrapper;
        }

        /// <summary>
        /// Unregisters specified GNSS client with the GNSS Engine manager and disconnect it from the
        /// GNSS Engine.
        /// </summary>
        /// <param name="gnssEngineClient">Engine client to unregister</param>
        /// <param name="shareableWrapper">Receiver from which to unregister the client from</param>
        public void Unregister(IGNSSEngineClient gnssEngineClient, IShareableWrapper shareableWrapper)
        {
            try
            {
                // Argument checks sit inside the try, so null arguments are logged and swallowed
                // rather than reaching the caller.
                lock (m_LockObject)
                {
                    // Parameter Check
                    if (gnssEngineClient == null) throw new ArgumentNullException("gnssEngineClient");
                    if (shareableWrapper == null) throw new ArgumentNullException("shareableWrapper");

                    shareableWrapper.Unregister(gnssEngineClient);

                    // If no more clients are being served by this receiver, DE-initialize and remove it from our registry
                    if (shareableWrapper.ClientCount == 0)
                    {
                        // Unregister for time, tracking and position events
                        shareableWrapper.PositionSolutionReceived -= OnPositionSolutionReceived;
                        shareableWrapper.TrackingStateReceived -= OnTrackingStateReceived;
                        shareableWrapper.WeekTimeReceived -= OnWeekTimeReceived;

                        // Remove the receiver from our registry
                        Uri identifier = m_LatestConnectionFactory.ToIdentifier(shareableWrapper.URIParameters);
                        // The key is rebuilt from the wrapper's stored parameters with the most
                        // recently recorded connection factory, not the factory that created this
                        // wrapper; the removal only hits the registry when both factories map the
                        // same parameters to the same identifier.
                        m_Registry.Remove(identifier);
                        // Published with the count after removal; like the other events this runs
                        // under the lock.
                        ReceiverUnregistered.Publish(m_Registry.Count);

                        // Disposed only after its handlers are detached and it is out of the
                        // registry, so it can no longer forward events through this manager.
                        shareableWrapper.Dispose();
                    }

                    // Decremented even when the wrapper is disposed above; an exception before
                    // this line leaves the count unchanged, since it is logged and not rethrown.
                    RegisteredClients--;
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngineManager>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Unregisters all clients that are with specific connection URI
        /// </summary>
        /// <param name="connectionUri">URI of the receiver from which to unregister all clients</param>
        public void UnregisterAll(Uri connectionUri)
        {
            IShareableWrapper wrapper = null;
            try
            {
                lock (m_LockObject)
                {
                    // Convert the specified connection parameters that were supplied by the client to an identifier
                    IDictionary<string, string> uriParameters = UriParameters.Parse(connectionUri);
                    // The data folder must be added exactly as in Register, or the identifier will
                    // not match the registry key and the method returns without doing anything.
                    uriParameters.Add(NewUriParameterKeys.GNSSDataFolder, GNSSDataFolder);
                    // Uses the most recently recorded connection factory, which is set only when
                    // Register creates a new receiver; before any receiver has been created this
                    // field is null and the call throws, which is logged and rethrown.
                    Uri identifier = m_LatestConnectionFactory.ToIdentifier(uriParameters);

                    if (m_Registry.TryGetValue(identifier, out wrapper) == false)
                        return;

                    // Record the total clients that the receiver is serving
                    int totalClients = wrapper.ClientCount;

                    // Unregister all clients
                    wrapper.UnregisterAll();

                    // The count is read before UnregisterAll because the wrapper's ClientCount
                    // changes once its clients are removed. The wrapper stays in the registry with
                    // its event handlers attached.
                    RegisteredClients -= totalClients;
                }
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSEngineManager>(this).Error(ex.Message, ex);
                throw;
            }
        }
		
		#endregion

        #region IDisposable
        /// <summary>
        /// Dispose of all managed resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Public Implementation


        public Pair<IPolicy<IReceiverOperation>, ReceiverChangeRequest<IReceiverOperation>> GetUserOperationRequest(
            Guid requestId)
        {
            // The query is deferred and only enumerated inside GetUserRequest while the lock is
            // held.
            return GetUserRequest<IReceiverOperation>(
                requestId,
                from device in m_Registry.Values select device.OperationPolicy
                );
        }


        public Pair<IPolicy<IReceiverConfiguration>, ReceiverChangeRequest<IReceiverConfiguration>> GetUserConfigurationRequest(
            Guid requestId)
        {
            return GetUserRequest<IReceiverConfiguration>(
                requestId,
                from device in m_Registry.Values select device.ConfigurationPolicy
                );
        }

        private Pair<IPolicy<T>, ReceiverChangeRequest<T>> GetUserRequest<T>(
            Guid requestId,
            IEnumerable<IPolicy<T>> devices)
        {
            try
            {
                // Returning from inside the loop releases the lock before the pair reaches the
                // caller.
                lock (m_LockObject)
                {
                    //start by only allowing for one configuration request by any users... but since we should make everything thread safe
                    //prepare for only one pending "change" for ANY device operation
                    foreach (IPolicy<T> receiver in devices)
                    {
                        // The first policy holding a request for this id wins, in registry
                        // enumeration order; the caller gets null when none matches or on error.
                        ReceiverChangeRequest<T> change = receiver.GetRequestForUser(requestId);
                        if (change != null)
                            return new Pair<IPolicy<T>, ReceiverChangeRequest<T>>(receiver, change);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and turned into a null result, the same as "not found".
                Log.Instance<GNSSEngineManager>(this).Error(ex.Message, ex);
            }
            return null;
        }



        #endregion

        #region Private Implementation

        /// <summary>
        /// Nothing is released here; registered wrappers are disposed only through Unregister.
        /// </summary>
        private void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Forwards events from every registered receiver through one manager-level event.
        /// </summary>
        private void OnWeekTimeReceived(IWeekTime weekTime)
        {
            WeekTimeReceived.Publish(weekTime);
        }

        private void OnTrackingStateReceived(ITrackingState trackingState)
        {
            TrackingStateReceived.Publish(trackingState);
        }

        private void OnPositionSolutionReceived(IPositionSolution positionSolution)
        {
            PositionSolutionReceived.Publish(positionSolution);
        }

        #endregion
    }
}
