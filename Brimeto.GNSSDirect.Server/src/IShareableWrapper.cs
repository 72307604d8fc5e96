/*
 * Groups several IGNSSEngineClient objects around one shared engine connection. Clients are added
 * with Register, removed one at a time with Unregister or all at once with UnregisterAll, and
 * ClientCount reports how many are attached. A client's configuration or operation request goes
 * out through SendConfigurationRequest or SendOperationRequest. The wrapper exposes a separate
 * policy for each kind of request.
 */
using System;
using System.Collections.Generic;

using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.Engine;

using Brimeto.GalneNix.GNSS.System.GNSS.Data;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Epoch;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData;

using Brimeto.GNSSDirect.Server.Policies;

using Brimeto.GalneNix.GNSS.System.GNSS.SendData;

namespace Brimeto.GNSSDirect.Server
{
	public interface IShareableWrapper : IDisposable, IGNSSEngineCore, IReceiverStatusEvents, IEpochDataEvents, IRealtimeStatusEvents, IBrimetoRealtimeStatusEvents
	{
		event ProtectedEventHandler<IGNSSEngineClient, IReceiverConfiguration, bool> ConnectionAcquired;

		/// <summary>
		/// Uses the same UriConnectFailedReason enum as IShareableGNSSEngineCore.ConnectFailed.
		/// </summary>
		event ProtectedEventHandler<UriConnectFailedReason> ConnectFailed;

		IDictionary<string, string> URIParameters { get; }

		string FriendlyName { get; }

		int ClientCount { get; }
		IPolicy<IReceiverConfiguration> ConfigurationPolicy { get; }

		IPolicy<IReceiverOperation> OperationPolicy { get; }

		/// <summary>
		/// Registering hands over the client together with its connection URI and that URI's
		/// parameters, while connecting is a separate call that takes only the client.
		/// </summary>
		bool Register(IGNSSEngineClient gnssEngineClient, Uri connectionUri, IDictionary<string, string> uriParameters);

		void Unregister(IGNSSEngineClient gnssEngineClient);

		void UnregisterAll();

		void Connect(IGNSSEngineClient gnssEngineClient);

		void SendConfigurationRequest(IGNSSEngineClient client);

		void SendOperationRequest(IGNSSEngineClient client, IReceiverOperation operation);
	}

}
