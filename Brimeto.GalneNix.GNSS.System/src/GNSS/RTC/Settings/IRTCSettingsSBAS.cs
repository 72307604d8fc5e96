using System;

namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.Settings
{
    /// <summary>
    /// SBAS settings sent to the receiver.
    /// </summary>
    public interface IRTCSettingsSBAS : IEquatable<IRTCSettingsSBAS>
    {
        /// <summary>Defines the test mode for the SBAS RTC</summary>
        bool AllowTestMode { get; set; }

        /// <summary>Clones the object</summary>
        IRTCSettingsSBAS Clone();
    }
}
