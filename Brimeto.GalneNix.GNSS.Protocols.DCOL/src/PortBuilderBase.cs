/*
 * Shared base for the port builders. It holds two counters that RegisterPort updates as ports are
 * added, and a factory that turns a zero-based port ID into the matching concrete ReceiverPort
 * type. Subclasses reset the counters at the start of BuildPorts, then create, list and register
 * each port.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using Brimeto.GalneNix.GNSS.System.Core;
using Brimeto.GalneNix.GNSS.System.GNSS;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;

internal abstract class PortBuilderBase : PortBuilderRoot
{
    public uint PrimaryPortCount
    {
        get;
        protected set;
    }

    public uint SecondaryPortCount
    {
        get;
        protected set;
    }

    public PortBuilderBase()
    {
        PrimaryPortCount = (uint)ConstantTable.Get(1);
        SecondaryPortCount = (uint)ConstantTable.Get(1);
    }

    public abstract ReadOnlyCollection<ReceiverPort> BuildPorts(ReceiverInfo info, byte portId, ReceiverDataView data, out ReceiverPort primaryPort);

    /// <summary>
    /// A single port can raise both counters. The first counts Bluetooth ports by type. The second
    /// counts any port, whatever its type, whose capability bits include every bit of the table
    /// mask.
    /// </summary>
    public void RegisterPort(ReceiverPort port)
	{
		BluetoothReceiverPort bluetoothReceiverPort = port as BluetoothReceiverPort;
		if (bluetoothReceiverPort != null)
		{
			PrimaryPortCount += (uint)ConstantTable.Get(0);
		}
		if (((int)port.PortCapabilities & ConstantTable.Get(5)) == ConstantTable.Get(5))
		{
			SecondaryPortCount += (uint)ConstantTable.Get(0);
		}
	}

	/// <summary>
	/// Returns null for Serial4, for RTKRadio, and for any ID that no case matches.
	/// </summary>
	public static ReceiverPort CreatePort(byte portId, ReceiverPort.PortCapabilitiesType capabilities)
	{
		ReceiverPort port = null;
		switch ((ReceiverPortLookup.ZeroBasedReceiverPortID)portId)
		{
		case ReceiverPortLookup.ZeroBasedReceiverPortID.Serial1:
		case ReceiverPortLookup.ZeroBasedReceiverPortID.Serial2:
		case ReceiverPortLookup.ZeroBasedReceiverPortID.Serial3:
			port = new SerialReceiverPort((int)portId, capabilities);
			break;
		case ReceiverPortLookup.ZeroBasedReceiverPortID.BluetoothGNSS:
			port = new BluetoothReceiverPort(ConstantTable.Get(1), capabilities);
			break;
		case ReceiverPortLookup.ZeroBasedReceiverPortID.USB:
			port = new USBReceiverPort(ConstantTable.Get(1), capabilities);
			break;
		case ReceiverPortLookup.ZeroBasedReceiverPortID.BluetoothSPP1:
		case ReceiverPortLookup.ZeroBasedReceiverPortID.BluetoothSPP2:
		case ReceiverPortLookup.ZeroBasedReceiverPortID.BluetoothSPP3:
			// The three SPP IDs are shifted by two table offsets to give the index of the
			// Bluetooth port.
			port = new BluetoothReceiverPort(portId - ConstantTable.Get(19) + ConstantTable.Get(0), capabilities);
			break;
		case ReceiverPortLookup.ZeroBasedReceiverPortID.NetworkSocket1:
		case ReceiverPortLookup.ZeroBasedReceiverPortID.NetworkSocket2:
		case ReceiverPortLookup.ZeroBasedReceiverPortID.NetworkSocket3:
		case ReceiverPortLookup.ZeroBasedReceiverPortID.NetworkSocket4:
		case ReceiverPortLookup.ZeroBasedReceiverPortID.NetworkSocket5:
		case ReceiverPortLookup.ZeroBasedReceiverPortID.NetworkSocket6:
		case ReceiverPortLookup.ZeroBasedReceiverPortID.NetworkSocket7:
		case ReceiverPortLookup.ZeroBasedReceiverPortID.NetworkSocket8:
		case ReceiverPortLookup.ZeroBasedReceiverPortID.NetworkSocket9:
		case ReceiverPortLookup.ZeroBasedReceiverPortID.NetworkSocket10:
			// Socket IDs become a socket index by subtracting one table offset.
			port = new NetworkSocketReceiverPort(portId - ConstantTable.Get(22), capabilities);
			break;
		case ReceiverPortLookup.ZeroBasedReceiverPortID.Serial4:
		case ReceiverPortLookup.ZeroBasedReceiverPortID.RTKRadio:
			break;
		default:
			// IDs outside the named cases are taken as offsets from a base entry, and only offsets
			// 0 to 2 yield an IAP2 port. For example, a portId equal to that base plus 1 gives an
			// IAP2 port with index 1, while base plus 3 leaves the port null. The byte is widened
			// to int, so IDs below the base give negative offsets and fall through.
			switch ((int)portId - ConstantTable.Get(47))
			{
			case 0:
			case 1:
			case 2:
				port = new IAP2ReceiverPort(portId - ConstantTable.Get(47), capabilities);
				break;
			}
			break;
		}
		return port;
	}
}
