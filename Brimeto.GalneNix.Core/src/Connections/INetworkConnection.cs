using System;
using System.Net;
using System.Net.Sockets;

namespace Brimeto.GalneNix.Core.Connections
{
    /// <summary>
    /// An interface that represents a network connection.
    /// </summary>
    public interface INetworkConnection : IDisposable, IConnection
    {
        /// <summary>
        /// 'true' if this connection is connected a remote.  This implies that the connection is also open.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Accept a network connection.
        /// </summary>
        /// <returns>'true' if the connection was successfully created. 'false' otherwise.</returns>
        bool Accept(TcpClient client);
        /// <summary>
        /// Connect using this instance's settings 
        /// </summary>
        /// <returns>'true' if the connection was successfully created. 'false' otherwise.</returns>
        bool Connect();
        /// <summary>
        /// Connect to a specific point, overriding any existing configuration
        /// </summary>
        /// <param name="address">The IP address to connect to.</param>
        /// <param name="port">The port number to connect to.</param>
        /// <returns>'true' if the connection was successfully created. 'false' otherwise.</returns>
        bool Connect(IPAddress address, int port);
        /// <summary>
        /// Connect based on a URI.
        /// </summary>
        /// <param name="uri">The Uri in the format NET://{InternetAddress}:{TCP_IP_Port}, for example NET://203.0.113.25:42</param>
        /// <returns>'true' if the connection was successfully created. 'false' otherwise.</returns>
        bool Connect(Uri uri);
        /// <summary>
        /// Disconnect from a remote connection.
        /// </summary>
        void Disconnect();

    }
}
