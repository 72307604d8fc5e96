using System;
using System.Linq;
using System.Net;

using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Connections;

namespace Brimeto.GalneNix.Connections.Network
{
    /// <summary>
    /// This class provides the helper methods for IPAddress.
    /// </summary>
    public class IPAddressHelper
    {
        /// <summary>
        /// This method returns the IPAddress for the given URI.
        /// </summary>
        /// <param name="uri">This parameter specifies the URI.</param>
        /// <returns>IPAddress otherwise null</returns>
        public static IPAddress FromUri(Uri uri)
        {
            // Lookup and parse failures are logged and give null. This method does not throw for
            // an unresolvable host.
            if (uri == null)
            {
                return null;
            }

            IPAddress address = null;

            // Get the host
            try
            {
                if (address == null)
                {
                    // A literal address parses with no DNS traffic. A host name makes Parse throw,
                    // which is logged, and the DNS lookup below is tried next.
                    address = IPAddress.Parse(uri.Host);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<IPAddressHelper>().Error(ex.Message, ex);
            }

            // Get the host entry
            try
            {
                if (address == null)
                {
                    IPHostEntry hostEntry = Dns.GetHostEntry(uri.Host);
                    if (hostEntry != null && hostEntry.AddressList.Length > 0)
                    {
                        // Only the first resolved address is taken, in the order the resolver
                        // returns them.
                        address = hostEntry.AddressList[0];
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Instance<IPAddressHelper>().Error(ex.Message, ex);
            }

            return address;
        }

        /// <summary>
        /// This method returns the IPAddress from the host name.
        /// </summary>
        /// <param name="host">This field specifies the host name.</param>
        /// <returns>IPAddress</returns>
        public static IPAddress FromHost(string host)
        {
            // The scheme exists only to make a parseable Uri; only the host is read. An invalid
            // host makes UriBuilder throw here, outside FromUri's catch blocks.
            return FromUri(new UriBuilder("plgx", host).Uri);
        }

        /// <summary>
        /// This method returns the resolved URI for the given URI.
        /// </summary>
        /// <param name="uri">This parameter specifies the URI.</param>
        /// <returns>resolved URI</returns>
        public static Uri GetProxy(Uri uri)
        {
            // Loopback targets never go through the proxy. The uri must not be null.
            if (uri.IsLoopback)
            {
                return uri;
            }

            IWebProxy proxy = System.Net.WebRequest.DefaultWebProxy;
            if (proxy != null)
            {
                // The destination is rebuilt with the "pabx" scheme before asking the system
                // proxy. The result is compared with the input by Connect to decide whether a
                // CONNECT tunnel is needed.
                return proxy.GetProxy(new UriBuilder("pabx", uri.Host.ToString(), uri.Port).Uri);
            }
            return uri;
        }
    }
}
