/*
 * Lists the reasons a URI connection can fail, and defines the engine core that clients share.
 * Configuration changes and receiver operations each get a before event, an after event and a
 * denied event. Separate events carrying a Guid are raised when a configuration change or an
 * operation needs a user's permission. Status and epoch data come through the inherited event
 * interfaces.
 */
using System;
using Brimeto.GalneNix.Core;

using Brimeto.GalneNix.GNSS.Engine;

using Brimeto.GalneNix.GNSS.System.GNSS.Data;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Epoch;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData;

using Brimeto.GalneNix.GNSS.System.GNSS.SendData;


namespace Brimeto.GNSSDirect.Server
{
	public enum UriConnectFailedReason
	{
		/// <summary>
		/// Unknown is the zero value, so a reason that was never set reads as Unknown.
		/// </summary>
		Unknown,
		FailedToOpen,
		FailedToConnect,
		TimeoutOccurred,
		NotAuthorized,
		BadUri,
		Inaccessible,
		NonCompatibleReceiver,
		PasswordIsRequiredAndNotProvided,
		ExceedsDeviceSDKErgonomicLimit,
	}

	public interface IShareableGNSSEngineCore : IGNSSEngineCore, IReceiverStatusEvents, IEpochDataEvents, IRealtimeStatusEvents, IBrimetoRealtimeStatusEvents
	{
		event ProtectedEventHandler<Guid> ConfigurationChangeUserPermissionRequired;

		event ProtectedEventHandler<Guid> OperationUserPermissionRequired;

		event ProtectedEventHandler<IReceiverConfiguration> ConfigurationChanging;

		event ProtectedEventHandler<IReceiverConfiguration> ConfigurationChanged;

		event ProtectedEventHandler ConfigurationChangeDenied;

		event ProtectedEventHandler<IReceiverOperation, bool> OperationOccurring;

		event ProtectedEventHandler<IReceiverOperation, bool> OperationOccurred;

		event ProtectedEventHandler OperationRequestDenied;

		event ProtectedEventHandler<UriConnectFailedReason> ConnectFailed;

		/// <summary>
		/// Read-only here; IShareableGNSSEngine redeclares it with a setter.
		/// </summary>
		IReceiverConfiguration Configuration { get; }
	}
}
