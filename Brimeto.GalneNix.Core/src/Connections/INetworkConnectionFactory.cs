using System;
using Brimeto.GalneNix.Core.Connections.Schemes;

namespace Brimeto.GalneNix.Core.Connections
{
    /// <summary>
    /// An interface that represents a connection factory, which is responsible for creating connections.
    /// </summary>
    public interface INetworkConnectionFactory : IConnectionScheme, IConnectionFactory
    {
        /// <summary>
        /// Create a specific network connection, eithe rwith the immediate connect option True or False.On occassions when this client has already established a connection, but a new specific connection is required, use this method.
        /// </summary>
        /// <param name="connectionUri">The connection URL</param>
        /// <param name="immediateConnect">[true] - Connect/accept [false] - default - requires explicit call to open</param>
        /// <returns>A specific instance of the connection</returns>
        INetworkConnection CreateSpecific(Uri connectionUri, bool immediateConnect);

    }
}
