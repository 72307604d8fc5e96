using System;
using Brimeto.GalneNix.GNSS.Core.Constants;
using Brimeto.GalneNix.GNSS.Core.Data;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.Settings
{
    /// <summary>
    /// OmniSTAR settings sent to the receiver.
    /// </summary>
    public interface IRTCSettingsOmniSTAR : IEquatable<IRTCSettingsOmniSTAR>
    {
        /// <summary>Defines the OmniSTAR mode used for the OmniSTAR RTC</summary>
        OmniSTARServiceType Service { get; set; }

        /// <summary>The satellite providing the OmniSTAR signal</summary>
        OmniSTARSatelliteType Satellite { get; set; }

        /// <summary>The frequency of the signal in Hz</summary>
        uint FrequencyHz { get; set; }

        /// <summary>The data rate of the signal in bps</summary>
        ushort DataRate { get; set; }

        /// <summary>Clones the object</summary>
        IRTCSettingsOmniSTAR Clone();
    }
}
