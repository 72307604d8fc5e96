/*
 * Builds every IShareableWrapper as a ShareableWrapper, passing each argument through unchanged,
 * including the sharing flag and both policies.
 */
using Brimeto.GNSSDirect.Server.Policies;
using Brimeto.GalneNix.Core.Connections;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData;

namespace Brimeto.GNSSDirect.Server
{
    public class DefaultShareableWrapperFactory : IShareableWrapperFactory
    {
        public IShareableWrapper Create(IConnectionFactory connectionFactory, ILicensedGNSSEngineFactory gnssEngineFactory, bool sharingPermitted, IPolicy<IReceiverConfiguration> configurationPolicy, IPolicy<IReceiverOperation> operationPolicy)
        {
            return new ShareableWrapper(connectionFactory, gnssEngineFactory, sharingPermitted, configurationPolicy, operationPolicy);
        }
    }
}
