using System;

namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.Settings
{
    /// <summary>A flag that defines some aspect of ITRC Epoch setting</summary>
    [Flags]
    public enum FrameFlagType : byte
    {
        /// <summary>
        /// LocalSite is 0, so it is the value when no flag bit is set.
        /// </summary>
        LocalSite = 0,
        ITRFCurrentEpoch = 1,
        ITRFFixedEpoch = 2,
        /// <summary>
        /// Bit values are 0, 1, 2 and 4, so the FrameFlagType values fit in the byte backing type.
        /// </summary>
        Unknown = 4
    }

    /// <summary>A flag that defines some aspect of ITRC Epoch setting</summary>
    public enum TectonicPlateType : byte
    {
        /// <summary>
        /// Auto (0) is the only named value; other plate indices are stored as casts.
        /// </summary>
        Auto = 0,
    }

    /// <summary>A flag that defines some aspect of ITRC Epoch setting</summary>
    [Flags]
    public enum ApplyFlagType : ushort
    {
        None = 0,
        RTX = (1 << 0),
        /// <summary>
        /// All is 0xFFFF, which sets every bit of the ushort, including bits with no name.
        /// </summary>
        All = ushort.MaxValue
    }

    /// <summary>
    /// ITRF epoch settings sent to the receiver.
    /// </summary>
    public interface IRTCSettingsITRFEpoch : IEquatable<IRTCSettingsITRFEpoch>
    {
        /// <summary>Bit 0: coordinates in local site epoch, Bit 1:  ITRF2008 Current Epoch, Bit 2: ITRF2008 Fixed Epoch</summary>
        FrameFlagType FrameFlag { get; set; }

        /// <summary>Year of current base station coordinates</summary>
        short Epoch { get; set; }

        /// <summary>Current pole: Auto(0), PA - Pacific(1), NA North America(2), EA - Eurasia(3) , AR - Arabia(4), AU - Australia(5), SA - South America(6), IN - India, INDEX (0-7): default is Auto(0)</summary>
        TectonicPlateType TectonicPlate { get; set; }

        /// <summary>Real-time messages apply. Bit 0: RTX</summary>
        ApplyFlagType ApplyFlag { get; set; }

        /// <summary>Clones the object</summary>
        IRTCSettingsITRFEpoch Clone();
    }
}
