#region Usings
using System;
using System.Globalization;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.SendData;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;
#endregion

namespace Brimeto.GalneNix.GNSS.System.GNSS.SendData
{
    public partial class ReceiverConfiguration : GNSSSendDataBase, ICloneable, IEquatable<IReceiverConfiguration>, IReceiverConfiguration
    {
        private IReceiverSettings m_receiverSettings;
        private IRealtimeSettings m_realtimeSettings;

        /// <summary>
        /// A reference to the IReceiverSettings
        /// </summary>
        public IReceiverSettings ReceiverSettings
        {
            get 
            {
                // Both settings objects are created on first read, so neither property ever
                // returns null.
                if (null == m_receiverSettings)
                {
                    m_receiverSettings = new ReceiverSettings();
                }
                return m_receiverSettings; 
            }
            set
            {
                if(value == null)
                {
                    throw new NullReferenceException("The specified instance of IReceiverSettings is NULL.");
                }
                m_receiverSettings = value;
            }
        }

        /// <summary>
        /// A reference to the IRealtimeSettings
        /// </summary>
        public IRealtimeSettings RealtimeSettings
        {
            get
            {
                if (null == m_realtimeSettings)
                {
                    m_realtimeSettings = new RealtimeSettings();
                }
                return m_realtimeSettings;
            }
            set
            {
                if (value == null)
                {
                    // Null is refused so the getter's non-null guarantee holds after any
                    // assignment.
                    throw new NullReferenceException("The specified instance of IReceiverSettings is NULL.");
                }
                m_realtimeSettings = value;
            }
        }

        /// <summary>
        /// Get the known differences with an instance of the GNSS Receiver Configuration object.
        /// </summary>
        /// <param name="other">The instance of GNSS Receiver Configuration to compare against.</param>
        /// <returns>A flag set of items that are known to be different between the two configurations.</returns>
        public ReceiverConfigurationDifference Differences(IReceiverConfiguration other)
        {
            // Delegates to a two-argument Differences with this instance on the left.
            var differences = Differences(this, other);

            return differences;
        }

        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of the ReceiverConfiguration class.
        /// </summary>
        public ReceiverConfiguration()
        {
        }
        #endregion

        #region Equality Members

        /// <summary>
        /// Overrides the equality operator.
        /// </summary>
        /// <param name="first">The first instance of ReceiverConfiguration.</param>
        /// <param name="second">The second instance of ReceiverConfiguration.</param>
        /// <returns></returns>
        public static bool operator ==(ReceiverConfiguration first, IReceiverConfiguration second)
        {
            return Equals(first, second);
        }

        /// <summary>
        /// Overrides the not equal operator.
        /// </summary>
        /// <param name="first">The first instance of ReceiverConfiguration.</param>
        /// <param name="second">The second instance of ReceiverConfiguration.</param>
        /// <returns></returns>
        public static bool operator !=(ReceiverConfiguration first, IReceiverConfiguration second)
        {
            return !(first == second);
        }


        /// <summary>
        /// Overrides the Equals method.
        /// </summary>
        /// <param name="other">An instance of ReceiverConfiguration.</param>
        /// <returns>True if the passed ReceiverConfiguration is equivalent. False otherwise.</returns>
        public override bool Equals(object other)
        {
            return Equals(other as IReceiverConfiguration);
        }

        public bool Equals(ReceiverConfiguration other)
        {
            return Equals((IReceiverConfiguration) other);
        }

        public bool Equals(IReceiverConfiguration other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            // Stops at the first differing part; receiver settings are checked before real-time
            // settings.
            if (!Equals(ReceiverSettings, other.ReceiverSettings))
            {
                return false;
            }

            if (!Equals(RealtimeSettings, other.RealtimeSettings))
            {
                return false;
            }
               return true;
        }

        public object Clone()
        {
            return new ReceiverConfiguration(this);
        }

        /// <summary>
        /// Overrides the GetHashCode method.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // A constant hash stays consistent with Equals, whose nested comparisons can change as
            // mutable settings change.
            return 0;
        }

        #endregion

        #region String Members
        /// <summary>
        /// Returns a string representation of the object.
        /// </summary>
        /// <returns>The string representation.</returns>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture,
                                 @"Receiver Configuration: 
    ReceiverSettings= {0}                                   
    RealtimeSettings = {1}",ReceiverSettings, RealtimeSettings);
        }
        #endregion

        private ReceiverConfiguration(ReceiverConfiguration other)
        {
            if (other == null)
                throw new NullReferenceException("Passed ReceiverConfiguration is null");

            // Fields are copied onto the lazily created default objects of the new instance
            // instead of by cloning whole settings objects.
            ReceiverSettings.PositionFrequency = other.ReceiverSettings.PositionFrequency;

            RealtimeSettings.RTCSettings.Source = other.RealtimeSettings.RTCSettings.Source;
            RealtimeSettings.RTCSettings.BackupSource = other.RealtimeSettings.RTCSettings.BackupSource;
            RealtimeSettings.RTCSettings.RTCAgeLimit = other.RealtimeSettings.RTCSettings.RTCAgeLimit;
            // AntennaType is copied here, although RealtimeSettings' own Clone does not copy it.
            RealtimeSettings.RTCSettings.AntennaType = other.RealtimeSettings.RTCSettings.AntennaType;
            // Optional source settings are cloned only when present, so nulls stay null in the
            // copy.
            if (other.RealtimeSettings.InternetSettings != null)
            {
                RealtimeSettings.InternetSettings = other.RealtimeSettings.InternetSettings.Clone();
            }

            if (other.RealtimeSettings.OmniSTARSettings != null)
            {
                RealtimeSettings.OmniSTARSettings = other.RealtimeSettings.OmniSTARSettings.Clone();
            }

            if (other.RealtimeSettings.SBASSettings != null)
            {
                RealtimeSettings.SBASSettings = other.RealtimeSettings.SBASSettings.Clone();
            }

            if (other.RealtimeSettings.RTKRadioSettings != null)
            {
                RealtimeSettings.RTKRadioSettings = other.RealtimeSettings.RTKRadioSettings.Clone();
            }

            if (other.RealtimeSettings.ITRFEpochSettings != null)
            {
                RealtimeSettings.ITRFEpochSettings = other.RealtimeSettings.ITRFEpochSettings.Clone();
            }
        }
    }
}
