/*
 * Holds a connection's error and idle states, both starting at Unknown, with publicly settable
 * properties. The constant ConnectionIdleTimeoutStatus is simply IdleStatus.TimedOut.
 */
namespace Brimeto.GalneNix.Core.Connections
{
    public class ConnectionStatus
    {
        ErrorStatus errorStatus;
        public ErrorStatus ErrorStatus
        {
            get { return errorStatus; }
            set { errorStatus = value; }
        }

        IdleStatus idleStatus;
        public IdleStatus IdleStatus
        {
            get { return idleStatus; }
            set { idleStatus = value; }
        }

        public const IdleStatus ConnectionIdleTimeoutStatus = IdleStatus.TimedOut;

        public ConnectionStatus()
        {
            ErrorStatus = ErrorStatus.Unknown;
            IdleStatus = IdleStatus.Unknown;
        }
    }
}
