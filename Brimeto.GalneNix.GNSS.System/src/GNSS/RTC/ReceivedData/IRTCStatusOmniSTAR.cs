using System;
using Brimeto.GalneNix.GNSS.Core.Constants;
using Brimeto.GalneNix.GNSS.Core.Data;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData
{
    /// <summary>
    /// OmniSTAR status as received; Service, SVID, FrequencyHz and DataRate correspond to the
    /// fields of IRTCSettingsOmniSTAR.
    /// </summary>
    public interface IRTCStatusOmniSTAR : ICloneable, IEquatable<IRTCStatusOmniSTAR>, IRTCReceivedData
    {
        /// <summary>The public service type (HP, XP, G2, VBS, etc.)</summary>
        OmniSTARServiceType Service { get; set; }

        /// <summary>The signal status (Searching, Acquired, or Off)</summary>
        OmniSTARStatusType Status { get; set; }

        /// <summary>The satellite providing the OmniSTAR signal</summary>
        OmniSTARSatelliteType SVID { get; set; }

        /// <summary>The frequency of the signal in Hz</summary>
        uint FrequencyHz { get; set; }

        /// <summary>The data rate in bps</summary>
        ushort DataRate { get; set; }

        /// <summary>The error rate</summary>
        int ErrorRate { get; set; }

        /// <summary>The SNR value</summary>
        double SNR { get; set; }
    }
}
