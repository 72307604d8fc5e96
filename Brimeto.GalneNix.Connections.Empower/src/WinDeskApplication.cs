namespace Brimeto.GalneNix.Connections.Empower
{
    /// <summary>
    /// Names of the module manager connections: the connection name and the uri parameter keys.
    /// Keys are lower case, as UriParameters.Parse lowers every parameter name.
    /// </summary>
    public static class WinDeskApplication
    {
        #region Public Constants
        /// <summary>
        /// Name given to the network connection of a module.
        /// </summary>
        public const string EmpowerSchemeName = "ismdba";

        /// <summary>
        /// Parameter holding the USB serial number of the module to connect to.
        /// </summary>
        public const string EmpowerPropertyModuleConnectionUri = "moduleconnectionuri";

        /// <summary>
        /// Parameter holding the index of the module bay to connect to.
        /// </summary>
        public const string EmpowerPropertyModuleIndex = "moduleindex";
        #endregion
    }
}
