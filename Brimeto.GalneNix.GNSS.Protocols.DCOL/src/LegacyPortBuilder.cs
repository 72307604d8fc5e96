/*
 * Builds the port list under the legacy rules: one primary port for the given ID and, only in
 * standard mode, one extra serial port. Each port added to the list is also counted through
 * RegisterPort.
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

internal class LegacyPortBuilder : PortBuilderBase
{
    public override ReadOnlyCollection<ReceiverPort> BuildPorts(ReceiverInfo info, byte portId, ReceiverDataView data, out ReceiverPort primaryPort)
	{
		// Counters are reset first so that calling BuildPorts again on the same builder does not
		// add to counts left by an earlier call.
		PrimaryPortCount = (uint)ConstantTable.Get(1);
		SecondaryPortCount = (uint)ConstantTable.Get(1);
		primaryPort = PortBuilderBase.CreatePort(portId, (ReceiverPort.PortCapabilitiesType)ConstantTable.Get(0));
		List<ReceiverPort> list = new List<ReceiverPort>();
		list.Add(primaryPort);
		RegisterPort(primaryPort);
		if (!data.IsStandardMode)
		{
			return new ReadOnlyCollection<ReceiverPort>(list);
		}
		ReceiverPort receiverPort = new SerialReceiverPort(ConstantTable.Get(5), (ReceiverPort.PortCapabilitiesType)ConstantTable.Get(5));
		if (primaryPort != receiverPort)
		{
			list.Add(receiverPort);
			RegisterPort(receiverPort);
		}
		return new ReadOnlyCollection<ReceiverPort>(list);
	}
}
