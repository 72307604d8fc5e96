namespace Brimeto.GNSSDirect.Server.v2
{
	/*	specific command ids	*/

	public enum GNSSPacketID : ushort
	{
		None = 0,

		/*	client to server	*/
		ConnectRequest = 1000,
		DisconnectRequest = 1001,

		/// <summary>
		/// These three are routed by the v2 packet data handler but not numbered in the first
		/// commit; they are given unused numbers, and the engine client acts on none of them.
		/// </summary>
		ReceiverInfoRequest = 1002,
		ReceiverInfoResponse = 1003,
		RequestSatelliteLimit = 4009,

		UserPermissionRequest = 2001,

		/// <summary>
		/// Numbers match v1 exactly, so both protocol versions share the same wire values.
		/// </summary>
		ConfigurationChangeRequest = 4004,

		// response to the server from a client, to the server,
		// about the client's intent to change something.
		//
		// the response to this will be a ConfigurationChanging or ConfigurationChangeDenied.
		ConfigurationChanging = 4005,

		// response from a client to the server, that it received and
		// acted upon the change
		ConfigurationChanged = 4006,

		// response from a client to the server, that it received but
		// did not honor the change and its request.
		ConfigurationChangeDenied = 4007,

		// server sends ConfigurationChangingReceivedAck to all other clients,
		// in order to allow them to participate with in their own way with the
		// change that's happening now.
		ConfigurationChangingReceivedAck = 4008,

		/// <summary>
		/// Each request maps to one ReceiverOperationType: Reset, PowerDown or InstallOption.
		/// </summary>
		ResetRequest = 5000,
		PowerDownRequest = 5001,
		InstallOptionRequest = 5002,

		Connected = 6001,
		Disconnected = 6002,

		// client to client
		// sent from a client to all other clients, to tell them it's about
		// to do something with the receiver
		OperationOccurring = 6003,

		// response from a client to the server, that it was received
		// and acted upon
		OperationOccurred = 6004,

		// response from a client to the server, that it was received
		// but the receiver which was going to change, didn't honor the change
		OperationRequestDenied = 6005,

		// server sends OperationOccurringAck to all other clients,
		// in order to allow them to participate with in their own way with the
		// change that's happening now.
		OperationOccurringAck = 6006,

		/// <summary>
		/// Carries a UriConnectFailedReason back to the client.
		/// </summary>
		ConnectFailed = 6007,

		HardwareStatusReceived = 7000,
		WeekTimeReceived = 7001,
		TrackingStateReceived = 7002,
		PositionSolutionReceived = 7003,
		RTCStatusReceived = 7004,
		InternetStatusReceived = 7005,
		SBASStatusReceived = 7006,

		OmniSTARStatusReceived = 7007,
		ITRFEpochStatusReceived = 7008,
		RTXSubscriptionStatusReceived = 7009,
	}

	/*	v2  */
	public enum RestrictedPacketID : ushort
	{
		None = 0,

		/*	client to server	*/
		ApplyNMEAOutputSettingsRequest = 8000,
	}
}
