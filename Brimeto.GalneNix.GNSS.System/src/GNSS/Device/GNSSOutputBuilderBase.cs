/*
 * Gates GNSS configuration and requests on connection state: Configure and Request pass input to
 * subclass hooks only when the connection exists, is open and can send.
 */
using Brimeto.GalneNix.Core.Connections;

using Brimeto.GalneNix.Device.Framework;
using Brimeto.GalneNix.Device.Framework.Basic;

using Brimeto.GalneNix.GNSS.System.GNSS.SendData;

namespace Brimeto.GalneNix.GNSS.System.GNSS.Device
{
	public abstract class GNSSOutputBuilderBase : BasicOutputBuilderBase
	{
		public GNSSOutputBuilderBase(IConnection connection) : base(connection) { }

		public void Configure(IGNSSSendData settings)
		{
			// Otherwise the call is silently dropped, with no error.
			if (Connection == null || !Connection.IsOpen || !Connection.CanSendData)
				return;

			OnConfigure(settings);
		}

		public void Request(IGNSSRequest request)
		{
			if (Connection == null || !Connection.IsOpen || !Connection.CanSendData)
				return;

			OnRequest(request);
		}

		protected abstract void OnConfigure(IGNSSSendData settings);

		protected abstract void OnRequest(IGNSSRequest request);
	}
}
