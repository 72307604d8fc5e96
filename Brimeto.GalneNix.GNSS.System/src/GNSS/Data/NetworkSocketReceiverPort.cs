/*
 * Concrete ReceiverPort adding no members of its own.
 */
namespace Brimeto.GalneNix.GNSS.System.GNSS.Data
{
	public class NetworkSocketReceiverPort : ReceiverPort
	{
		/// <summary>
		/// Starts with PortCapabilities set to None; use the other constructor to supply capability
		/// bits.
		/// </summary>
		public NetworkSocketReceiverPort(int portIndex) : base(portIndex)
		{ }

		public NetworkSocketReceiverPort(int portIndex, PortCapabilitiesType capabilities) : base(portIndex, capabilities)
		{ }

		public override object Clone()
		{
			return new NetworkSocketReceiverPort(this);
		}

		private NetworkSocketReceiverPort(NetworkSocketReceiverPort other) : base(other) { }
	}
}
