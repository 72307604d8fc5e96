/*
 * Concrete ReceiverPort adding no members; all behaviour is inherited.
 */
namespace Brimeto.GalneNix.GNSS.System.GNSS.Data
{
	public class USBReceiverPort : ReceiverPort
	{
		public USBReceiverPort(int portIndex) : base(portIndex)
		{ }

		public USBReceiverPort(int portIndex, PortCapabilitiesType capabilities) : base(portIndex, capabilities)
		{ }

		public override object Clone()
		{
			return new USBReceiverPort(this);
		}

		/// <summary>
		/// Copies PortIndex and PortCapabilities via the base copy constructor.
		/// </summary>
		private USBReceiverPort(USBReceiverPort other) : base(other) { }
	}
}
