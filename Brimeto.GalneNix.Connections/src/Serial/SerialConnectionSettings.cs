using System.IO.Ports;
using Brimeto.GalneNix.Core.Connections;

namespace Brimeto.GalneNix.Connections.Serial
{
    /// <summary>
    /// This class encapsulates serial port settings.
    /// </summary>
    public class SerialConnectionSettings : ConnectionSettings
    {
        #region Data

        private int _BaudRate;
        private Parity _Parity;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the baud rate.
        /// </summary>
        public int BaudRate
        {
            get
            {
                return _BaudRate;
            }

            set
            {
                _BaudRate = value;
            }
        }

        /// <summary>
        /// Gets or sets the parity.
        /// </summary>
        public Parity Parity
        {
            get
            {
                return _Parity;
            }

            set
            {
                _Parity = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the SerialConnectionSettings class.
        /// </summary>
        /// <param name="baudRate">The baud rate.</param>
        /// <param name="parity">The parity.</param>
        /// <param name="idleTimeout">The idle timeout.</param>
        public SerialConnectionSettings(int baudRate,
										Parity parity,
										int idleTimeout )
			: base(idleTimeout)
		{
            this.BaudRate = baudRate;
            this.Parity = parity;
		}

        #endregion
    }

    /// <summary>
    /// Holds line and modem error values as raw integers; nothing shown here sets or reads them.
    /// </summary>
    public class SerialConnectionStatus
    {
        private int linestatus;
        private int modemstatus;
        public int LineErrorStatus {
            get { return linestatus; }
            set { linestatus = value; }
        }
        public int ModemErrorStatus {
            get { return modemstatus; }
            set { modemstatus = value; }
        }
    }
}
