using Brimeto.GalneNix.Core;

namespace Brimeto.GalneNix.GNSS.Engine
{
    /// <summary>
    /// Add method and event to control logging of all responses from device. 
    /// </summary>
    public interface IGNSSEngineReplayLogging
    {
        /// <summary>
        /// Occurs when logging starts.
        /// </summary>
        event ProtectedEventHandler<string> LoggingStarted;

        /// <summary>
        /// Occurs when logging stops.
        /// </summary>
        event ProtectedEventHandler<string, string> LoggingStopped;

        /// <summary>
        /// Path to the logging folder 
        /// </summary>
        string LoggingFolder { get; set; }

        /// <summary>
        /// true if logging is enabled, false otherwise
        /// </summary>
        bool EnableReplayLogging { get; set; }

    }
}
