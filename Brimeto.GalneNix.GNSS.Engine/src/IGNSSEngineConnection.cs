using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Connections;

namespace Brimeto.GalneNix.GNSS.Engine
{
    /// <summary>
    /// Connects an engine to a GNSS receiver and disconnects it.
    /// </summary>
    public interface IGNSSEngineConnection
    {
        /// <summary>
        /// Raised when a connection attempt fails, with the reason it failed.
        /// </summary>
        event ProtectedEventHandler<ConnectFailedReason> ConnectFailed;

        /// <summary>
        /// Connects to the receiver on the specified connection.
        /// </summary>
        void Connect(IConnection connection);

        /// <summary>
        /// Disconnects from the receiver.
        /// </summary>
        void Disconnect();
    }
}
