using System;
using System.Globalization;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.Settings
{
    #region Class Declaration 
    /// <summary>
    /// Settings for how to treat a particular RTC source; based on old VRS_PARAMS_TYPE.
    /// </summary>    
    public class RTCSettings : IEquatable<IRTCSettings>, IRTCSettings
    {
        #region Properties
        /// <summary>
        /// Match settings's source
        /// </summary>
        public RTCSourceType Source { get; set; }

        /// <summary>
        /// Match settings's BackupSource 
        /// </summary>
        public RTCBackupSourceType BackupSource { get; set; }

        /// <summary>
        /// Match settings's LargestRTCAge
        /// </summary>
        public RTCAgeLimit RTCAgeLimit { get; set; }

        /// <summary>
        /// Match settings's AntennaType
        /// </summary>
        public int AntennaType { get; set; }        
        #endregion
        #region Construction
        /// <summary>
        /// Default constructor.
        /// </summary>
        public RTCSettings()
        {
            Source = (RTCSourceType)Constants.RTCSource;
            BackupSource = (RTCBackupSourceType)Constants.RTCBackupSource;
            RTCAgeLimit = (RTCAgeLimit)Constants.RTCAgeLimit;
            // -1 marks an antenna type that has not been set.
            AntennaType = -1;
        }

        /// <summary>
        /// Printable format of settings
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture,
                                          "Source={0}, BackupSource={1}, RTCAgeLimit={2}, AntennaType={3}",
                                          Source, BackupSource, RTCAgeLimit, AntennaType);
        }

        /// <summary>
        /// Clone this.
        /// </summary>
        public IRTCSettings Clone()
        {
            // All four members are values, so the clone is independent of the original.
            return new RTCSettings(this);
        }

        /// <summary>
        /// Simple '==' implementation the settings c++ link to Vrs did a lot of validation.
        /// </summary>
        public static bool operator ==(RTCSettings lhs, IRTCSettings rhs)
        {
            return Object.Equals(lhs, rhs);
        }

        /// <summary>
        /// Simple '!=' implementation the settings c++ link to Vrs did a lot of validation.
        /// </summary>
        public static bool operator !=(RTCSettings lhs, IRTCSettings rhs)
        {
            return !(lhs == rhs);
        }
        /// <summary>
        /// We override GetHashCode due to overloading '==' and '!='.
        /// </summary>
        public override int GetHashCode()
        {
            // A constant hash keeps the hash consistent with equality over the mutable properties.
            return 0;
        }
        #endregion
        #region IEquality Members
        /// <summary>
        /// Simple object equality check.
        /// </summary>    
        public override bool Equals(object obj) { return Equals(obj as RTCSettings); }
        /// <summary>
        /// Compare this settings windesk 
        /// </summary>
        public bool Equals(IRTCSettings other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Unlike the ITRF epoch settings, this requires the exact same runtime type. A
            // subclass with equal values therefore compares unequal.
            if (other.GetType() != this.GetType())
            {
                return false;
            }

            if (Source != other.Source) return false;
            if (BackupSource != other.BackupSource) return false;
            if (RTCAgeLimit != other.RTCAgeLimit) return false;

            return AntennaType == other.AntennaType;
        }
        #endregion
        #region Private Members 
        /// <summary>
        /// The copy constructor.
        /// </summary>
        private RTCSettings(IRTCSettings other)
        {
            // A null argument would throw a NullReferenceException here. The only caller shown
            // passes this.
            Source = other.Source;
            BackupSource = other.BackupSource;
            RTCAgeLimit = other.RTCAgeLimit;
            AntennaType = other.AntennaType;
        }
        #endregion
    }
    #endregion
}
