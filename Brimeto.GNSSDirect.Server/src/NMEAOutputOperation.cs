/*
 * Describes applying NMEA output settings as a receiver operation that is not an extension. The
 * settings object decides which receiver port the operation touches and supplies the text printed
 * after the operation type.
 */
using System.Globalization;
using Brimeto.GNSSDirect.Server;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData;

namespace Brimeto.GNSSDirect.Server
{
    public class NMEAOutputOperation : ReceiverOperation
    {
        #region Fields

        private readonly INMEAOutputSettings _nmeaOutputSettings;

        #endregion

        #region Properties

        public INMEAOutputSettings Settings{ get { return _nmeaOutputSettings; } }

        #endregion

        #region Constructors

        public NMEAOutputOperation(INMEAOutputSettings settings) : base(ReceiverOperationType.NMEAOutputApplied, false)
        {
            _nmeaOutputSettings = settings;
        }

        #endregion

        #region Overridden methods

        /// <summary>
        /// Uses the static object.Equals, so the result follows the port type's own equality and
        /// tolerates a null port on either side.
        /// </summary>
        public override bool Affects(ReceiverPort receiverPort)
        {
            return Equals(_nmeaOutputSettings.Port, receiverPort);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Operation: {0}, {1}", Operation, Settings);
        }

        #endregion
    }
}
