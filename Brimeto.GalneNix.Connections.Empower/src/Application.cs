namespace Brimeto.GalneNix.Connections.Empower
{
    /// <summary>
    /// Message texts of the module manager connections.
    /// </summary>
    public static class Application
    {
        #region Public Constants
        /// <summary>
        /// No module fits the connection parameters.
        /// </summary>
        public const string ExceptionModuleNotFoundText = "No GNSS module was found in the module bays.";

        /// <summary>
        /// The connection uri does not describe a module connection.
        /// </summary>
        public const string ExceptionInvalidConnectionUriText = "The connection uri is not a valid module connection uri.";
        #endregion
    }
}
