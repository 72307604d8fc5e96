namespace Brimeto.GalneNix.Core.Connections
{
    /// <summary>
    /// An enumeration describing the potential idle statuses a connection may report.
    /// </summary>
    public enum IdleStatus
    {
        /// <summary>
        /// The current idle status is unknown
        /// </summary>
        Unknown,
        /// <summary>
        /// The connection is idle, no data is either being read or written.
        /// </summary>
        Idle,
        /// <summary>
        /// The connection is NOT idle, data is either being read or written.
        /// </summary>
        NotIdle,
        None = NotIdle,
        TimedOut = Idle
    }
}
