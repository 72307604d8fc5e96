/*
 * Pairs receiver info with receiver capabilities. Neither property is checked, so either may be
 * null. RestrictedPacketConverter reads Capabilities.ReceiverPorts when it encodes this response,
 * so a response sent through it needs non-null Capabilities.
 */
using Brimeto.GalneNix.GNSS.System.GNSS.Data;

namespace Brimeto.GNSSDirect.Server.v2
{
    public class ConnectedResponse
    {
        public IReceiverInfo Info
        {
            get { return info; }
            set { info = value; }
        }
        private IReceiverInfo info;

        public IReceiverCapabilities Capabilities
        {
            get { return capabilities; }
            set { capabilities = value; }
        }
        private IReceiverCapabilities capabilities;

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
