/*
 * Runs a NetworkClientConnectionManager on a dedicated thread so the GNSS engine is served to
 * network clients, and re-raises the manager's URI, connect, disconnect and permission events as
 * its own. Start builds and wires a manager, stores it and the thread in fields, then starts
 * RunSharedServices. That method calls ManageConnections and, when restartServer is set, replaces
 * the manager after each return whose reason is not ByRequest. Stop clears and disposes the
 * current manager, then joins the thread; Dispose just calls Stop.
 */
using System;
using System.Threading;
using Brimeto.GalneNix.Core;
using Log = Brimeto.GalneNix.Core.Log;

namespace Brimeto.GNSSDirect.Server
{
    /// <summary>
    /// Provides a ShareableService host that publishes the GNSS engine to network clients.
    /// </summary>
    public class ShareableAPIHost : IDisposable
    {
        public event ProtectedEventHandler<Uri> ServiceUriChanged;
        public event ProtectedEventHandler<int> ClientConnected;
        public event ProtectedEventHandler<Guid> UserPermissionRequired;
        public event ProtectedEventHandler<int> ClientDisconnected;

        private GNSSEngineManager engineManager;
        private NetworkClientConnectionManager connectionManager;
        private Thread serviceThread;

        /// <summary>
        /// When false, the service thread ends after the first ManageConnections call returns,
        /// whatever the reason.
        /// </summary>
        private bool restartServer;
        private Uri serviceUri;

        public Uri ServiceUri
        {
            get { return serviceUri; }
            private set { serviceUri = value; }
        }

        public ShareableAPIHost(GNSSEngineManager engineManager, bool restartServer)
        {
            this.engineManager = engineManager;
            this.restartServer = restartServer;
            // Stays null until the manager reports a service URI.
            ServiceUri = null;
        }

        private void AttachConnectionListeners(NetworkClientConnectionManager manager)
        {
            manager.ServiceUriChanged += manager_ServiceUriChanged;
            manager.ClientConnected += manager_ClientConnected;
            manager.ClientDisconnected += manager_ClientDisconnected;
            manager.UserPermissionRequired += manager_UserPermissionRequired;
        }

        private void DetachConnectionListeners(NetworkClientConnectionManager manager)
        {
            // Unsubscribes the four handlers that AttachConnectionListeners added, in reverse
            // order.
            manager.UserPermissionRequired -= manager_UserPermissionRequired;
            manager.ClientDisconnected -= manager_ClientDisconnected;
            manager.ClientConnected -= manager_ClientConnected;
            manager.ServiceUriChanged -= manager_ServiceUriChanged;
        }

        void manager_ServiceUriChanged(Uri eventData)
        {
            // Cached before publishing so handlers that read ServiceUri see the new value.
            ServiceUri = eventData;
            ServiceUriChanged.Publish(eventData);
        }

        void manager_UserPermissionRequired(Guid eventData)
        {
            UserPermissionRequired.Publish(eventData);
        }

        void manager_ClientConnected(int eventData)
        {
            ClientConnected.Publish(eventData);
        }

        void manager_ClientDisconnected(int eventData)
        {
            ClientDisconnected.Publish(eventData);
        }

        public void Start()
        {
            // connectionManager doubles as the running flag: Stop and a failed Start reset it to
            // null, which lets Start run again.
            if (connectionManager != null) throw new InvalidOperationException("Shareable services already running");

            NetworkClientConnectionManager newConnectionManager = new NetworkClientConnectionManager();

            AttachConnectionListeners(newConnectionManager);

            try
            {
                Thread svcThread = new Thread(RunSharedServices) { Name = "SharedServices" };
                // Both fields are set before the thread starts, because RunSharedServices reads
                // connectionManager as soon as it runs.
                serviceThread = svcThread;
                connectionManager = newConnectionManager;

                svcThread.Start();
            }
            catch (Exception ex)
            {
                // A failure to create or start the thread is logged, not rethrown; the fields are
                // cleared and the new manager is torn down so Start can be retried.
                Log.Instance<ShareableAPIHost>(this).Error(ex.Message, ex);
                connectionManager = null;
                serviceThread = null;
                DisposeOfConnectionManager(newConnectionManager);
            }
        }

        public void Stop()
        {
            // The manager is interrupted and disposed first; Join then blocks until
            // RunSharedServices returns.
            StopConnectionManager();

            Thread localThread = serviceThread;
            serviceThread = null;
            if (localThread != null)
            {
                localThread.Join();
                localThread = null;
            }
        }

        private void StopConnectionManager()
        {
            NetworkClientConnectionManager currentConnectionManager = connectionManager;

            // Cleared before disposal so the Start guard sees no running manager.
            connectionManager = null;

            DisposeOfConnectionManager(currentConnectionManager);
        }

        private void DisposeOfConnectionManager(NetworkClientConnectionManager currentConnectionManager)
        {
            if (currentConnectionManager == null)
            {
                return;
            }

            // Listeners come off first, so events raised while the manager is interrupted or
            // disposed are not relayed.
            DetachConnectionListeners(currentConnectionManager);
            currentConnectionManager.Interrupt();
            currentConnectionManager.Dispose();
            currentConnectionManager = null;
        }

        private void RunSharedServices()
        {
            NetworkClientConnectionManager.ServerShutdownReason reason = NetworkClientConnectionManager.ServerShutdownReason.None;
            // Loops until ManageConnections reports ByRequest; any other reason rebuilds the manager
            // when restarting is enabled.
            while (reason != NetworkClientConnectionManager.ServerShutdownReason.ByRequest)
            {
                // Field values are read into locals once per pass, so each pass works with the
                // manager that was current when it began.
                NetworkClientConnectionManager myManager = this.connectionManager;
                GNSSEngineManager myEngine = this.engineManager;
                myManager.ManageConnections(myEngine, out reason);

                if (!restartServer) return;
                // ByRequest ends the loop through the while condition.
                if (reason == NetworkClientConnectionManager.ServerShutdownReason.ByRequest) continue;

                Log.Instance<ShareableAPIHost>(this).Info("Restarting the shareable server...");
                // Disposes the finished manager; the replacement gets its listeners before it is
                // stored for the next pass.
                StopConnectionManager();
                NetworkClientConnectionManager newManager = new NetworkClientConnectionManager();
                AttachConnectionListeners(newManager);
                this.connectionManager = newManager;
            }
        }

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Called with false it does nothing; no finalizer calls it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stop();
            }
        }
        #endregion
    }
}
