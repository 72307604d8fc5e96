/*
 * Turns one client's byte-level connection into packet handling for the server. Start subscribes
 * to the connection's events and opens it. Each received byte goes through a PacketFramer, and
 * each complete packet goes to a packet data handler chosen from the first packet's version.
 * Outgoing data is sent as numbered transactions, and a shared ManualResetEvent lets a sender
 * block until a transaction ends. An idle connection starts a one-shot ping timer, and when that
 * timer fires the client is pinged and a close timer starts, which a ping response cancels and
 * which otherwise closes the client. CloseClient, reached from Stop, Dispose, timer expiry or
 * connection and handler events, tears everything down under syncRoot, then closes the connection
 * and raises ConnectionClosed.
 */
using System;
using System.Threading;

using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Connections;
using Brimeto.GalneNix.Connections;

namespace Brimeto.GNSSDirect.Server
{
    /// <summary>
    /// The lifecycle is: construct, then Start with a connection, then Send as needed, then Stop or
    /// Dispose. Before Start, Connection is null and Send does nothing.
    /// </summary>
    public class ClientConnection : IClientConnection, IDisposable
    {
        #region Fields

        /// <summary>
        /// Due time in milliseconds (10 s) for the one-shot ping timer that starts when the
        /// connection reports idle.
        /// </summary>
        private const long sendPingRequestExpirationInterval = 10000L;
        /// <summary>
        /// Due time in milliseconds (10 s) the client has to answer a ping. With the ping interval,
        /// a client that goes idle at t=0 and never answers is pinged at about 10 s and closed at
        /// about 20 s.
        /// </summary>
        private const long closeClientExpirationInterval = 10000L;

        /// <summary>
        /// Placeholder until the constructor stores the caller's id. It is exposed through
        /// ConnectionID and tags every log line here.
        /// </summary>
        private int connectionID = -1;
        #endregion

        #region Fields

        /// <summary>
        /// Passed to the packet data handler factory when the first complete packet arrives.
        /// </summary>
        private GNSSEngineManager gnssEngineManager;
        /// <summary>
        /// Non-null only while an idle countdown is pending. StartClientTimer treats non-null as
        /// already running, and StopClientTimer nulls it before disposing.
        /// </summary>
        private System.Threading.Timer sendPingRequestTimer;
        /// <summary>
        /// Non-null only while a ping awaits its answer. It is read and replaced under
        /// syncRootCloseTimer; StartCloseClientTimer is only called with that lock held.
        /// </summary>
        private System.Threading.Timer closeClientTimer;

        /// <summary>
        /// Both timer callbacks take this lock, so they never run their checks at the same time,
        /// and it guards closeClientTimer.
        /// </summary>
        private object syncRootCloseTimer = new object();
        /// <summary>
        /// Held by CloseClient while it detaches Connection, the handler and the event, so a second
        /// concurrent close finds Connection already null.
        /// </summary>
        private object syncRoot = new object();

        /// <summary>
        /// Shared by every transaction. Send resets it, the end of any transaction sets it, and
        /// CloseClient sets it before closing it so a blocked sender wakes.
        /// </summary>
        private System.Threading.EventWaitHandle transactionEndedEvent = null;

        /// <summary>
        /// Builds packets from received bytes. It is cleared on close, so readers copy it to a
        /// local first.
        /// </summary>
        private PacketFramer packetFramer;
        /// <summary>
        /// Created lazily from the first complete packet. It is null until then and again after
        /// close.
        /// </summary>
        private IPacketDataHandler packetDataHandler = null;

        /// <summary>
        /// Incremented before each send, so the first transaction gets ID 0.
        /// </summary>
        private int transactionID = -1;

        #endregion

        #region Events

        /// <summary>
        /// Event raised when the packet data handler requires a user permission.
        /// </summary>
        public event ProtectedEventHandler<Guid> UserPermissionRequired;

