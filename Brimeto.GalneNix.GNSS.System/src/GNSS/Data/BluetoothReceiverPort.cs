/*
 * Concrete ReceiverPort adding no state; its runtime type still matters, since base equality needs
 * equal types as well as equal PortIndex.
 */
namespace Brimeto.GalneNix.GNSS.System.GNSS.Data
{
	public class BluetoothReceiverPort : ReceiverPort
	{
		public BluetoothReceiverPort(int portIndex) : base(portIndex)
		{ }

		public BluetoothReceiverPort(int portIndex, PortCapabilitiesType capabilities) : base(portIndex, capabilities)
		{ }

		public override object Clone()
		{
			return new BluetoothReceiverPort(this);
		}

		private BluetoothReceiverPort(BluetoothReceiverPort other) : base(other) { }
	}
}
