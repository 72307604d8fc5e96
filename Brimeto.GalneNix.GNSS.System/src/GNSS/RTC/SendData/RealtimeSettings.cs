#region Using directives

using System;
using System.Globalization;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Settings;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;

#endregion

namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.SendData
{
    /// <summary>
    /// Carries the real-time correction setup for the receiver: one always-present RTC settings
    /// object plus five optional source-specific settings that stay null until assigned.
    /// </summary>
    public class RealtimeSettings : GNSSSendDataBase, IRealtimeSettings
    {
        private IRTCSettings m_rtcSettings;
        private IRTCSettingsInternet m_internetSettings;
        private IRTCSettingsOmniSTAR m_omnistarSettings;
        private IRTCSettingsSBAS m_sbasSettings;
        private IRTCSettingsRTKRadio m_rtkRadioSettings;
        private IRTCSettingsITRFEpoch m_itrfEpochSettings;

        #region IRealtimeSettings Members

        /// <summary>
        /// The RTC Settings applied.
        /// </summary>
        public IRTCSettings RTCSettings
        {
            get
            {
                // Created on first read, so this property never returns null and callers can set
                // Source and the other fields without checking.
                if (null == m_rtcSettings)
                {
                    m_rtcSettings = new RTCSettings();
                }
                return m_rtcSettings;
            }
            set
            {
                // Null is refused so the non-null guarantee of the getter holds after any
                // assignment.
                if (value == null)
                {
                    throw new NullReferenceException();
                }
                m_rtcSettings = value;
            }
        }

        /// <summary>
        /// The Internet settings that apply to this object.
        /// </summary>
        public IRTCSettingsInternet InternetSettings
        {
            get { return m_internetSettings; }
            set { m_internetSettings = value; }
        }

        /// <summary>
        /// The OmniSTAR settings that apply to this object.
        /// </summary>
        public IRTCSettingsOmniSTAR OmniSTARSettings
        {
            get { return m_omnistarSettings; }
            set { m_omnistarSettings = value; }
        }

        /// <summary>
        /// The SBAS (WAAS/EGNOS) settings that apply to this object.
        /// </summary>
        public IRTCSettingsSBAS SBASSettings
        {
            get { return m_sbasSettings; }
            set { m_sbasSettings = value; }
        }

        /// <summary>
        /// The RTK Radio settings that apply to this object.
        /// </summary>
        public IRTCSettingsRTKRadio RTKRadioSettings
        {
            get { return m_rtkRadioSettings; }
            set { m_rtkRadioSettings = value; }
        }

        /// <summary>
        /// The ITRF Epoch settings that apply to this object.
        /// </summary>
        public IRTCSettingsITRFEpoch ITRFEpochSettings
        {
            get { return m_itrfEpochSettings; }
            set { m_itrfEpochSettings = value; }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the RealtimeSettings class.
        /// </summary>
        public RealtimeSettings()
            : base()
        {
        }

        /// <summary>
        /// Copy constructor behind Clone; the base part is copied first by the base constructor.
        /// </summary>
        private RealtimeSettings(RealtimeSettings other)
            : base(other)
        {
            // This check runs only after base(other) has already received the reference.
            if (other == null)
            {
                throw new NullReferenceException("The specified RealtimeSettings is NULL.");
            }
            // Only Source, BackupSource and RTCAgeLimit are copied onto a fresh RTC settings
            // object, so any other field of the source's RTC settings keeps its default in the
            // copy.
            RTCSettings.Source = other.RTCSettings.Source;
            RTCSettings.BackupSource = other.RTCSettings.BackupSource;
            RTCSettings.RTCAgeLimit = other.RTCSettings.RTCAgeLimit;

            // Each optional block is cloned only when present, so a null in the source stays null
            // in the copy rather than becoming an empty object.
            if (other.InternetSettings != null)
            {
                InternetSettings = other.InternetSettings.Clone();
            }

            if (other.OmniSTARSettings != null)
            {
                OmniSTARSettings = other.OmniSTARSettings.Clone();
            }

            if (other.SBASSettings != null)
            {
                SBASSettings = other.SBASSettings.Clone();
            }

            if (other.RTKRadioSettings != null)
            {
                RTKRadioSettings = other.RTKRadioSettings.Clone();
            }

            if (other.ITRFEpochSettings != null)
            {
                ITRFEpochSettings = other.ITRFEpochSettings.Clone();
            }

        }

        #region String Members
        /// <summary>
        /// Returns a string representation of the object.
        /// </summary>
        /// <returns>The string representation.</returns>
        public override string ToString()
        {
            // Null members print as the literal text "null" instead of an empty slot, so the
            // output shows which correction sources are unset.
            return string.Format(CultureInfo.InvariantCulture,
                                 @"GNSS Real Time Correction:
    Settings = {0}
    InternetSettings = {1}
    OmniSTARSettings = {2}
    SBASSettings = {3}
    RTKRadioSettings = {4}
    ITRFEpochSettings = {5}",
                                 (RTCSettings != null) ? RTCSettings : "null",
                                 (InternetSettings != null) ? InternetSettings : "null",
                                 (OmniSTARSettings != null) ? OmniSTARSettings : "null",
                                 (SBASSettings != null) ? SBASSettings : "null",
                                 (RTKRadioSettings != null) ? RTKRadioSettings : "null",
                                 (ITRFEpochSettings != null) ? ITRFEpochSettings : "null");
        }
        #endregion

        #region Equality Members
        /// <summary>
        /// Keeps a deep copy of the object.
        /// </summary>
        /// <returns>The deep copy.</returns>
        public object Clone()
        {
            // The private copy constructor is reached only through this method.
            return new RealtimeSettings(this);
        }

        /// <summary>
        /// Overrides the equality operator.
        /// </summary>
        /// <param name="lhs">The left instance of RealtimeSettings.</param>
        /// <param name="rhs">The right instance of RealtimeSettings.</param>
        /// <returns></returns>
        public static bool operator ==(RealtimeSettings lhs, IRealtimeSettings rhs)
        {
            // Goes through object.Equals, which treats two nulls as equal and otherwise calls the
            // virtual Equals of the left operand.
            return Equals(lhs, rhs);
        }

        /// <summary>
        /// Overrides the not equal operator.
        /// </summary>
        /// <param name="lhs">The left instance of RealtimeSettings.</param>
        /// <param name="rhs">The right instance of RealtimeSettings.</param>
        /// <returns></returns>
        public static bool operator !=(RealtimeSettings lhs, IRealtimeSettings rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Overrides the GetHashCode method.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // A constant hash keeps equal objects on equal hashes whatever their contents, at the
            // cost of putting every instance in one bucket of a hash table.
            return 0;
        }

        /// <summary>
        /// Overrides the equals method.
        /// </summary>
        /// <param name="obj">The other instance of RealtimeSettings.</param>
        /// <returns>True if equal, false otherwise.</returns>
        public override bool Equals(object obj)
        {
            // A non-IRealtimeSettings argument arrives as null in the typed overload.
            return this.Equals(obj as IRealtimeSettings);
        }

        /// <summary>
        /// Determines whether the specified IRealtimeSettings is equal to the current object.
        /// </summary>
        /// <param name="other">The IRealtimeSettings to compare with the current object.</param>
        /// <returns>True if the specified IRealtimeSettings is equal to the current object. Otherwise, false.</returns>
        public bool Equals(IRealtimeSettings other)
        {
            // Compares member by member through object.Equals, so two null optional members count
            // as equal and one null against one set does not.
            return !ReferenceEquals(other, null) &&
                   Equals(RTCSettings, other.RTCSettings) &&
                   Equals(InternetSettings, other.InternetSettings) &&
                   Equals(OmniSTARSettings, other.OmniSTARSettings) &&
                   Equals(SBASSettings, other.SBASSettings) &&
                   Equals(RTKRadioSettings, other.RTKRadioSettings) &&
                   Equals(ITRFEpochSettings, other.ITRFEpochSettings);
        }
        #endregion
    }

}
