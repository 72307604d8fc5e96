using System;
using System.Globalization;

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

    #region Class Declaration 
    /// <summary>
    /// Settings for how to treat a particular RTC source; based on JPS_PARS_MAP_FRAME_2_ITRF_EPOCH.
    /// </summary>    
    public class RTCSettingsITRFEpoch : IEquatable<IRTCSettingsITRFEpoch>, IRTCSettingsITRFEpoch
    {
        #region Properties
        /// <summary>
        /// Match settings's frame flag
        /// </summary>
        public FrameFlagType FrameFlag { get; set; }

        /// <summary>
        /// Match settings's epoch 
        /// </summary>
        public short Epoch { get; set; }

        /// <summary>
        /// Match settings's tectonic_plate 
        /// </summary>
        public TectonicPlateType TectonicPlate { get; set; }

        /// <summary>
        /// Match settings's apply_flag
        /// </summary>
        public ApplyFlagType ApplyFlag { get; set; }
        #endregion
        #region Construction
        /// <summary>
        /// Default constructor.
        /// </summary>
        public RTCSettingsITRFEpoch()
        {
            // The defaults come from shared constants cast to the enums. An out-of-range constant
            // would still cast without error.
            FrameFlag = (FrameFlagType)Constants.FrameFlagType;
            Epoch = 0;
            TectonicPlate = (TectonicPlateType)Constants.TectonicPlateType;
            ApplyFlag = (ApplyFlagType)Constants.ApplyFlagType;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public RTCSettingsITRFEpoch(FrameFlagType frameFlag, short epoch, TectonicPlateType tectonicPlate, ApplyFlagType applyFlag)
        {
            FrameFlag = frameFlag;
            Epoch = epoch;
            TectonicPlate = tectonicPlate;
            ApplyFlag = applyFlag;
        }

        /// <summary>
        /// Printable representation.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture,
                                          "FrameFlag={0}, Epoch={1}, TectonicPlate={2}, ApplyFlag={3}",
                                          FrameFlag, Epoch, TectonicPlate, ApplyFlag);
        }

        /// <summary>
        /// Clone this.
        /// </summary>
        public virtual IRTCSettingsITRFEpoch Clone()
        {
            // Clone returns the base type even when it is called on a derived instance, because
            // the method is virtual but not overridden in the code here.
            return new RTCSettingsITRFEpoch(FrameFlag, Epoch, TectonicPlate, ApplyFlag);
        }

        /// <summary>
        /// We override GetHashCode due to overloading '==' and '!='.
        /// </summary>
        public override int GetHashCode()
        {
            // A constant hash keeps the hash consistent with equality over the mutable properties.
            return 0;
        }

        /// <summary>
        /// Simple '==' implementation 
        /// </summary>
        public static bool operator ==(RTCSettingsITRFEpoch lhs, IRTCSettingsITRFEpoch rhs)
        {
            // Null on either side yields false unless both are null.
            return Object.Equals(lhs, rhs);
        }

        /// <summary>
        /// Simple '!=' implementation planned to use == and !
        /// </summary>
        public static bool operator !=(RTCSettingsITRFEpoch lhs, IRTCSettingsITRFEpoch rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Simple overloaded object equality check.
        /// </summary>    
        public override bool Equals(object obj) { return Equals(obj as RTCSettingsITRFEpoch); }
        #endregion
        #region IEquatable Members
        /// <summary>
        /// Simple RTCSource comparison check.
        /// </summary>
        public bool Equals(IRTCSettingsITRFEpoch other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (FrameFlag != other.FrameFlag) return false;
            if (Epoch != other.Epoch) return false;
            if (TectonicPlate != other.TectonicPlate) return false;

            return ApplyFlag == other.ApplyFlag;
        }
        #endregion
    }
    #endregion
}
