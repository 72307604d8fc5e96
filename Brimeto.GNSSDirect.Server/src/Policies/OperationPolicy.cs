namespace Brimeto.GNSSDirect.Server.Policies
{
	/// <summary>
	/// Policy for receiver operations (install option, NMEA output, reset, power down) on one
	/// shared receiver.
	/// </summary>
	internal class OperationPolicy : Policy<IReceiverOperation>
	{
	}
}
