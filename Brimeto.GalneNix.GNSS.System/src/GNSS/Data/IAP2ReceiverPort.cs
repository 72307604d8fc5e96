/*
 * Concrete ReceiverPort with no extra state.
 */
namespace Brimeto.GalneNix.GNSS.System.GNSS.Data
{
	public class IAP2ReceiverPort : ReceiverPort
	{
		public IAP2ReceiverPort(int portIndex) : base(portIndex)
		{ }

		public IAP2ReceiverPort(int portIndex, PortCapabilitiesType capabilities) : base(portIndex, capabilities)
		{ }

		public override object Clone()
		{
			// Copies through the private constructor, so the clone keeps the same PortIndex and
			// PortCapabilities.
			return new IAP2ReceiverPort(this);
		}

		private IAP2ReceiverPort(IAP2ReceiverPort other) : base(other) { }
	}
}
