using System;
using System.Collections.Generic;
using Brimeto.GalneNix.Core.Connections.Schemes;

namespace Brimeto.GalneNix.Core.Connections
{
    /// <summary>
    /// An interface that describes the instance of a factory object used to create a connection instance.
    /// </summary>
    public interface IConnectionFactory : IConnectionScheme
    {
        /// <summary>
        /// Create an instance of a connection object.
        /// Creating a connection does not automatically mean that IConnection.Open() will be called. 
        /// Some connection factories allow for the connection to be created on demand via open.
        /// </summary>
        /// <param name="connectionUri">The connection URI that describes the connection to create</param>
        /// <returns>The connection object, if it could be successfully created.</returns>
        IConnection Create(Uri connectionUri);
        /// <summary>
        /// Create an instance of a connection object.
        /// Creating a connection does not automatically mean that IConnection.Open() will be called. 
        /// Some connection factories allow for the connection to be created on demand via open.
        /// </summary>
        /// <param name="uriParameters">A dictionary of key values pairs that described the connection. Used in place of the regular Uri encoding when the user wants to create a connection based on a dictionary of key/value pairs.</param>
        /// <returns>The connection object, if it could be successfully created.</returns>
        IConnection Create(IDictionary<string, string> uriParameters);
        /// <summary>
        /// Convert a URI to an identifier.
        /// </summary>
        /// <param name="connectionUri">The connection URI</param>
        /// <returns>A connection URI that describes the connection object.</returns>
        Uri ToIdentifier(Uri connectionUri);
        /// <summary>
        /// Converts the URI parameters to an identifier.
        /// </summary>
        /// <param name="uriParameters">A dictionary of key values pairs that described the connection. Used in place of the regular Uri encoding when the user wants to create a connection based on a dictionary of key/value pairs.</param>
        /// <returns>A connection URI that describes the connection object.</returns>
        Uri ToIdentifier(IDictionary<string, string> uriParameters);
        /// <summary>
        /// Provides a friendly name for the connection described by the given parameters.
        /// </summary>
        /// <param name="uriParameters">A dictionary of key values pairs that described the connection.</param>
        /// <returns>A friendly name for the connection type.</returns>
        string FriendlyName(IDictionary<string, string> uriParameters);
    }

}
