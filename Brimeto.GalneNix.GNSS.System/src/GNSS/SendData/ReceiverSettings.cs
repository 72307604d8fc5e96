#region Using directives

using System;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData.Types;

#endregion

namespace Brimeto.GalneNix.GNSS.System.GNSS.SendData
{
    /// <summary>
    /// Receiver Settings Control object for interfacing with the GNSS Data Layer.
    /// </summary>
    public sealed class ReceiverSettings : GNSSSendDataBase, IReceiverSettings
    {
        /// <summary>
        /// Only this one value decides equality and the hash code.
        /// </summary>
        private PositionFrequencyType m_positionFrequency;

        /// <summary>
        /// The Frequency type to be applied to the position calculation.
        /// </summary>
        public PositionFrequencyType PositionFrequency
        {
            get { return m_positionFrequency; }
            set { m_positionFrequency = value; }
        }

        /// <summary>
        /// Initializes a new instance of the ReceiverSettings class. 
        /// </summary>
        public ReceiverSettings()
        {
            // The default is the enum member with underlying value 1.
            PositionFrequency = (PositionFrequencyType)((byte)0x01);
        }


        /// <summary>
        /// Keeps a deep copy of the object.
        /// </summary>
        /// <returns>The deep copy.</returns>
        public object Clone()
        {
            return new ReceiverSettings(this);
        }


        public bool Equals(ReceiverSettings other)
        {
            return Equals((IReceiverSettings)other);
        }

        public bool Equals(IReceiverSettings other)
        {
            // Only PositionFrequency is compared, so two settings with the same frequency are
            // equal.
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (PositionFrequency !=
                other.PositionFrequency)
            {
                return false;
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IReceiverSettings);
        }

        public static bool operator ==(ReceiverSettings lhs, IReceiverSettings rhs)
        {
            return Equals(lhs, rhs);
        }

        public static bool operator !=(ReceiverSettings lhs, IReceiverSettings rhs)
        {
            return !(lhs == rhs);
        }

        public override int GetHashCode()
        {
            // The hash is the frequency's byte value, so equal settings always hash alike.
            return  (byte) PositionFrequency;
        }

        private ReceiverSettings(ReceiverSettings other)
            : base(other)
        {
            if (other == null)
            {
                throw new NullReferenceException("The specified ReceiverSettings is NULL.");
            }
            PositionFrequency = other.PositionFrequency;
        }
    }
}
