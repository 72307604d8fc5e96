/*
 * Holds a settable idle timeout. The protected parameterless constructor, usable only by
 * subclasses, starts it at zero.
 */
namespace Brimeto.GalneNix.Core.Connections
{
    public class ConnectionSettings
    {
        int idleTimeout;
        public int IdleTimeout
        {
            get { return idleTimeout; }
            set { idleTimeout = value; }
        }

        public ConnectionSettings(int idleTimeout)
        {
            IdleTimeout = idleTimeout;
        }

        protected ConnectionSettings()
        {
            IdleTimeout = 0;
        }
    }
}
