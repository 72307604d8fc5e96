namespace Brimeto.GalneNix.GNSS.Engine
{
    /// <summary>
    /// Names of the engine's connection URI parameters, the tokens of the replay options value,
    /// and the replay file name ending.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// URI parameter that holds the replay options: a ';'-separated list of tokens, each a key
        /// optionally followed by '=' and a value. Lower case, as UriParameters.Parse gives names.
        /// </summary>
        public const string ReplayOptionsParameterName = "replayoptions";

        /// <summary>
        /// URI parameter that holds the folder replay files are written to. Lower case, as
        /// UriParameters.Parse gives names.
        /// </summary>
        public const string ReplayFolderParameterName = "replayfolder";

        /// <summary>Replay options token that turns replay logging on.</summary>
        public const string ReplayLogEnabled = "enabled";

        /// <summary>Replay options token that sets the log level: level=value.</summary>
        public const string ReplayLogLevel = "level";

        /// <summary>Log level values of the level token.</summary>
        public const string ReplayLogLevelDefault = "default";
        public const string ReplayLogLevelTrace = "trace";
        public const string ReplayLogLevelDebug = "debug";
        public const string ReplayLogLevelInfo = "info";
        public const string ReplayLogLevelWarning = "warning";
        public const string ReplayLogLevelError = "error";
        public const string ReplayLogLevelFatal = "fatal";
        public const string ReplayLogLevelOff = "off";

        /// <summary>
        /// Ending of a replay file name; {0} is the receiver's serial number, so a file opened
        /// under the "Unknown" serial can be renamed once the receiver reports its own.
        /// </summary>
        public const string SCRATCH_FILE_EXT = "-{0}.bin";
    }
}
