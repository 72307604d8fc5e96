using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Settings;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.GalneNix.GNSS.System.GNSS
{
    /// <summary>
    /// Default values of the correction settings.
    /// </summary>
    internal static class Constants
    {
        /// <summary>Default RTC source: none.</summary>
        public const int RTCSource = (int)RTCSourceType.None;
        /// <summary>Default RTC backup source: none.</summary>
        public const int RTCBackupSource = (int)RTCBackupSourceType.None;
        /// <summary>Default RTC age limit: none.</summary>
        public const int RTCAgeLimit = (int)RTC.Types.RTCAgeLimit.None;
        /// <summary>Default ITRF frame flag: local site (no flag bit set).</summary>
        public const int FrameFlagType = (int)RTC.Settings.FrameFlagType.LocalSite;
        /// <summary>Default tectonic plate: Auto.</summary>
        public const int TectonicPlateType = (int)RTC.Settings.TectonicPlateType.Auto;
        /// <summary>Default apply flag: none.</summary>
        public const int ApplyFlagType = (int)RTC.Settings.ApplyFlagType.None;
    }
}
