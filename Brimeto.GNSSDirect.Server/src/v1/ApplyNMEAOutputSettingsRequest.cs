/*
 * Carries NMEA output settings as a server request. The parameterized constructor rejects null,
 * while the parameterless one leaves Settings null until code in the same assembly sets it.
 */
using System;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData;

namespace Brimeto.GNSSDirect.Server.v1
{
    public class ApplyNMEAOutputSettingsRequest : IServerRequest
    {
        public INMEAOutputSettings Settings { get; internal set; }
        public ApplyNMEAOutputSettingsRequest()
        {
        }

        public ApplyNMEAOutputSettingsRequest(INMEAOutputSettings nmeaOutputSettings)
        {
            if (nmeaOutputSettings == null)
                throw new ArgumentNullException();

            Settings = nmeaOutputSettings;
        }
    }
}
