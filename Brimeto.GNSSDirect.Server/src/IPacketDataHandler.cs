/*
 * Takes incoming packets already split into id, version and payload, sends pings, and raises
 * events for ping replies, user permission requests and the client closing.
 */
using System;
using Brimeto.GalneNix.Core;

namespace Brimeto.GNSSDirect.Server
{
	public interface IPacketDataHandler : IDisposable
	{
		event ProtectedEventHandler PingResponseReceived;

		event ProtectedEventHandler<Guid> UserPermissionRequired;

		event ProtectedEventHandler ClientClosed;

		void HandlePacketData(ushort packetID, byte packetVersion, byte[] packetData);

		void SendPing();
	}
}
