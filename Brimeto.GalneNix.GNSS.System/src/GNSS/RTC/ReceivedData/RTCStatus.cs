/*
 * Defines the status snapshot shared by all RTC types: age, station ID, antenna type and an RTX
 * error kind. RTCStatus stores these as plain settable values and copies them through Clone and
 * the private copy constructor. Every equality entry point funnels into Equals(IRTCStatus), which
 * compares them.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Brimeto.GalneNix.Core;

namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData
{
	/// <summary>
	/// Kinds of RTX error a status can report; None is the value set by the RTCStatus constructor.
	/// </summary>
	public enum RTXErrorType
	{
		None = 0,
		MarineArea = 1,
	}

	/// <summary>Defines the interface for a class which holds real-time status information about ALL RTC types</summary>
	public interface IRTCStatus : ICloneable, IEquatable<IRTCStatus>, IRTCReceivedData
	{
		/// <summary>Age of the RTC</summary>
		int RTCAge { get; set; }

		/// <summary>The local or base station ID depending on the source type</summary>
		int StationID { get; set; }

		/// <summary>The type of antenna (1 = GPS1600, 2 = GPS1500, 3 = Old RTK Offset)</summary>
		int AntennaType { get; set; }

		/// <summary>Returns the RTXError type</summary>
		RTXErrorType RTXError { get; set; }
	}

	public class RTCStatus : RTCReceivedDataBase, ICloneable, IEquatable<IRTCStatus>, IEquatable<RTCStatus>, IRTCReceivedData, IRTCStatus, IPublishable
	{
		private int m_age;

		private int m_stationID;

		private int m_antennaType;

		private RTXErrorType m_error;

		public int RTCAge
		{
			get
			{
				return m_age;
			}
			[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
			set
			{
				m_age = value;
			}
		}

		public int StationID
		{
			get
			{
				return m_stationID;
			}
			[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
			set
			{
				m_stationID = value;
			}
		}

		public int AntennaType
		{
			get
			{
				return m_antennaType;
			}
			[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
			set
			{
				m_antennaType = value;
			}
		}

		public RTXErrorType RTXError
		{
			get
			{
				return m_error;
			}
			[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
			set
			{
				m_error = value;
			}
		}

		public RTCStatus()
		{
			// Age, station and antenna start at -1 rather than zero, so a new status does not
			// equal one reporting zeros.
			RTCAge = -1;
			StationID = -1;
			AntennaType = -1;
			RTXError = RTXErrorType.None;
		}

		public object Clone()
		{
			return new RTCStatus(this);
		}

		/// <summary>
		/// object.Equals returns true for two nulls and false for one null. Otherwise it calls
		/// first.Equals, which lands in Equals(IRTCStatus).
		/// </summary>
		public static bool operator ==(RTCStatus first, IRTCStatus second)
		{
			return object.Equals(first, second);
		}

		public static bool operator !=(RTCStatus first, IRTCStatus second)
		{
			return !(first == second);
		}

		public override bool Equals(object other)
		{
			return Equals(other as IRTCStatus);
		}

		public bool Equals(RTCStatus other)
		{
			return Equals((IRTCStatus)other);
		}

		public bool Equals(IRTCStatus other)
		{
			if (ReferenceEquals(other, null))
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			// An exact runtime type match is required, so a subclass instance never equals an
			// RTCStatus with the same values.
			if (GetType() != other.GetType())
			{
				return false;
			}
			if (RTCAge == other.RTCAge && StationID == other.StationID && AntennaType == other.AntennaType)
			{
				return RTXError == other.RTXError;
			}
			return false;
		}

		public override int GetHashCode()
		{
			// A constant hash keeps equal instances hashing alike while all four properties stay
			// mutable; hashed collections then tell entries apart by Equals alone.
			return 0;
		}

		/// <summary>
		/// Used by Clone. The base constructor runs first, so a null argument throws
		/// ArgumentNullException there before this body runs.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
		private RTCStatus(RTCStatus other)
			: base(other)
		{
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}
			RTCAge = other.RTCAge;
			StationID = other.StationID;
			AntennaType = other.AntennaType;
			RTXError = other.RTXError;
		}
	}
}
