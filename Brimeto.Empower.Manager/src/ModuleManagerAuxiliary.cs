namespace Brimeto.Empower.Manager
{
	/// <summary>
	/// Internal constants shared with the module manager service
	/// </summary>
	internal class ModuleManagerAuxiliary
	{
		internal const string ServerAddress = @"net.pipe://localhost/brimeto/modman/control";
		/// <summary>
		/// Global kernel event name; Connect only dials while it is set.
		/// </summary>
		internal const string AvailabilityEventString = "Global\\ModManIPCAvailableEvent";
	}
}
