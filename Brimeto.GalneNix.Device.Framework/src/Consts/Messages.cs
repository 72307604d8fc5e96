namespace Brimeto.GalneNix.Consts
{
    /// <summary>
    /// Message texts of the device framework.
    /// </summary>
    internal static class Messages
    {
        /// <summary>
        /// Reported when a device cannot open its connection.
        /// </summary>
        public const string DeviceNotOpen = "The device connection could not be opened.";
    }
}
