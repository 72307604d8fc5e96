/*
 * Follows the StandardPortBuilder layout without calling it, but the standard-mode capabilities
 * also require the receiver's firmware version to be at least a table-defined minimum. The version
 * is read from DeviceInfo, so info must be a DeviceInfo or the cast throws InvalidCastException.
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

internal class VersionedPortBuilder : StandardPortBuilder
{
    public override ReadOnlyCollection<ReceiverPort> BuildPorts(ReceiverInfo info, byte portId, ReceiverDataView data, out ReceiverPort primaryPort)
	{
		PrimaryPortCount = (uint)ConstantTable.Get(1);
		SecondaryPortCount = (uint)ConstantTable.Get(1);
		// Alpha or beta firmware is judged by its reference version, and other firmware by its
		// product version.
		bool alphaBetaFirmware = ((DeviceInfo)info).AlphaBetaFirmware;
		IVersionInfo versionInfo;
		if (alphaBetaFirmware)
		{
			versionInfo = ((DeviceInfo)info).ReferenceVersion;
		}
		else
		{
			versionInfo = ((DeviceInfo)info).ProductVersion;
		}
		// A missing version is replaced by a fixed version built from table entries, so AtLeast
		// below never runs on null. Whether that default meets the minimum decides the
		// capabilities of receivers that report no version.
		versionInfo = versionInfo ?? new VersionInfo(ConstantTable.Get(7), ConstantTable.Get(95));
		// Unlike StandardPortBuilder, the chosen value is passed to CreatePort as is, with no base
		// bits ORed in.
		ReceiverPort.PortCapabilitiesType portCapabilitiesType = (ReceiverPort.PortCapabilitiesType)((data.IsStandardMode && versionInfo.AtLeast(new VersionInfo(ConstantTable.Get(8), ConstantTable.Get(6))) && portId != ConstantTable.Get(13) && portId != ConstantTable.Get(47)) ? ConstantTable.Get(6) : ConstantTable.Get(0));
		primaryPort = PortBuilderBase.CreatePort(portId, portCapabilitiesType);
		portCapabilitiesType = (ReceiverPort.PortCapabilitiesType)((data.IsStandardMode && versionInfo.AtLeast(new VersionInfo(ConstantTable.Get(8), ConstantTable.Get(6)))) ? ConstantTable.Get(5) : ConstantTable.Get(1));
		List<ReceiverPort> list = new List<ReceiverPort>();
		list.Add(primaryPort);
		RegisterPort(primaryPort);
		if (!data.HasBluetooth)
		{
			return new ReadOnlyCollection<ReceiverPort>(list);
		}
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
