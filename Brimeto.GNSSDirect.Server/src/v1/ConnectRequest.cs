/*
 * Holds the URI a connect request targets. The constructor throws on null, and the private setter
 * keeps the URI fixed afterward.
 */
using System;

namespace Brimeto.GNSSDirect.Server.v1
{
    public class ConnectRequest : IServerRequest
    {
        public Uri ConnectionUri { get; private set; }

        public ConnectRequest(Uri connectionInfo)
        {
            if (connectionInfo == null)
                throw new ArgumentNullException("ConnectionInfo cannot be null");

            ConnectionUri = connectionInfo;
        }
    }
}
