namespace Brimeto.GNSSDirect.Server.v1
{
	/*	specific command ids	*/

	public enum GNSSPacketID : ushort
	{
		None = 0,

		/*	client to server	*/
		ConnectRequest = 1000,
		DisconnectRequest = 1001,

		UserPermissionRequest = 2001,

		/// <summary>
		/// Ranges group meaning: 1000s connection, 2000s permission, 4000s configuration, 5000s
		/// operations, 6000s outcomes.
		/// </summary>
		/// <summary>
		/// Routed by the v1 packet data handler but not numbered in the first commit; given an
		/// unused number, and the engine client acts on neither.
		/// </summary>
		GetReceiverConfiguration = 4003,
		ConfigurationChangeRequest = 4004,
		ConfigurationChanging = 4005,
		ConfigurationChanged = 4006,
		ConfigurationChangeDenied = 4007,
		ConfigurationChangingReceivedAck = 4008,

		ResetRequest = 5000,
		PowerDownRequest = 5001,
		InstallOptionRequest = 5002,
		GetOptions = 5003,

		Connected = 6001,
		Disconnected = 6002,
		OperationOccurring = 6003,
		OperationOccurred = 6004,
		OperationRequestDenied = 6005,
		OperationOccurringAck = 6006,
		ConnectFailed = 6007,

		/// <summary>
		/// 7000s carry receiver status and position data pushed to connected clients.
		/// </summary>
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
}
