using System;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Status
{
    /// <summary>
    /// Implementation of the IHardwareStatus interface
    /// </summary>
    public sealed class HardwareStatus : IEquatable<IHardwareStatus>, IEquatable<HardwareStatus>, IHardwareStatus
    {
        /// <summary>
        /// The charging state of the device
        /// </summary>
        public bool IsCharging { get; set; }
        /// <summary>
        /// The percentage of charge left
        /// </summary>
        public double PowerPercent { get; set; }
        /// <summary>
        /// The percentage of battery left indicating low power
        /// </summary>
        public double BatteryLowPercent { get; set; }
        /// <summary>
        /// The percentage of battery left where the device is considered dead
        /// </summary>
        public double BatteryDeadPercent { get; set; }

        /// <summary>
        /// The connection state of the device's external antenna
        /// </summary>
        public bool AntennaConnected { get; set; }
        /// <summary>
        /// Indicates if the device is using an external antenna
        /// </summary>
        public bool ExternalAntenna { get; set; }

        /// <summary>
        /// Indicates if the device has high accuracy enabled
        /// </summary>
        public bool HighAccuracyEnabled { get; set; }
        /// <summary>
        /// Default Constructor
        /// </summary>
        public HardwareStatus()
        {
            IsCharging = false;
            PowerPercent = 0.0;
            BatteryLowPercent = 0.0;
            BatteryDeadPercent = 0.0;
            AntennaConnected = false;
            ExternalAntenna = false;
            HighAccuracyEnabled = false;
        }

        #region operators

        /// <summary>
        /// Provides equality checking between a HardwareStatus and an IHardwareStatus
        /// </summary>
        /// <param name="first">The HardwareStatus</param>
        /// <param name="second">The (interface) IHardwareStatus</param>
        /// <returns>True if equal; false otherwise</returns>
        public static bool operator ==(HardwareStatus first, IHardwareStatus second)
        {
            // object.Equals handles nulls on either side and then calls the virtual Equals, which
            // avoids recursing into this operator.
            return object.Equals(first, second);
        }
        /// <summary>
        /// Provides not equal checking between a HardwareStatus and an IHardwareStatus
        /// </summary>
        /// <param name="first">The HardwareStatus</param>
        /// <param name="second">The (interface) IHardwareStatus</param>
        /// <returns>True if non equal; false otherwise</returns>
        public static bool operator !=(HardwareStatus first, IHardwareStatus second)
        {
            return !(first == second);
        }
        #endregion

        #region IEquatable
        /// <summary>
        /// Provides equality checking between a HardwareStatus and an object
        /// </summary>
        /// <param name="other">The other object</param>
        /// <returns>True if both objects are IHardwareStatus objects that are equal; false otherwise</returns>
        public override bool Equals(object other)
        {
            // Any IHardwareStatus implementation can compare equal, not only this class.
            return Equals(other as IHardwareStatus);
        }
        /// <summary>
        /// Provides equality checking between two HardwareStatus objects
        /// </summary>
        /// <param name="other">The other HardwareStatus object</param>
        /// <returns>True if the two IHardwareStatus objects are equal; false otherwise</returns>
        public bool Equals(HardwareStatus other)
        {
            return Equals((IHardwareStatus)other);
        }
        /// <summary>
        ///  Provides equality checking between a HardwareStatus (an IHardwareStatus object) and an IHardwareStatus
        /// </summary>
        /// <param name="other">The other IHardwareStatus object</param>
        /// <returns>True if the two IHardwareStatus objects are equal; false otherwise</returns>
        public bool Equals(IHardwareStatus other)
        {
            // This goes through the overloaded == with a null right-hand side, which resolves to
            // object.Equals and then Equals(null). It returns false for a non-null this.
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            if (IsCharging != other.IsCharging) return false;
            // Percentages are compared exactly, so values differing only by rounding are treated
            // as unequal.
            if (PowerPercent != other.PowerPercent) return false;
            if (BatteryLowPercent != other.BatteryLowPercent) return false;
            if (BatteryDeadPercent != other.BatteryDeadPercent) return false;
            if (AntennaConnected != other.AntennaConnected) return false;
            if (ExternalAntenna != other.ExternalAntenna) return false;
            if (HighAccuracyEnabled != other.HighAccuracyEnabled) return false;
            return true;
        }
        #endregion

        /// <summary>
        /// Generates a hash code for the HardwareStatus object
        /// </summary>
        /// <returns>The hash code of this object</returns>
        public override int GetHashCode()
        {
            // A constant hash keeps the hash consistent with the value equality above, since the
            // properties are mutable. The cost is that all instances fall into one hash bucket.
            return 0;
        }

        #region ICloneable
        /// <summary>
        /// Creates a copy of the HardwareStatus object (uses the copy constructor internally)
        /// </summary>
        /// <returns>A copy of this cloned as an untyped object</returns>
        public object Clone()
        {
            // Every field is a value type, so the copy shares no state with the original.
            return new HardwareStatus(this);
        }
        #endregion

        #region Copy Constructor
        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other">The HardwareStatus object to copy from</param>
        private HardwareStatus(HardwareStatus other)
        {
            if (other == null) throw new ArgumentNullException("other");
            IsCharging = other.IsCharging;
            PowerPercent = other.PowerPercent;
            BatteryLowPercent = other.BatteryLowPercent;
            BatteryDeadPercent = other.BatteryDeadPercent;
            AntennaConnected = other.AntennaConnected;
            ExternalAntenna = other.ExternalAntenna;
            HighAccuracyEnabled = other.HighAccuracyEnabled;
        }
        #endregion
    }
}
