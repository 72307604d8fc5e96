namespace Brimeto.GalneNix.GNSS.Engine.Resources
{
    /// <summary>
    /// Error messages of this assembly.
    /// </summary>
    internal static class ErrorMessages
    {
        /// <summary>
        /// Message given when an engine factory is built with an empty protocol set.
        /// </summary>
        internal static string DefaultGNSSEngineFactory_NotEmptyProtocolSet
        {
            get { return "The GNSS protocol set must not be empty."; }
        }
    }
}
