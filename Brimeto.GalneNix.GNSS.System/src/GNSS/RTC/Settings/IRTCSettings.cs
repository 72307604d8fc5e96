using System;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.Settings
{
    /// <summary>
    /// Correction source selection; Clone returns the typed interface rather than object.
    /// </summary>
    public interface IRTCSettings : IEquatable<IRTCSettings>
    {
        /// <summary>Defines the source of the RTC</summary>
        RTCSourceType Source { get; set; }

        /// <summary>Defines the backup source of the RTC</summary>
        RTCBackupSourceType BackupSource { get; set; }

        /// <summary>Defines the limit of the RTC age used in a solution</summary>
        RTCAgeLimit RTCAgeLimit { get; set; }

        /// <summary>The type of RTK antenna to use (1 = GPS1600, 2 = GPS1500, 3 = Old RTK Offset)</summary>
        int AntennaType { get; set; }

        /// <summary>Clones the object</summary>
        IRTCSettings Clone();
    }
}
