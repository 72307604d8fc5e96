/*
 * Holds OmniSTAR correction settings: service, satellite, frequency in hertz and data rate. Clone
 * rebuilds the settings through the private four-argument constructor, and Equals compares all
 * four values.
 */
using System;
using System.Globalization;
using Brimeto.GalneNix.GNSS.Core.Constants;
using Brimeto.GalneNix.GNSS.Core.Data;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.Settings
{
	public class RTCSettingsOmniSTAR : IEquatable<IRTCSettingsOmniSTAR>, IRTCSettingsOmniSTAR
	{
		private OmniSTARServiceType m_service;

		private OmniSTARSatelliteType m_satellite;

		private uint m_frequencyHz;

		private ushort m_dataRate;

		public OmniSTARServiceType Service
		{
			get
			{
				return m_service;
			}
			set
			{
				m_service = value;
			}
		}

		public OmniSTARSatelliteType Satellite
		{
			get
			{
				return m_satellite;
			}
			set
			{
				m_satellite = value;
			}
		}

		public uint FrequencyHz
		{
			get
			{
				return m_frequencyHz;
			}
			set
			{
				m_frequencyHz = value;
			}
		}

		public ushort DataRate
		{
			get
			{
				return m_dataRate;
			}
			set
			{
				m_dataRate = value;
			}
		}

		public RTCSettingsOmniSTAR()
		{
			// Defaults to the XP service with no satellite chosen, and with zero frequency and
			// data rate.
			Service = OmniSTARServiceType.XP;
			Satellite = OmniSTARSatelliteType.Unspecified;
			FrequencyHz = 0u;
			DataRate = 0;
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "[Service={0}, Satellite={1}, Hz={2}, DataRate={3}]", new object[4]
			{
				Service,
				Satellite,
				FrequencyHz,
				DataRate
			});
		}

		public virtual IRTCSettingsOmniSTAR Clone()
		{
			return new RTCSettingsOmniSTAR(Service, Satellite, FrequencyHz, DataRate);
		}

		public override int GetHashCode()
		{
			// A constant hash stays consistent with this interface-based Equals across
			// implementations.
			return 0;
		}

		/// <summary>
		/// Used by Clone; the arguments are stored as given, with no range checks.
		/// </summary>
		private RTCSettingsOmniSTAR(OmniSTARServiceType service, OmniSTARSatelliteType satellite, uint frequencyHz, ushort dataRate)
		{
			Service = service;
			Satellite = satellite;
			FrequencyHz = frequencyHz;
			DataRate = dataRate;
		}

		/// <summary>
		/// The right operand is the interface, so a concrete instance can be compared with any
		/// implementation; object.Equals handles nulls.
		/// </summary>
		public static bool operator ==(RTCSettingsOmniSTAR lhs, IRTCSettingsOmniSTAR rhs)
		{
			return object.Equals(lhs, rhs);
		}

		public static bool operator !=(RTCSettingsOmniSTAR lhs, IRTCSettingsOmniSTAR rhs)
		{
			return !(lhs == rhs);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as IRTCSettingsOmniSTAR);
		}

		public bool Equals(IRTCSettingsOmniSTAR other)
		{
			if (ReferenceEquals(other, null))
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			// No runtime type check is made, so any IRTCSettingsOmniSTAR implementation with the
			// same four values compares equal.
			if (Service == other.Service && Satellite == other.Satellite && FrequencyHz == other.FrequencyHz)
			{
				return DataRate == other.DataRate;
			}
			return false;
		}
	}
}
