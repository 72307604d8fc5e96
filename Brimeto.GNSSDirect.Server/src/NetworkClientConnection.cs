using System;
using System.Net.Sockets;
using Brimeto.GalneNix.Connections;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Connections;
using Brimeto.GalneNix.Connections.Network;

namespace Brimeto.GNSSDirect.Server
{
    public class NetworkClientConnection : ClientConnection
    {
        /// <param name="gnssEngineManager"></param>
        /// <param name="connectionID"></param>
        public NetworkClientConnection(GNSSEngineManager gnssEngineManager, int connectionID)
            : base(gnssEngineManager, connectionID)
        {
        }

        /// <summary>
        /// Accepts the given TcpClient as a new client and starts it.
        /// </summary>
        /// <param name="socket">TcpClient.</param>
        public void Accept(TcpClient socket)
        {
            try
            {
                // Bind nw connection to the tcp connection accepted,
                NetworkConnection nwC = new NetworkConnection("GNSS-DIRECT SERVER");

                // Accept the socket and start asynchronous data framing
                nwC.Accept(socket);

                // If Accept throws, Start never runs and the exception is only logged; no
                // ConnectionClosed event is raised.
                Start(nwC);

            }
            catch (Exception ex)
            {
                Log.Instance<NetworkClientConnection>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// The connection is captured before the base class clears it, then disposed after it has
        /// been closed and the ConnectionClosed event has been published.
        /// </summary>
        protected override void CloseClient()
        {
            var c = this.Connection;
            base.CloseClient();

            try
            {
                if (c != null)
                {
                    c.Dispose();
                    c = null;
                }
            }
            catch (Exception ex)
            {
                Log.Instance<NetworkClientConnection>(this).Error(ex.Message, ex);
            }
        }
    }
}
