/*
 * Holds one frame flag, epoch, tectonic plate and three velocity components as plain mutable
 * fields, with value equality over all six fields and copying through Clone. Every equality path
 * (both operators, Equals(object) and Equals(RTCStatusITRFEpoch)) ends in
 * Equals(IRTCStatusITRFEpoch), so that overload alone decides the result. Clone goes through a
 * private copy constructor that first passes the source to the base class and then copies each
 * field.
 */
using System;
using Brimeto.GalneNix.Core;

namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData
{
    public class RTCStatusITRFEpoch : RTCReceivedDataBase, ICloneable, IEquatable<IRTCStatusITRFEpoch>,
        IEquatable<RTCStatusITRFEpoch>, IRTCReceivedData, IRTCStatusITRFEpoch, IPublishable
    {
        private long _frameFlag;

        private long _epoch;

        private long _tectonicPlate;

        private double _velocityX;

        private double _velocityY;

        private double _velocityZ;

        public long FrameFlag
        {
            get
            {
                return this._frameFlag;
            }
            set
            {
                this._frameFlag = value;
            }
        }

        public long Epoch
        {
            get
            {
                return this._epoch;
            }
            set
            {
                this._epoch = value;
            }
        }

        public long TectonicPlate
        {
            get
            {
                return this._tectonicPlate;
            }
            set
            {
                this._tectonicPlate = value;
            }
        }

        public double VelocityX
        {
            get
            {
                return this._velocityX;
            }
            set
            {
                this._velocityX = value;
            }
        }

        public double VelocityY
        {
            get
            {
                return this._velocityY;
            }
            set
            {
                this._velocityY = value;
            }
        }

        public double VelocityZ
        {
            get
            {
                return this._velocityZ;
            }
            set
            {
                this._velocityZ = value;
            }
        }

        /// <summary>
        /// Sets every field to zero explicitly. These values match the field defaults, so a fresh
        /// instance compares equal to any other unset one.
        /// </summary>
        public RTCStatusITRFEpoch()
        {
            this.FrameFlag = 0L;
            this.Epoch = 0L;
            this.TectonicPlate = 0L;
            this.VelocityX = 0.0;
            this.VelocityY = 0.0;
            this.VelocityZ = 0.0;
        }

        /// <summary>
        /// object.Equals returns true when both sides are null and false when only one is.
        /// Otherwise it calls first.Equals(object), which routes to the interface overload.
        /// </summary>
        public static bool operator ==(RTCStatusITRFEpoch first, IRTCStatusITRFEpoch second)
        {
            return object.Equals(first, second);
        }

        public static bool operator !=(RTCStatusITRFEpoch first, IRTCStatusITRFEpoch second)
        {
            return !(first == second);
        }

        public override bool Equals(object other)
        {
            return this.Equals(other as IRTCStatusITRFEpoch);
        }

        public bool Equals(RTCStatusITRFEpoch other)
        {
            return this.Equals(other as IRTCStatusITRFEpoch);
        }

        /// <summary>
        /// Accepts any IRTCStatusITRFEpoch implementation, since no runtime type check is made.
        /// </summary>
        public bool Equals(IRTCStatusITRFEpoch other)
        {
            if (object.ReferenceEquals(other, null))
            {
                return false;
            }
            // Doubles compare with ==, so a NaN velocity makes two distinct instances unequal,
            // while the reference test still lets such an instance equal itself; 0.0 and -0.0
            // count as equal.
            return object.ReferenceEquals(this, other) || (this.FrameFlag == other.FrameFlag && this.Epoch == other.Epoch && this.TectonicPlate == other.TectonicPlate && this.VelocityX == other.VelocityX && this.VelocityY == other.VelocityY && this.VelocityZ == other.VelocityZ);
        }

        /// <summary>
        /// A constant hash stays consistent with the field-wise Equals, because equal instances
        /// always get the same value; every instance falls into the same hash bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }

        /// <summary>
        /// Returns a new object with the same six values, so clone == original holds until either
        /// one is changed.
        /// </summary>
        public object Clone()
        {
            return new RTCStatusITRFEpoch(this);
        }

        private RTCStatusITRFEpoch(RTCStatusITRFEpoch other)
            : base(other)
        {
            // The overloaded == routes to object.Equals(other, null), which is true only for a
            // null reference.
            if (other == null)
            {
                throw new ArgumentNullException(Resources._source);
            }
            this.FrameFlag = other.FrameFlag;
            this.Epoch = other.Epoch;
            this.TectonicPlate = other.TectonicPlate;
            this.VelocityX = other.VelocityX;
            this.VelocityY = other.VelocityY;
            this.VelocityZ = other.VelocityZ;
        }
    }
}
