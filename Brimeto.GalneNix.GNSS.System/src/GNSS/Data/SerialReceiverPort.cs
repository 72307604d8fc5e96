/*
 * Concrete ReceiverPort adding no members; behaviour comes entirely from the base class.
 */
namespace Brimeto.GalneNix.GNSS.System.GNSS.Data
{
	public class SerialReceiverPort : ReceiverPort
	{
		public SerialReceiverPort(int portIndex) : base(portIndex)
		{ }

		public SerialReceiverPort(int portIndex, PortCapabilitiesType capabilities) : base(portIndex, capabilities)
		{ }

		public override object Clone()
		{
			// Same subtype and PortIndex, so the clone compares equal.
			return new SerialReceiverPort(this);
		}

		private SerialReceiverPort(SerialReceiverPort other) : base(other) { }
	}
}
