/*
 * Carries the connection URI as a server request. The constructor rejects null, and the private
 * setter keeps the URI fixed after construction.
 */
using System;

namespace Brimeto.GNSSDirect.Server.v2
{
    public class ConnectRequest : IServerRequest
    {
        public Uri ConnectionUri { get; private set; }

        public ConnectRequest(Uri connectionInfo)
        {
            if (connectionInfo == null)
            {
                throw new ArgumentNullException("connectionInfo");
            }

            ConnectionUri = connectionInfo;
        }
    }
}
