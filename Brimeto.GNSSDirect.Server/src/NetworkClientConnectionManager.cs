namespace Brimeto.GNSSDirect.Server
{
    using Brimeto.GalneNix.Core;
    using Brimeto.GalneNix.GNSS;
    using Brimeto.GalneNix.Data.XBO;
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

    /// <summary>
    /// Manages the client connections for a GNSS Manager node.
    /// </summary>
    public class NetworkClientConnectionManager : IDisposable
    {
        #region Types
        /// <summary>
        /// Reasons for server shutdown.
        /// </summary>
        public enum ServerShutdownReason
        {
            /// <summary>
            /// Not shutdown.
            /// </summary>
            None = 0,
            /// <summary>
            /// Shutdown requested.
            /// </summary>
            ByRequest,
            /// <summary>
            /// Shutdown due to an error.
            /// </summary>
            ByError
        }
        #endregion

        #region Constants
        /// <summary>
        /// The maximum number of simultaneous client connections.
        /// </summary>
        private const Int32 MaxConnections = 10;

        /// <summary>
        /// The default port to bind to.
        /// </summary>
        private const Int32 DefaultPort = 0;
        #endregion

        #region Fields
        /// <summary>
        /// Event indicating that the server requires User authorisation.
        /// </summary>
        private ProtectedEventHandler<Guid> m_UserPermissionRequired;

        /// <summary>
        /// Event indicating that our Service Url has changed.
        /// </summary>
        private ProtectedEventHandler<Uri> m_ServiceUriChangedEvent;

        /// <summary>
        /// An event which indicates that a new Client has connected to this server.
        /// </summary>
        private ProtectedEventHandler<int> m_ClientConnectedEvent;

        /// <summary>
        /// An event which indicates that a new Client has disconnected from this server.
        /// </summary>
        private ProtectedEventHandler<int> m_ClientDisconnectedEvent;

        /// <summary>
        /// A variable indicating if our server is shutting down.
        /// </summary>
        private ServerShutdownReason m_ShutdownInProgress;

        /// <summary>
        /// The endpoint for the listener to accept connections from.
        /// </summary>
        private IPEndPoint m_Endpoint;

        /// <summary>
        /// A Synchronisation Primitive which blocks the thread of execution until we have been interrupted.
        /// </summary>
        private EventWaitHandle m_InterruptEvent;

        /// <summary>
        /// A Synchronisation Primitive which blocks the thread of execution until a client disconnects.
        /// </summary>
        private EventWaitHandle m_eventClientDisconnected;

        /// <summary>
        /// Our <see cref="TcpListener"/> instance.
        /// </summary>
        private TcpListener m_Listener;

        /// <summary>
        /// The active client connections keyed by connection identifier.
        /// </summary>
        private Dictionary<Int32, IClientConnection> m_NetworkConnections;

        /// <summary>
        /// The lock guarding <see cref="m_NetworkConnections"/>.
        /// </summary>
        private Object m_ConnectionsLock;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkClientConnectionManager"/> class.
        /// </summary>
        /// <param name="address">The local <see cref="IPAddress"/> to bind to.</param>
        /// <param name="port">The local port to bind to.</param>
        public NetworkClientConnectionManager(IPAddress address, UInt16 port)
        {
            m_ShutdownInProgress = ServerShutdownReason.None;

            // A manual-reset event, so every later check sees the interrupt, not just the first
            // one.
            m_InterruptEvent = new ManualResetEvent(false);
            // An auto-reset event, so each disconnect releases one waiter in WaitForConnectionSlot
            // and then resets itself.
            m_eventClientDisconnected = new AutoResetEvent(false);

            m_NetworkConnections = new Dictionary<int, IClientConnection>();

            m_ConnectionsLock = new object();

            m_Endpoint = new IPEndPoint(address, port);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkClientConnectionManager"/> class.
        /// This instance will bind to the <see cref="IPAddress.Loopback"/>.
        /// </summary>
        public NetworkClientConnectionManager()
            : this(IPAddress.Loopback, DefaultPort)
        {
        }
        #endregion

        #region Events
        /// <summary>
        /// Occurs when a User has to provide authorisation when connecting.
        /// </summary>
        public event ProtectedEventHandler<Guid> UserPermissionRequired
        {
            add
            {
                ProtectedEventHandler<Guid> initialVal = m_UserPermissionRequired;
                ProtectedEventHandler<Guid> currentVal;
                do
                {
                    currentVal = initialVal;
                    ProtectedEventHandler<Guid> newVal = (ProtectedEventHandler<Guid>)Delegate.Combine(currentVal, value);
                    // This is a lock-free subscribe. The exchange only succeeds if the field still
                    // holds the delegate read at the start of this pass. If another thread changed
                    // it in between, the loop builds the new delegate again from that thread's
                    // value, so no concurrent add or remove is lost.
                    initialVal = System.Threading.Interlocked.CompareExchange(ref m_UserPermissionRequired, newVal, currentVal);
                }
                while (currentVal != initialVal);
            }
            remove
            {
                ProtectedEventHandler<Guid> initialVal = m_UserPermissionRequired;
                ProtectedEventHandler<Guid> currentVal;
                do
                {
                    currentVal = initialVal;
                    // This mirrors the add accessor. It retries until the removal is applied to
                    // the current delegate rather than to a stale copy.
                    ProtectedEventHandler<Guid> newVal = (ProtectedEventHandler<Guid>)Delegate.Remove(currentVal, value);
                    initialVal = System.Threading.Interlocked.CompareExchange(ref m_UserPermissionRequired, newVal, currentVal);
                }
                while (currentVal != initialVal);
            }
        }

        /// <summary>
        /// Occurs when the Address that this Service is being hosted on changes.
        /// </summary>
        public event ProtectedEventHandler<Uri> ServiceUriChanged
        {
            add
            {
                ProtectedEventHandler<Uri> initialVal = m_ServiceUriChangedEvent;
                ProtectedEventHandler<Uri> currentVal;
                do
                {
                    currentVal = initialVal;
                    ProtectedEventHandler<Uri> newVal = (ProtectedEventHandler<Uri>)Delegate.Combine(currentVal, value);
                    initialVal = System.Threading.Interlocked.CompareExchange(ref m_ServiceUriChangedEvent, newVal, currentVal);
                }
                while (currentVal != initialVal);
            }
            remove
            {
                ProtectedEventHandler<Uri> initialVal = m_ServiceUriChangedEvent;
                ProtectedEventHandler<Uri> currentVal;
                do
                {
                    currentVal = initialVal;
                    ProtectedEventHandler<Uri> newVal = (ProtectedEventHandler<Uri>)Delegate.Remove(currentVal, value);
                    initialVal = System.Threading.Interlocked.CompareExchange(ref m_ServiceUriChangedEvent, newVal, currentVal);
                }
                while (currentVal != initialVal);
            }
        }

        /// <summary>
        /// Occurs when a new client has connected to this server.
        /// </summary>
        public event ProtectedEventHandler<int> ClientConnected
        {
            add
            {
                ProtectedEventHandler<int> initialVal = m_ClientConnectedEvent;
                ProtectedEventHandler<int> currentVal;
                do
                {
                    currentVal = initialVal;
                    ProtectedEventHandler<int> newVal = (ProtectedEventHandler<int>)Delegate.Combine(currentVal, value);
                    initialVal = System.Threading.Interlocked.CompareExchange(ref m_ClientConnectedEvent, newVal, currentVal);
                }
                while (currentVal != initialVal);
            }
            remove
            {
                ProtectedEventHandler<int> initialVal = m_ClientConnectedEvent;
                ProtectedEventHandler<int> currentVal;
                do
                {
                    currentVal = initialVal;
                    ProtectedEventHandler<int> newVal = (ProtectedEventHandler<int>)Delegate.Remove(currentVal, value);
                    initialVal = System.Threading.Interlocked.CompareExchange(ref m_ClientConnectedEvent, newVal, currentVal);
                }
                while (currentVal != initialVal);
            }
        }

        /// <summary>
        /// Occurs when a new client has disconnected from this server.
        /// </summary>
        public event ProtectedEventHandler<int> ClientDisconnected
        {
            add
            {
                ProtectedEventHandler<int> initialVal = m_ClientDisconnectedEvent;
                ProtectedEventHandler<int> currentVal;
                do
                {
                    currentVal = initialVal;
                    ProtectedEventHandler<int> newVal = (ProtectedEventHandler<int>)Delegate.Combine(currentVal, value);
                    initialVal = System.Threading.Interlocked.CompareExchange(ref m_ClientDisconnectedEvent, newVal, currentVal);
                }
                while (currentVal != initialVal);
            }
            remove
            {
                ProtectedEventHandler<int> initialVal = m_ClientDisconnectedEvent;
                ProtectedEventHandler<int> currentVal;
                do
                {
                    currentVal = initialVal;
                    ProtectedEventHandler<int> newVal = (ProtectedEventHandler<int>)Delegate.Remove(currentVal, value);
                    initialVal = System.Threading.Interlocked.CompareExchange(ref m_ClientDisconnectedEvent, newVal, currentVal);
                }
                while (currentVal != initialVal);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets a value indicating whether the server is interrupted or not.
        /// </summary>
        public Boolean IsInterrupted
        {
            // WaitOne(0) checks the event without blocking. The event resets manually, so once
            // Interrupt sets it, this property stays true.
            get { return this.m_InterruptEvent.WaitOne(0); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Managers all the incoming connections.
        /// </summary>
        /// <param name="gnssEngineManager">A <see cref="GNSSEngineManager"/> instance.</param>
        /// <param name="reason">The reason that the listener shut down.</param>
        public void ManageConnections(GNSSEngineManager gnssEngineManager, out ServerShutdownReason reason)
        {
            Log.Instance<NetworkClientConnectionManager>(this).Info("ManageConnections Start");

            // Initialise the listener.
            Initialise();

            // Connection identifiers start at 0. They are the keys in m_NetworkConnections and the
            // values passed to the connected and disconnected events.
            Int32 connection_id = 0;

            // Each pass first makes sure that fewer than MaxConnections clients are held, then
            // blocks to accept exactly one client. Either step returning false ends the loop.
            while (!IsInterrupted)
            {
                if (!WaitForConnectionSlot())
                {
                    break;
                }

                if (!ProcessConnections(gnssEngineManager, ref connection_id))
                {
                    break;
                }
            }

            // Log why the server is shutting down.
            if (this.m_ShutdownInProgress == ServerShutdownReason.ByRequest)
            {
                Log.Instance<NetworkClientConnectionManager>(this).Info("Requested Shutdown");
            }
            else
            {
                this.m_ShutdownInProgress = ServerShutdownReason.ByError;
                Log.Instance<NetworkClientConnectionManager>(this).Info("TcpListener Error occured.");
            }

            // Shutdown and cleanup our listener.
            Shutdown();

            Log.Instance<NetworkClientConnectionManager>(this).Info("ManageConnections Stop");

            // The reason is read after Shutdown, so an Interrupt that arrives during shutdown is
            // still reported.
            reason = this.m_ShutdownInProgress;
        }

        /// <summary>
        /// Interrupts the server and requests shutdown.
        /// </summary>
        public void Interrupt()
        {
            this.m_ShutdownInProgress = ServerShutdownReason.ByRequest;
            this.m_InterruptEvent?.Set();
            // The field is cleared before Stop is called so that Shutdown finds null and does not
            // stop the listener a second time. Stopping the listener makes a blocked
            // AcceptTcpClient throw. ProcessConnections catches that exception and returns false,
            // which ends the loop in ManageConnections.
            TcpListener listener = this.m_Listener;
            this.m_Listener = null;
            if (listener != null)
            {
                listener.Stop();
                listener = null;
            }
        }

        /// <summary>
        /// Disposes all reference counted objects.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes all reference counted objects.
        /// </summary>
        /// <param name="disposing"><c>true</c> if disposing; <c>false</c> otherwise.</param>
        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                // Interrupt runs first so that a pending accept is released and IsInterrupted
                // turns true. Shutdown then stops the connections. The wait handles are closed
                // last, and the code that uses them reads them into locals and checks for null
                // first.
                Interrupt();
                Shutdown();

                EventWaitHandle interruptEvent = m_InterruptEvent;
                m_InterruptEvent = null;
                if (interruptEvent != null)
                {
                    interruptEvent.Close();
                    interruptEvent = null;
                }

                EventWaitHandle eventClientDisconnected = m_eventClientDisconnected;
                m_eventClientDisconnected = null;
                if (eventClientDisconnected != null)
                {
                    eventClientDisconnected.Close();
                    eventClientDisconnected = null;
                }
            }
        }

        /// <summary>
        /// Initialises the server.
        /// </summary>
        public void Initialise()
        {
            this.m_Listener = new TcpListener(m_Endpoint);
            this.m_Listener.Start();

            // Publishes the address the listener actually bound to. When the port is 0 (the
            // default), the operating system picks a free port, and LocalEndpoint only shows that
            // chosen port after Start has run.
            this.m_ServiceUriChangedEvent.Publish(new Uri("http://" + this.m_Listener.LocalEndpoint));
        }

        /// <summary>
        /// Waits until there is room for another client connection.
        /// </summary>
        /// <returns><c>True</c> if we are to continue operating; otherwise <c>False</c>.</returns>
        private Boolean WaitForConnectionSlot()
        {
            // When the cap of 10 is reached, the method blocks until OnClientDisconnected signals
            // that a slot has been freed.
            if (m_NetworkConnections.Count < MaxConnections)
            {
                return true;
            }

            // How odd - there isn't any room for another thread, wait until there is room.
            Log.Instance<NetworkClientConnectionManager>(this).Info("Waiting for an available slot");

            try
            {
                EventWaitHandle eventClientDisconnected = this.m_eventClientDisconnected;
                if (eventClientDisconnected != null)
                {
                    // This blocks with no timeout until a client disconnects or the server is
                    // interrupted.
                    EventWaitHandle interruptEvent = this.m_InterruptEvent;
                    if (interruptEvent == null || WaitHandle.WaitAny(new WaitHandle[] { eventClientDisconnected, interruptEvent }) != 0)
                    {
                        return false;
                    }
                    Log.Instance<NetworkClientConnectionManager>(this).Info("WaitOne completed - end");
                    return true;
                }

                Log.Instance<NetworkClientConnectionManager>(this).Error("Client disconnection event is not available");
            }
            catch (Exception e)
            {
                Log.Instance<NetworkClientConnectionManager>(this).Error(e.Message, e);
            }

            return false;
        }

        /// <summary>
        /// Processes the incoming connections and creates new worker threads for processing such connections.
        /// </summary>
        /// <param name="gnssManager">A <see cref="GNSSEngineManager"/> instance.</param>
        /// <param name="connection_id">An internal connection identifier.</param>
        /// <returns><c>True</c> if we are to continue operating; otherwise <c>False</c>.</returns>
        private Boolean ProcessConnections(GNSSEngineManager gnssManager, ref Int32 connection_id)
        {
            // Setup to accept inbound connections.
            NetworkClientConnection newClient = null;

            try
            {
                TcpListener listener = this.m_Listener;
                if (listener == null)
                {
                    throw new ArgumentNullException();
                }
                
                // Create a new client connection on a new thread.
                newClient = new NetworkClientConnection(gnssManager, connection_id);
                newClient.UserPermissionRequired += OnUserPermission;
                newClient.ConnectionClosed += OnClientDisconnected;
                // AcceptTcpClient blocks until a client connects or the listener is stopped. The
                // handlers are attached before Accept so that no permission request or close
                // raised by the connection is missed.
                newClient.Accept(listener.AcceptTcpClient());

                Log.Instance<NetworkClientConnectionManager>(this).Info("NetworkClientConnection connected");

                // Lock the thread figure out what to do.
                Boolean connectionQueued = false;
                lock (this.m_ConnectionsLock)
                {
                    // Shutdown sets the dictionary to null under the same lock. If it has already
                    // done so, the newly accepted client is not stored, and it is disposed below
                    // instead.
                    if (this.m_NetworkConnections != null)
                    {
                        this.m_NetworkConnections.Add(connection_id, newClient);
                        connectionQueued = true;
                    }
                }

                if (connectionQueued == true)
                {
                    // Let the consumer know that we have connected the client.
                    Log.Instance<NetworkClientConnectionManager>(this).InfoFormat("ClientConnectedEvent for {0}", connection_id);
                    m_ClientConnectedEvent.Publish(connection_id);

                    // Advance to the next connection identifier.
                    connection_id++;
                }
                else
                {
                    Log.Instance<NetworkClientConnectionManager>(this).DebugFormat("Failed to accept new connection {0}; cleaning up", connection_id);
                    newClient.Dispose();
                    newClient = null;
                }
            }
            catch (Exception e)
            {
                Log.Instance<NetworkClientConnectionManager>(this).ErrorFormat("Error cleaning up new connection: " + e.Message, connection_id, e);
                Log.Instance<NetworkClientConnectionManager>(this).DebugFormat("Failed to accept new connection {0}; cleaning up", connection_id);

                try
                {
                    if (newClient != null)
                    {
                        // The handlers are detached before Dispose so that closing the half-set-up
                        // connection does not call back into OnClientDisconnected or
                        // OnUserPermission.
                        newClient.ConnectionClosed -= OnClientDisconnected;
                        newClient.UserPermissionRequired -= OnUserPermission;
                        newClient.Dispose();
                        newClient = null;
                    }
                }
                catch (Exception ex)
                {
                    Log.Instance<NetworkClientConnectionManager>(this).ErrorFormat("Error cleaning up new connection: " + ex.Message, connection_id, ex);
                }

                // Any failure while accepting, including a stopped listener, ends
                // ManageConnections.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Raises the User permission event.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        private void OnUserPermission(Guid deviceId)
        {
            this.m_UserPermissionRequired.Publish(deviceId);
        }

        /// <summary>
        /// Raises the Client Disconnected event.
        /// </summary>
        /// <param name="connection">The <see cref="IClientConnection"/> that was closed.</param>
        private void OnClientDisconnected(IClientConnection connection)
        {
            // A null connection is reported with the identifier -1.
            Int32 connectionID = connection != null ? connection.ConnectionID : -1;

            try
            {
                lock (this.m_ConnectionsLock)
                {
                    if (m_NetworkConnections != null)
                    {
                        // After Shutdown the dictionary is null, so the removal is skipped. The
                        // connection is still disposed and the event is still raised.
                        this.m_NetworkConnections.Remove(connectionID);
                    }
                }

                connection.Dispose();
                connection = null;

                Log.Instance<NetworkClientConnectionManager>(this).InfoFormat("ClientDisconnectedEvent for {0}", connectionID);

                this.m_ClientDisconnectedEvent.Publish(connectionID);

                EventWaitHandle eventClientDisconnected = this.m_eventClientDisconnected;
                if (eventClientDisconnected != null)
                {
                    // This frees one waiter blocked in WaitForConnectionSlot because the
                    // connection cap was reached.
                    eventClientDisconnected.Set();
                }
            }
            catch (Exception ex)
            {
                Log.Instance<NetworkClientConnectionManager>(this).ErrorFormat("Error cleaning up new connection: " + ex.Message, connectionID, ex);
            }
        }

        /// <summary>
        /// Shutdowns the server.
        /// </summary>
        private void Shutdown()
        {
            // Holds the identifier of the connection currently being stopped, for the event and
            // the error log.
            Int32 connectionID = -1;

            // Shutdown the listener.
            try
            {
                TcpListener listener = this.m_Listener;
                this.m_Listener = null;

                if (listener != null)
                {
                    listener.Stop();
                    listener = null;
                }
            }
            catch (Exception e)
            {
                Log.Instance<NetworkClientConnectionManager>(this).Error(e.Message, e);
            }

            // Try to be a nice guy and tell the remaining threads to shut down.
            Dictionary<Int32, IClientConnection> networkConnections = null;
            Boolean lockTaken = false;
            try
            {
                // The dictionary is taken out and replaced with null while holding the lock. The
                // connections are then stopped outside the lock, so a callback that needs the lock
                // cannot block the stop. From this point, ProcessConnections and
                // OnClientDisconnected both see null and do not touch the collection.
                Monitor.Enter(this.m_ConnectionsLock, ref lockTaken);

                networkConnections = m_NetworkConnections;
                m_NetworkConnections = null;
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.m_ConnectionsLock);
                }
            }

            // Null here means a previous Shutdown has already taken the connections, so a second
            // call, such as one from Dispose after ManageConnections, does nothing more.
            if (networkConnections == null)
            {
                return;
            }

            foreach (KeyValuePair<Int32, IClientConnection> kvp in networkConnections)
            {
                if (kvp.Value != null)
                {
                    connectionID = kvp.Value.ConnectionID;
                }

                try
                {
                    // The close handler is detached before Stop. That way the disconnected event
                    // is raised exactly once for each connection, by the Publish call below, and
                    // not a second time through OnClientDisconnected.
                    kvp.Value.ConnectionClosed -= OnClientDisconnected;
                    kvp.Value.Stop();
                    m_ClientDisconnectedEvent.Publish(connectionID);
                }
                catch (Exception e)
                {
                    Log.Instance<NetworkClientConnectionManager>(this).ErrorFormat("Error cleaning up new connection: " + e.Message, connectionID, e);
                }
            }

            networkConnections.Clear();
        }
        #endregion
    }
}
