/*
 * Builds an IShareableWrapper from connection and licensed-engine factories, a sharing-permitted
 * flag, and separate policies for configuration changes and receiver operations.
 */
using Brimeto.GalneNix.Core.Connections;

using Brimeto.GNSSDirect.Server.Policies;

using Brimeto.GalneNix.GNSS.System.GNSS.SendData;

namespace Brimeto.GNSSDirect.Server
{
	public interface IShareableWrapperFactory
	{
		IShareableWrapper Create(IConnectionFactory connectionFactory, ILicensedGNSSEngineFactory gnssEngineFactory, bool sharingPermitted, 
			IPolicy<IReceiverConfiguration> configurationPolicy, IPolicy<IReceiverOperation> operationPolicy);
	}
}
