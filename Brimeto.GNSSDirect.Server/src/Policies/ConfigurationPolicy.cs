using Brimeto.GalneNix.GNSS.System.GNSS.SendData;

namespace Brimeto.GNSSDirect.Server.Policies
{
	/// <summary>
	/// Policy for receiver configuration changes on one shared receiver.
	/// </summary>
	internal class ConfigurationPolicy : Policy<IReceiverConfiguration>
	{
	}
}
