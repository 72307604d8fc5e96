using System.Linq;

namespace Brimeto.GalneNix.Core.Connections
{
    /// <summary>
    /// An enumeration describing the potential error statuses a connection can have.
    /// </summary>
    public enum ErrorStatus
    {
        /// <summary>
        /// The error status has not been checked yet.
        /// </summary>
        Unknown = -1,
        /// <summary>
        /// There is no error status to report.
        /// </summary>
        None = 0x00,
        /// <summary>
        /// There was an error reading from the connection.
        /// </summary>
        ReadError = 0x01,
        /// <summary>
        /// There was an error writing to the connection.
        /// </summary>
        WriteError = 0x02,
        ReadErrors = ReadError,
        WriteErrors = WriteError,
        ConnectionFailed = ReadError,
        ErrorIO = ReadError,
    }
}
