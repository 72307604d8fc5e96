namespace Brimeto.GalneNix.GNSS.System
{
    /// <summary>
    /// Resource strings of this assembly.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Parameter name of the source object in copy constructors.
        /// </summary>
        internal static string _source
        {
            get { return "source"; }
        }
    }
}
