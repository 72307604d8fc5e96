/*
 * Pairs receiver info with its capabilities as a response. Neither constructor checks for null,
 * and both properties can be set publicly later.
 */
using Brimeto.GalneNix.GNSS.System.GNSS.Data;

namespace Brimeto.GNSSDirect.Server.v1
{
    public class ConnectedResponse
    {
        public IReceiverInfo Info { get; set; }
        public IReceiverCapabilities Capabilities { get; set; }

        /// <summary>
        /// Leaves both values null for callers that assign them afterward.
        /// </summary>
        public ConnectedResponse()
        {
            Info = null;
            Capabilities = null;
        }

        public ConnectedResponse(IReceiverInfo info, IReceiverCapabilities capabilities)
        {
            Info = info;
            Capabilities = capabilities;
        }
    }
}
