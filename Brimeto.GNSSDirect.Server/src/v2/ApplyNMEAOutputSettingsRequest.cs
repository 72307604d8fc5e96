using System;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData;

namespace Brimeto.GNSSDirect.Server.v2
{
    /// <summary>
    /// Carries the port and NMEA output settings decoded from a client request.
    /// </summary>
    public class ApplyNMEAOutputSettingsRequest : IServerRequest
    { 

        /// <summary>
        /// Returns or sets the Settings
        /// </summary>
        public INMEAOutputSettings Settings
        {
            get { return settings; }
            internal set { settings = value; }
        }
        INMEAOutputSettings settings;

        /// <summary>
        /// Leaves Settings null; only the other constructor enforces a value.
        /// </summary>
        public ApplyNMEAOutputSettingsRequest()
        {

        }

        /// <summary>
        /// Creates a new ApplyNMEAOutputSettingsRequest
        /// </summary>
        /// <param name="nmeaOutputSettings">The NMEA Output Settings</param>
        public ApplyNMEAOutputSettingsRequest(INMEAOutputSettings nmeaOutputSettings)
        {
            // Rejects null so a request built this way always carries settings.
            if (nmeaOutputSettings == null)
            {
                throw new ArgumentNullException();
            }

            Settings = nmeaOutputSettings;
        }
    }
}
