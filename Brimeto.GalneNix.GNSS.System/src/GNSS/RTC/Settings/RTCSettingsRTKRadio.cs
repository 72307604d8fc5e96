/*
 * Holds RTK radio settings: flags, RTK mode, application, INS mode, station ID, radio enable,
 * channel and base mode. The default constructor sets up a base station, and Clone copies all
 * eight values through the private constructor. Equals requires the same runtime type and then
 * compares each value.
 */
using System;
using System.Globalization;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.Settings
{
	public class RTCSettingsRTKRadio : IEquatable<IRTCSettingsRTKRadio>, IRTCSettingsRTKRadio
	{
		private RTKRadioFlagType m_flags;

		private RTKRadioModeType m_rtkMode;

		private RTKRadioApplicationType m_application;

		private RTKRadioINSModeType m_insMode;

		private int m_stationID;

		private bool m_isRadioEnabled;

		private int m_channelID;

		private RTKRadioBaseModeType m_baseMode;

		public RTKRadioFlagType RTKFlags
		{
			get
			{
				return m_flags;
			}
			set
			{
				m_flags = value;
			}
		}

		public RTKRadioModeType RTKMode
		{
			get
			{
				return m_rtkMode;
			}
			set
			{
				m_rtkMode = value;
			}
		}

		public RTKRadioApplicationType RTKApplication
		{
			get
			{
				return m_application;
			}
			set
			{
				m_application = value;
			}
		}

		public RTKRadioINSModeType INSMode
		{
			get
			{
				return m_insMode;
			}
			set
			{
				m_insMode = value;
			}
		}

		public int StationID
		{
			get
			{
				return m_stationID;
			}
			set
			{
				m_stationID = value;
			}
		}

		public bool EnableRTKRadio
		{
			get
			{
				return m_isRadioEnabled;
			}
			set
			{
				m_isRadioEnabled = value;
			}
		}

		public int RTKRadioChannelID
		{
			get
			{
				return m_channelID;
			}
			set
			{
				m_channelID = value;
			}
		}

		public RTKRadioBaseModeType RTKRadioBaseMode
		{
			get
			{
				return m_baseMode;
			}
			set
			{
				m_baseMode = value;
			}
		}

		public override string ToString()
		{
			// Prints all eight values in property order; for example, a default instance shows
			// Station=900, Enable=True, Chan=0.
			return string.Format(CultureInfo.InvariantCulture, "[Flags={0}, RTKMode={1}, Application={2}, INSMode={3}, Station={4}, Enable={5}, Chan={6}, BaseMode={7}]", new object[8]
			{
				RTKFlags,
				RTKMode,
				RTKApplication,
				INSMode,
				StationID,
				EnableRTKRadio,
				RTKRadioChannelID,
				RTKRadioBaseMode
			});
		}

		public RTCSettingsRTKRadio()
		{
			// Defaults are no flags, base mode, unspecified application, non-inertial, station
			// 900, radio enabled on channel 0, and automatic base mode.
			RTKFlags = RTKRadioFlagType.NONE;
			RTKMode = RTKRadioModeType.BASE;
			RTKApplication = RTKRadioApplicationType.Unspecified;
			INSMode = RTKRadioINSModeType.NON_INERTIAL;
			StationID = 900;
			EnableRTKRadio = true;
			RTKRadioChannelID = 0;
			RTKRadioBaseMode = RTKRadioBaseModeType.AUTO;
		}

		/// <summary>
		/// Positional constructor used by Clone. stationID and channelID are both int, so swapping
		/// them at a call site would compile and silently exchange the values.
		/// </summary>
		private RTCSettingsRTKRadio(RTKRadioFlagType flags, RTKRadioModeType rtkMode, RTKRadioApplicationType application, RTKRadioINSModeType insMode, int stationID, bool isRadioEnabled, int channelID, RTKRadioBaseModeType baseMode)
		{
			RTKFlags = flags;
			RTKMode = rtkMode;
			RTKApplication = application;
			INSMode = insMode;
			StationID = stationID;
			EnableRTKRadio = isRadioEnabled;
			RTKRadioChannelID = channelID;
			RTKRadioBaseMode = baseMode;
		}

		public virtual IRTCSettingsRTKRadio Clone()
		{
			// The argument order must match the private constructor's parameter order.
			return new RTCSettingsRTKRadio(RTKFlags, RTKMode, RTKApplication, INSMode, StationID, EnableRTKRadio, RTKRadioChannelID, RTKRadioBaseMode);
		}

		/// <summary>
		/// object.Equals returns true for two nulls and otherwise defers to the virtual Equals of
		/// first.
		/// </summary>
		public static bool operator ==(RTCSettingsRTKRadio first, IRTCSettingsRTKRadio second)
		{
			return object.Equals(first, second);
		}

		public static bool operator !=(RTCSettingsRTKRadio first, IRTCSettingsRTKRadio second)
		{
			return !(first == second);
		}

		/// <summary>
		/// Objects of a non-matching type cast to null and compare false.
		/// </summary>
		public override bool Equals(object other)
		{
			return Equals(other as IRTCSettingsRTKRadio);
		}

		public bool Equals(IRTCSettingsRTKRadio other)
		{
			if (ReferenceEquals(other, null))
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			if (GetType() != other.GetType())
			{
				return false;
			}
			// Every property takes part. A field added to the class must also be added here, to
			// Clone and to the private constructor, or copies will not stay equal.
			if (RTKFlags == other.RTKFlags && RTKMode == other.RTKMode && RTKApplication == other.RTKApplication && INSMode == other.INSMode && StationID == other.StationID && EnableRTKRadio == other.EnableRTKRadio && RTKRadioChannelID == other.RTKRadioChannelID)
			{
				return RTKRadioBaseMode == other.RTKRadioBaseMode;
			}
			return false;
		}

		public override int GetHashCode()
		{
			// A constant hash stays consistent with Equals while every property is mutable.
			return 0;
		}
	}
}