        /// <summary>
        /// Event raised when the client connection has been closed.
        /// </summary>
        public event ProtectedEventHandler<IClientConnection> ConnectionClosed;

        #endregion

        #region Properties

        /// <summary>
        /// Set once by the constructor through the private setter.
        /// </summary>
        public int ConnectionID
        {
            get { return this.connectionID; }
            private set { this.connectionID = value; }
        }

        /// <summary>
        /// Protected so derived classes can reach the connection. It is null before Start and after
        /// CloseClient has detached it.
        /// </summary>
        protected IConnection Connection { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructs a new client connection with the given connection id.
        /// </summary>
        public ClientConnection(GNSSEngineManager gnssEngineManager, int connectionID)
        {
            // Nothing else is set up here; the event, the framer and the connection handlers come
            // in Start.
            this.gnssEngineManager = gnssEngineManager;
            this.ConnectionID = connectionID;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Starts asynchronously accepting packets from the remote client.
        /// </summary>
        public void Start(IConnection connection)
        {
            // Any failure here is logged and not rethrown, so the caller of Start is not told.
            try
            {
                Log.Instance<ClientConnection>(this).Trace($"Starting");

                // Created unsignalled, so a Send that waits blocks until some transaction ends.
                this.transactionEndedEvent = new System.Threading.ManualResetEvent(false);
                this.packetFramer = new PacketFramer();

                connection.Settings = new ConnectionSettings(10000);
                // All six handlers are attached before Open, so events raised while opening are
                // not missed. CloseClient detaches the same six.
                connection.DataReceived += this.Connection_DataReceived;
                connection.TransactionCompleted += this.Connection_TransactionCompleted;
                connection.TransactionFailed += this.Connection_TransactionFailed;
                connection.StatusChanged += this.Connection_StatusChanged;
                connection.Closed += this.Connection_Closed;
                connection.EndOfConnection += this.Connection_EndOfConnection;

                // Stored before Open, so a handler fired during Open, such as a close, finds the
                // connection to tear down.
                this.Connection = connection;

                connection.Open();
            }
            catch (Exception ex)
            {
                Log.Instance<ClientConnection>(this).ErrorFormat("#{0} - " + ex.Message, this.ConnectionID, ex);
            }
        }

        /// <summary>
        /// Uses the full teardown path. Calling it again after a close finds Connection null, so it
        /// skips closing the connection and raising ConnectionClosed.
        /// </summary>
        public void Stop()
        {
            CloseClient();
        }

        /// <summary>
        /// Enqueues a data packed to the packet queue for this client. Sends as soon as
        /// possible.
        /// </summary>
        /// <param name="packetData">Data to enqueue.</param>
        public void Send(byte[] packetData)
        {
            // Queues the data without waiting for the transaction to end.
            Send(packetData, false);
        }

        /// <summary>
        /// Enqueues a data packed to the packet queue for this client. Sends as soon as
        /// possible.
        /// </summary>
        /// <param name="packetData">Data to enqueue.</param>
        public void Send(byte[] packetData, bool waitUntilSent)
        {
            try
            {
                // With no connection (before Start or after close) or with null data, nothing is
                // sent and no transaction ID is used.
                if (this.Connection != null &&
                    packetData != null)
                {
                    // Each send wraps its data in its own transaction; for example, the third send
                    // after Start gets ID 2.
                    Transaction tr = new Transaction(++this.transactionID);
                    tr.Enqueue(packetData);
                    Log.Instance<ClientConnection>(this).Trace($"ConnectionId #{this.ConnectionID} : transObj.Id #{tr.ID} Queued data");

                    // The reset happens before SendData, so a completion that arrives on another
                    // thread right after sending still leaves the event set for the wait below.
                    this.transactionEndedEvent?.Reset();
                    Log.Instance<ClientConnection>(this).Trace($"ConnectionId #{this.ConnectionID} : transObj.Id #{tr.ID} Send request");
                    this.Connection.SendData(tr);
                    if (waitUntilSent == true)
                    {
                        Log.Instance<ClientConnection>(this).Trace($"ConnectionId #{this.ConnectionID} : transObj.Id #{tr.ID} ResetEvent Wait");
                        // Waits with no timeout. It returns when Connection_TransactionCompleted,
                        // Connection_TransactionFailed or CloseClient sets the event, and it is
                        // skipped once a close has cleared the event.
                        this.transactionEndedEvent?.WaitOne();
                    }
                    Log.Instance<ClientConnection>(this).Trace($"ConnectionId #{this.ConnectionID} : transObj.Id #{tr.ID} ResetEvent Sent");
                }
            }
            catch (Exception ex)
            {
                Log.Instance<ClientConnection>(this).ErrorFormat("#{0} - " + ex.Message, this.ConnectionID, ex);
            }
        }

        /// <summary>
        /// Disposes of the current instance, using the managed and unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Runs the same teardown as Stop through Dispose(true).
            Log.Instance<ClientConnection>(this).Trace($"Disposing #{this.ConnectionID}");
            Dispose(true);
            // Finalization is not required, as the resources have been released here.
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes the client connection, triggering the various clean-up actions and events.
        /// </summary>
        protected virtual void CloseClient()
        {
            // Every failure is caught and logged, so callers such as the timer callbacks and
            // connection event handlers never get an exception from here.
            try
            {
                Log.Instance<ClientConnection>(this).Trace($"#{this.ConnectionID}");

                // Carries the detached connection out of the locked section so it can be closed
                // after the lock is released.
                IConnection c = null;
                var wasLocked = false;
                object syncLock = this.syncRoot;

                try
                {
                    // Entered with the wasLocked flag, so the finally only calls Exit if the lock
                    // was actually taken.
                    System.Threading.Monitor.Enter(syncLock, ref wasLocked);

                    // Atomically clear the current connection.
                    c = this.Connection;
                    // Whichever call clears Connection first does the close. A concurrent or later
                    // call gets null, so ConnectionClosed is raised at most once.
                    this.Connection = null;

                    try
                    {
                        // StopCloseClientTimer takes syncRootCloseTimer while syncRoot is held.
                        // CloseClientExpired releases syncRootCloseTimer before it calls
                        // CloseClient.
                        this.StopClientTimer();
                        this.StopCloseClientTimer();

                        var dh = this.packetDataHandler;
                        this.packetDataHandler = null;

                        if (dh != null)
                        {
                            // The handler's three subscriptions are removed before Dispose, so it
                            // can no longer call back into this instance through them.
                            dh.ClientClosed -= this.Connection_Closed;
                            dh.UserPermissionRequired -= this.DataHandler_UserPermissionRequired;
                            dh.PingResponseReceived -= this.DataHandler_ResponseReceived;
                            dh.Dispose();
                            dh = null;
                        }

                        // Once these are detached, events the connection raises from here on,
                        // including during Close below, no longer reach this instance.
                        if (c != null)
                        {
                            c.EndOfConnection -= this.Connection_EndOfConnection;
                            c.Closed -= this.Connection_Closed;
                            c.StatusChanged -= this.Connection_StatusChanged;
                            c.TransactionFailed -= this.Connection_TransactionFailed;
                            c.TransactionCompleted -= this.Connection_TransactionCompleted;
                            c.DataReceived -= this.Connection_DataReceived;
                        }

                        // The field is cleared first so later Sends skip waiting. The event is set
                        // before it is closed, so a Send already blocked in WaitOne returns.
                        var transactionEvent = this.transactionEndedEvent;
                        this.transactionEndedEvent = null;
                        if (transactionEvent != null)
                        {
                            transactionEvent.Set();
                            transactionEvent.Close();
                            transactionEvent = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Instance<ClientConnection>(this).ErrorFormat("#{0} - " + ex.Message, this.ConnectionID, ex);
                    }

                    // Runs outside the inner try, so the framer is released even if the cleanup
                    // above threw.
                    PacketFramer pF = this.packetFramer;
                    this.packetFramer = null;
                    pF = Helpers.Dispose(pF);
                }
                finally
                {
                    if (wasLocked == true)
                    {
                        System.Threading.Monitor.Exit(syncLock);
                    }
                }

                // Closed after syncRoot is released: Close waits for the reader thread, whose
                // end-of-connection handler may be waiting for syncRoot in CloseClient.
                try
                {
                    // Published only after Close returns, so subscribers see a connection that is
                    // already closed.
                    if (c != null)
                    {
                        c.Close();
                        c = null;
                        ConnectionClosed.Publish(this);
                    }
                }
                catch (Exception ex)
                {
                    Log.Instance<ClientConnection>(this).ErrorFormat("#{0} - " + ex.Message, this.ConnectionID, ex);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<ClientConnection>(this).ErrorFormat("#{0} - " + ex.Message, this.ConnectionID, ex);
            }
        }

        /// <summary>
        /// Raised by the packet data handler when a ping response is received.
        /// </summary>
        private void DataHandler_ResponseReceived()
        {
            // A ping answer cancels the pending close. The ping timer was already stopped when the
            // close timer started, so nothing restarts until the connection reports idle again.
            StopCloseClientTimer();
        }
        /// <summary>
        /// Raised by the packet data handler when a user permission is required.
        /// </summary>
        /// <param name="userID"></param>
        private void DataHandler_UserPermissionRequired(Guid userID)
        {
            // Forwards the handler's user id unchanged to this instance's subscribers.
            this.UserPermissionRequired.Publish(userID);
        }

        /// <summary>
        /// Handles the expiration of the close client timer.
        /// </summary>
        /// <param name="source">Expriing closeClientTimer.</param>
        private void CloseClientExpired(object source)
        {
            try
            {
                Log.Instance<ClientConnection>(this).Trace($"#{this.ConnectionID} - Client Timer expired");

                var wasLocked = false;
                var closeClient = false;
                object syncLock = this.syncRootCloseTimer;

                try
                {
                    System.Threading.Monitor.Enter(syncLock, ref wasLocked);

                    // A callback queued before the timer was disposed can still run. A null field
                    // shows the countdown was cancelled, for example by a ping answer.
                    if (this.closeClientTimer == null)
                    {
                        Log.Instance<ClientConnection>(this).Debug($"#{this.ConnectionID} - closeClientTimer is null.. Getting out!");
                        return;
                    }

                    // The timer is stopped before CloseClient runs. CloseClient is called only
                    // after syncRootCloseTimer is released, so the locks are never taken in
                    // opposite order.
                    this.StopCloseClientTimer();

                    // Connection is null once CloseClient has run, so there is nothing left to
                    // close.
                    if (this.Connection == null)
                    {
                        return;
                    }

                    // No ping response received in time, hence closing the client.
                    Log.Instance<ClientConnection>(this).ErrorFormat("#{0} - No ping response received, closing client", this.ConnectionID);

                    closeClient = true;
                }
                finally
                {
                    if (wasLocked == true)
                    {
                        System.Threading.Monitor.Exit(syncLock);
                    }
                }

                if (closeClient == true)
                {
                    this.CloseClient();
                }
            }

            catch (Exception ex)
            {
                Log.Instance<ClientConnection>(this).ErrorFormat("#{0} - " + ex.Message, this.ConnectionID, ex);
            }
        }
        /// <summary>
        /// Handles the expiration of the send ping request timer.
        /// </summary>
        /// <param name="source">Expriing sendPingRequestTimer.</param>
        private void SendPingRequestExpired(object source)
        {
            try
            {
                Log.Instance<ClientConnection>(this).Trace($"#{this.ConnectionID} - Send Ping timer expired");

                var wasLocked = false;
                object syncLock = this.syncRootCloseTimer;

                try
                {
                    System.Threading.Monitor.Enter(syncLock, ref wasLocked);

                    // A pending close timer means a ping is already out and unanswered. This
                    // countdown is dropped rather than sending a second ping or restarting the
                    // close countdown.
                    if (this.closeClientTimer != null)
                    {
                        this.StopClientTimer();
                        return;
                    }

                    // The timer was already stopped, for example because data was received after
                    // the callback was queued.
                    if (this.sendPingRequestTimer == null)
                    {
                        Log.Instance<ClientConnection>(this).Debug($"#{this.ConnectionID} - sendPingRequestTimer is null.. Getting out!");
                        return;
                    }

                    // After a close there is no client to ping, so the countdown is just dropped.
                    if (this.Connection == null)
                    {
                        this.StopClientTimer();
                        return;
                    }
                    else
                    {
                        Log.Instance<ClientConnection>(this).Debug($"#{this.ConnectionID} - Sending ping in the Request close client timer");
                        // Send Ping, to make sure that the the client has been properly disconnected.
                        this.PingClient();
                    }

                    // The close countdown starts even if no ping went out because no handler
                    // exists yet. Only the handler can report an answer, so such a client is
                    // closed when this timer expires.
                    this.StartCloseClientTimer();
                    // The one-shot ping timer is stopped and nulled, so the next idle report can
                    // start a new countdown.
                    this.StopClientTimer();
                }
                finally
                {
                    if (wasLocked == true)
                    {
                        System.Threading.Monitor.Exit(syncLock);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Instance<ClientConnection>(this).ErrorFormat("#{0} - " + ex.Message, this.ConnectionID, ex);
            }
        }

        /// <summary>
        /// Sends a ping request to the client.
        /// </summary>
        private void PingClient()
        {
            try
            {
                var packetDataHandler = this.packetDataHandler;

                // A handler exists only after the first complete packet; before that, no ping is
                // sent.
                if (packetDataHandler != null)
                {
                    Log.Instance<ClientConnection>(this).TraceFormat("#{0} - Sending ping data", this.ConnectionID);
                    this.packetDataHandler.SendPing();
                }
                else
                {
                    Log.Instance<ClientConnection>(this).TraceFormat("#{0} - Packet data handler does not exist, hence not sending Ping", this.ConnectionID);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<ClientConnection>(this).ErrorFormat("#{0} - " + ex.Message, this.ConnectionID, ex);
            }
        }
        /// <summary>
        /// Starts the send ping timer when the connection becomes idle.
        /// </summary>
        /// <param name="status"></param>
        private void Connection_StatusChanged(ConnectionStatus status)
        {
            try
            {
                Log.Instance<ClientConnection>(this).Trace($"#{this.ConnectionID}");

                // Only the Idle status starts a countdown. Other statuses leave a running
                // countdown alone.
                if (status.IdleStatus != IdleStatus.Idle)
                {
                    return;
                }

                // Start Send ping request timer
                this.StartClientTimer();
            }
            catch (Exception ex)
            {
                Log.Instance<ClientConnection>(this).ErrorFormat("#{0} - " + ex.Message, this.ConnectionID, ex);
            }
        }

        /// <summary>
        /// Closes the client connection.
        /// </summary>
        private void Connection_Closed()
        {
            try
            {
                Log.Instance<ClientConnection>(this).Trace($"#{this.ConnectionID}");
                // Also subscribed to the handler's ClientClosed event, so the handler can close
                // this client this way.
                CloseClient();
            }
            catch (Exception ex)
            {
                Log.Instance<ClientConnection>(this).ErrorFormat("#{0} - " + ex.Message, this.ConnectionID, ex);
            }
        }
        /// <summary>
        /// The flag is not read; any end-of-connection report closes the client.
        /// </summary>
        private void Connection_EndOfConnection(bool isEndOfConnection)
        {
            CloseClient();
        }

        /// <summary>
        /// Reads packets from the connection.
        /// </summary>
        /// <param name="data">Received data.</param>
        private void Connection_DataReceived(byte data)
        {
            try
            {
                // Any received byte cancels a pending idle ping countdown. It does not cancel a
                // close timer that is already running; only a ping answer does that.
                this.StopClientTimer();
                byte[] appData = null;
                ushort packetID = 0;
                byte packetVersion = 0;
                // Local copy, so a framer cleared by a concurrent close is seen as null and the
                // byte is dropped.
                PacketFramer pF = this.packetFramer;

                // When ReadPacket returns true, it has filled in the packet ID, version and
                // payload, which go to the handler. Otherwise the byte is only taken in by the
                // framer.
                if (pF != null &&
                    pF.ReadPacket(data, ref packetID, ref packetVersion, ref appData) == true)
                {
                    this.HandleIncomingPacket(packetID, packetVersion, appData);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<ClientConnection>(this).ErrorFormat("#{0} - " + ex.Message, this.ConnectionID, ex);
            }
        }

        private void Connection_TransactionCompleted(int transID)
        {
            try
            {
                Log.Instance<ClientConnection>(this).TraceFormat("#{0}", this.ConnectionID);
                Log.Instance<ClientConnection>(this).TraceFormat("ConnectionId #{0} : Completed transObj.Id #{1}", this.ConnectionID, transID);
                // The event is not tied to transID, so the end of whichever transaction finishes
                // first releases a waiting Send.
                this.transactionEndedEvent?.Set();
            }
            catch (Exception ex)
            {
                Log.Instance<ClientConnection>(this).ErrorFormat("#{0} - " + ex.Message, this.ConnectionID, ex);
            }
        }
        private void Connection_TransactionFailed(int transID)
        {
            try
            {
                Log.Instance<ClientConnection>(this).TraceFormat("#{0}", this.ConnectionID);
                Log.Instance<ClientConnection>(this).TraceFormat("ConnectionId #{0} : TransFailed! transObj.Id #{1}", this.ConnectionID, transID);
                // A failed transaction releases a waiting Send just as a completed one does. The
                // waiting caller gets no indication of which happened.
                this.transactionEndedEvent?.Set();
            }
            catch (Exception ex)
            {
                Log.Instance<ClientConnection>(this).ErrorFormat("#{0} - " + ex.Message, this.ConnectionID, ex);
            }
        }

        /// <summary>
        /// The first packet's version picks the handler through the factory, and that handler serves
        /// the rest of the connection. If the factory returns null, creation is retried on the next
        /// packet.
        /// </summary>
        private void HandleIncomingPacket(ushort packetID, byte packetVersion, byte[] packetData)
        {
            try
            {
                if (this.packetDataHandler == null)
                {
                    this.packetDataHandler = PacketDataHandlerFactory.Create(packetVersion, this, gnssEngineManager);

                    if (this.packetDataHandler != null)
                    {
                        this.packetDataHandler.PingResponseReceived += this.DataHandler_ResponseReceived;
                        this.packetDataHandler.UserPermissionRequired += this.DataHandler_UserPermissionRequired;
                        // Wiring ClientClosed to Connection_Closed lets the handler close this
                        // client. CloseClient removes all three of these subscriptions.
                        this.packetDataHandler.ClientClosed += this.Connection_Closed;
                    }
                }

                if (this.packetDataHandler != null)
                {
                    // If the factory returned no handler, this packet is dropped.
                    this.packetDataHandler.HandlePacketData(packetID, packetVersion, packetData);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<ClientConnection>(this).ErrorFormat("#{0} - " + ex.Message, this.ConnectionID, ex);
            }
        }

        /// <summary>
        /// Start send ping timer
        /// </summary>
        private void StartClientTimer()
        {
            try
            {
                // An existing timer means a countdown is already running, so repeated idle reports
                // do not push the 10 s deadline back.
                var cT = this.sendPingRequestTimer;
                if (cT != null)
                {
                    return;
                }

                Log.Instance<ClientConnection>(this).TraceFormat("#{0} - Starting Client Timer!", this.ConnectionID);
                // A period of Timeout.Infinite makes it fire once, after
                // sendPingRequestExpirationInterval.
                this.sendPingRequestTimer = new System.Threading.Timer(this.SendPingRequestExpired,
                                                                       null,
                                                                       sendPingRequestExpirationInterval,
                                                                       Timeout.Infinite);
            }
            catch (Exception ex)
            {
                Log.Instance<ClientConnection>(this).ErrorFormat("#{0} - " + ex.Message, this.ConnectionID, ex);
            }
        }
        /// <summary>
        /// Stop Client Timer
        /// </summary>
        private void StopClientTimer()
        {
            try
            {
                // The field is cleared before disposing, so an expiry callback that is already
                // queued sees null and returns.
                var cT = this.sendPingRequestTimer;
                this.sendPingRequestTimer = null;
                if (cT != null)
                {
                    Log.Instance<ClientConnection>(this).TraceFormat("#{0} - Stopping Client Timer!", this.ConnectionID);
                    cT.Dispose();
                    cT = null;
                }
            }
            catch (Exception ex)
            {
                Log.Instance<ClientConnection>(this).ErrorFormat("#{0} - " + ex.Message, this.ConnectionID, ex);
            }
        }

        /// <summary>
        /// Start CloseClient timer
        /// </summary>
        private void StartCloseClientTimer()
        {
            try
            {
                Log.Instance<ClientConnection>(this).Trace($"#{this.ConnectionID}");

                // A close countdown that is already running is left as it is.
                if (this.closeClientTimer != null)
                {
                    return;
                }

                // Fires CloseClientExpired once, after closeClientExpirationInterval.
                this.closeClientTimer = new System.Threading.Timer(this.CloseClientExpired,
                                                                   null,
                                                                   closeClientExpirationInterval,
                                                                   Timeout.Infinite);
            }
            catch (Exception ex)
            {
                Log.Instance<ClientConnection>(this).ErrorFormat("#{0} - " + ex.Message, this.ConnectionID, ex);
            }
        }
        /// <summary>
        /// Stop Close Client Timer.
        /// </summary>
        private void StopCloseClientTimer()
        {
            try
            {
                var wasLocked = false;
                object syncLock = this.syncRootCloseTimer;

                try
                {
                    // Monitor is reentrant, so the call from CloseClientExpired, which already
                    // holds this lock, does not block.
                    System.Threading.Monitor.Enter(syncLock, ref wasLocked);

                    var cT = this.closeClientTimer;
                    this.closeClientTimer = null;
                    if (cT != null)
                    {
                        Log.Instance<ClientConnection>(this).Trace($"#{this.ConnectionID} - Stopping close client timer");
                        cT.Dispose();
                        cT = null;
                    }
                }
                finally
                {
                    if (wasLocked == true)
                    {
                        System.Threading.Monitor.Exit(syncLock);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Instance<ClientConnection>(this).ErrorFormat("#{0} - " + ex.Message, this.ConnectionID, ex);
            }
        }

        #region IDisposable Support
        /// <summary>
        /// Only a call with disposing true closes the client; a call with false does nothing beyond
        /// logging.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                Log.Instance<ClientConnection>(this).TraceFormat("Disposing #{0}", this.ConnectionID);
                if (disposing == true)
                {
                    // Close the underlying connection, ensuring whole object graph is released.
                    CloseClient();
                }
            }
            catch (Exception ex)
            {
                Log.Instance<ClientConnection>(this).ErrorFormat("#{0} - " + ex.Message, this.ConnectionID, ex);
            }
        }

        #endregion

        #endregion
    }
}
