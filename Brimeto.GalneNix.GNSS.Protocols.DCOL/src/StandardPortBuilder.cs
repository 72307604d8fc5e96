/*
 * Builds a primary port for the given ID and, when the receiver reports Bluetooth, four Bluetooth
 * ports, registering each so the inherited counters match the returned list. Standard mode decides
 * which capability values the primary port and the Bluetooth ports receive.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using Brimeto.GalneNix.GNSS.System.Core;
using Brimeto.GalneNix.GNSS.System.GNSS;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;

internal class StandardPortBuilder : PortBuilderBase
{
    public override ReadOnlyCollection<ReceiverPort> BuildPorts(ReceiverInfo info, byte portId, ReceiverDataView data, out ReceiverPort primaryPort)
	{
		PrimaryPortCount = (uint)ConstantTable.Get(1);
		SecondaryPortCount = (uint)ConstantTable.Get(1);
		ReceiverPort.PortCapabilitiesType portCapabilitiesType;
		// The richer primary capability needs standard mode and a port ID other than the two
		// excluded table entries. Otherwise the primary gets the base value, which is also ORed in
		// below.
		if (data.IsStandardMode && portId != ConstantTable.Get(13) && portId != ConstantTable.Get(47))
		{
			portCapabilitiesType = (ReceiverPort.PortCapabilitiesType)ConstantTable.Get(6);
		}
		else
		{
			portCapabilitiesType = (ReceiverPort.PortCapabilitiesType)ConstantTable.Get(0);
		}
		primaryPort = PortBuilderBase.CreatePort(portId, portCapabilitiesType | (ReceiverPort.PortCapabilitiesType)ConstantTable.Get(0));
		// This variable is reused for the Bluetooth ports added below, except the first, which is
		// created without a capability argument.
		portCapabilitiesType = (ReceiverPort.PortCapabilitiesType)(data.IsStandardMode ? ConstantTable.Get(5) : ConstantTable.Get(1));
		List<ReceiverPort> list = new List<ReceiverPort>();
		list.Add(primaryPort);
		RegisterPort(primaryPort);
		if (!data.HasBluetooth)
		{
			return new ReadOnlyCollection<ReceiverPort>(list);
		}
		// Bluetooth ports are added in a fixed order of table indices, so the list holds the
		// primary port followed by these four.
		ReceiverPort receiverPort = new BluetoothReceiverPort(ConstantTable.Get(1));
		if (primaryPort != receiverPort)
		{
			list.Add(receiverPort);
			RegisterPort(receiverPort);
		}
		receiverPort = new BluetoothReceiverPort(ConstantTable.Get(0), portCapabilitiesType);
		if (primaryPort != receiverPort)
		{
			list.Add(receiverPort);
			RegisterPort(receiverPort);
		}
		receiverPort = new BluetoothReceiverPort(ConstantTable.Get(5), portCapabilitiesType);
		if (primaryPort != receiverPort)
		{
			list.Add(receiverPort);
			RegisterPort(receiverPort);
		}
		receiverPort = new BluetoothReceiverPort(ConstantTable.Get(6), portCapabilitiesType);
		if (primaryPort != receiverPort)
		{
			list.Add(receiverPort);
			RegisterPort(receiverPort);
		}
		return new ReadOnlyCollection<ReceiverPort>(list);
	}
}
