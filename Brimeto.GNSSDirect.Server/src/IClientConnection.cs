using System;
using Brimeto.GalneNix.Core;

namespace Brimeto.GNSSDirect.Server
{
    /// <summary>
    /// One client link as the connection manager and the packet data handlers see it.
    /// </summary>
    public interface IClientConnection : IDisposable
    {
        event ProtectedEventHandler<IClientConnection> ConnectionClosed;

        int ConnectionID { get; }

        void Send(byte[] packetData);

        void Send(byte[] packetData, bool waitUntilSent);

        void Stop();
    }
}
