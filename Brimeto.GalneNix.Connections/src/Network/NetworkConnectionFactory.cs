using System;
using System.Collections.Generic;
using System.Linq;

using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Connections;
using Brimeto.GalneNix.Core.Connections.Schemes;
using Brimeto.GalneNix.Connections.Schemes;
using System.Net;

namespace Brimeto.GalneNix.Connections.Network
{
    /// <summary>
    /// This class provides the factory methods for creating network connections from connection URIs and parameters. 
    /// </summary>
    public class NetworkConnectionFactory : IConnectionFactory, IConnectionScheme, INetworkConnectionFactory
    {
        /// <summary>
        /// This field holds a value to hold the default connection scheme data.
        /// </summary>
        private static ConnectionScheme connectionScheme = new ConnectionScheme(new string[] { "plgx", "pabx", "http" });

        /// <summary>
        /// This method retrieves the connection scheme data.
        /// </summary>
        public static ConnectionScheme Scheme
        {
            get { return connectionScheme; }
        }

        /// <summary>
        /// This method retrieves all the supported schemes.
        /// </summary>
        public IEnumerable<string> SupportedSchemes
        {
            get { return connectionScheme.SupportedSchemes; }
        }

        /// <summary>
        /// This method retrieves the default scheme.
        /// </summary>
        public string DefaultScheme
        {
            get { return connectionScheme.DefaultScheme; }
        }

        /// <summary>
        /// This method creates a connection using the basic URI.
        /// </summary>
        /// <param name="connectionUri">This parameter specifies the connection URI.</param>
        /// <returns>connection object</returns>
        public IConnection Create(Uri connectionUri)
        {
            // Always connects at once; use CreateSpecific with false to build the connection
            // without connecting.
            return CreateSpecific(connectionUri, true);
        }

        /// <summary>
        /// This method creates a connection using the parameters.
        /// </summary>
        /// <param name="uriParameters">This parameter specifies the connection parameters.</param>
        /// <returns>connection object</returns>
        public IConnection Create(IDictionary<string, string> uriParameters)
        {
            // The parameters are turned into an identifier first, so the host is resolved before
            // the connection object exists.
            return CreateSpecific(ToIdentifier(uriParameters), true);
        }

        /// <summary>
        /// This method creates a network connection using the basic URI and the connect flag.
        /// </summary>
        /// <param name="connectionUri">This parameter specifies the connection URI.</param>
        /// <param name="immediateConnect">This parameter specifies the connect flag.</param>
        /// <returns>network connection object</returns>
        public INetworkConnection CreateSpecific(Uri connectionUri, bool immediateConnect)
        {
            // Unsupported schemes and unresolvable hosts are both reported here as
            // UriFormatException, thrown from ToIdentifier.
            Uri converted = ToIdentifier(connectionUri);
            if (converted == null)
            {
                throw new UriFormatException("Unable to create NetworkConnection with the given connection uri.");
            }
            return new NetworkConnection(converted, immediateConnect, "Network");
        }

        /// <summary>
        /// This method converts the URI to an identifier.
        /// </summary>
        /// <param name="connectionUri">This parameter specifies the connection URI.</param>
        /// <returns>identifier</returns>
        public Uri ToIdentifier(Uri connectionUri)
        {
            // The scheme is checked before any parsing or DNS lookup, so a rejected URI costs no
            // network traffic.
            if (!connectionScheme.IsValid(connectionUri))
            {
                throw new UriFormatException("Unsupported connection uri");
            }
            // The URI goes through the parameter form (host=port) so that both ToIdentifier
            // overloads build the identifier the same way. The address form host:port, as in
            // http://host:2101, is put into that form first.
            if (!string.IsNullOrEmpty(connectionUri.Host))
            {
                return ToIdentifier(new Dictionary<string, string> { { connectionUri.Host, connectionUri.Port.ToString() } });
            }
            return ToIdentifier(UriParameters.Parse(connectionUri));
        }

        /// <summary>
        /// This method converts the URI parameters to an identifier.
        /// </summary>
        /// <param name="uriParameters">This parameter specifies the connection parameters.</param>
        /// <returns>identifier</returns>
        public Uri ToIdentifier(IDictionary<string, string> uriParameters)
        {
            if (uriParameters == null)
            {
                throw new ArgumentNullException();
            }

            string connectionSchemeString = string.Empty;
            string connectionParameterString = string.Empty;

            string identifierSchemeString = string.Empty;

            if (uriParameters.Count <= 0)
            {
                throw new ArgumentException("Unable to create a connection identifier from the given connection uri.");
            }
            else
            {
                // Only the first enumerated entry is used. Its key is the host and its value is
                // the text after the colon. Any further entries are ignored.
                IEnumerator<KeyValuePair<string, string>> enumerator = uriParameters.GetEnumerator();
                enumerator.MoveNext();
                KeyValuePair<string, string> kvp = enumerator.Current;
                connectionSchemeString = kvp.Key;
                connectionParameterString = kvp.Value;

                // Verify if the host name is resolvable
                IPAddress hostAddress = IPAddressHelper.FromHost(connectionSchemeString);
                // FromHost returns null only when the text is neither a literal address nor a name
                // that DNS can resolve. Its lookup errors are logged, not thrown.
                if (hostAddress == null)
                {
                    throw new UriFormatException(string.Format("Unable to connect to the host name {0}.", connectionSchemeString));
                }

                // Update the host name with the IPAddress converted for all further references.
                identifierSchemeString = this.DefaultScheme + @"://" + (hostAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? "[" + hostAddress.ToString() + "]" : hostAddress.ToString());

                // With an empty value no port segment is added, and the Uri falls back to the
                // scheme's default port.
                if (!string.IsNullOrEmpty(connectionParameterString))
                {
                    identifierSchemeString = identifierSchemeString + @":" + connectionParameterString;
                }
            }

            // Throws UriFormatException when the entry's value does not form a valid port.
            return new Uri(identifierSchemeString);
        }

        /// <summary>
        /// This method gets the friendly name from the URI parameters.
        /// </summary>
        /// <param name="uriParameters">This parameter specifies the connection parameters.</param>
        /// <returns>friendly name</returns>
        public string FriendlyName(IDictionary<string, string> uriParameters)
        {
            if (uriParameters == null)
            {
                throw new ArgumentNullException("");
            }

            if (uriParameters.Count == 0)
            {
                throw new ArgumentException("Unable to create a connection identifier from the given connection uri.");
            }
            else
            {
                IEnumerator<KeyValuePair<string, string>> enumerator = uriParameters.GetEnumerator();
                enumerator.MoveNext();
                KeyValuePair<string, string> kvp = enumerator.Current;

                return "net://" + kvp.Key + "/";
            }
        }
    }
}
