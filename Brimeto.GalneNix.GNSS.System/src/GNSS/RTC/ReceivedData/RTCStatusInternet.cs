/*
 * Holds the live state of an internet correction link: server type, whether connected, the
 * connection error, bytes received and time connected. Values are set freely through properties
 * and copied by Clone through the private copy constructor. ToString prints them for diagnostics,
 * and every equality path ends in Equals(IRTCStatusInternet), which compares them field by field.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.Corrections;

namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData
{
	public class RTCStatusInternet : RTCReceivedDataBase, ICloneable, IEquatable<IRTCStatusInternet>, IEquatable<RTCStatusInternet>, IRTCReceivedData, IRTCStatusInternet, IPublishable
	{
		private InternetServerType m_server;

		private bool m_isConnected;

		private InternetConnectionError m_issue;

		private long m_bytesReceived;

		private long m_timeConnected;

		public InternetServerType ServerType
		{
			get
			{
				return m_server;
			}
			[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
			set
			{
				m_server = value;
			}
		}

		public bool IsConnected
		{
			get
			{
				return m_isConnected;
			}
			[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
			set
			{
				m_isConnected = value;
			}
		}

		public InternetConnectionError ConnectionError
		{
			get
			{
				return m_issue;
			}
			[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
			set
			{
				m_issue = value;
			}
		}

		public long BytesReceived
		{
			get
			{
				return m_bytesReceived;
			}
			[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
			set
			{
				m_bytesReceived = value;
			}
		}

		public long TimeConnected
		{
			get
			{
				return m_timeConnected;
			}
			[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
			set
			{
				m_timeConnected = value;
			}
		}

		public RTCStatusInternet()
		{
			// ConnectionError is not set here, so it keeps its enum default of zero.
			ServerType = InternetServerType.RTXSRV;
			IsConnected = false;
			BytesReceived = 0L;
			TimeConnected = 0L;
		}

		public object Clone()
		{
			return new RTCStatusInternet(this);
		}

		public override string ToString()
		{
			// Invariant culture keeps the text independent of the thread culture. A fresh instance
			// prints IsConnected=False, BytesRx=0 and TimeConnected=0.
			return string.Format(CultureInfo.InvariantCulture, "[Server={0}, IsConnected={1}, Issue={2}, BytesRx={3}, TimeConnected={4}]", new object[5]
			{
				ServerType,
				IsConnected,
				ConnectionError,
				BytesReceived,
				TimeConnected
			});
		}

		/// <summary>
		/// Both operands are the concrete type. object.Equals handles nulls and then dispatches to
		/// the virtual Equals(object).
		/// </summary>
		public static bool operator ==(RTCStatusInternet first, RTCStatusInternet second)
		{
			return object.Equals(first, second);
		}

		public static bool operator !=(RTCStatusInternet first, RTCStatusInternet second)
		{
			return !(first == second);
		}

		public override bool Equals(object other)
		{
			// The cast is to the class, not the interface, so any object of another type becomes
			// null and compares false.
			return Equals(other as RTCStatusInternet);
		}

		public bool Equals(IRTCStatusInternet other)
		{
			if (ReferenceEquals(other, null))
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			// Runtime types must match exactly, so a subclass with equal values is unequal.
			if (other.GetType() != GetType())
			{
				return false;
			}
			if (ServerType == other.ServerType && IsConnected == other.IsConnected && ConnectionError == other.ConnectionError && BytesReceived == other.BytesReceived)
			{
				return TimeConnected == other.TimeConnected;
			}
			return false;
		}

		public bool Equals(RTCStatusInternet other)
		{
			return Equals((IRTCStatusInternet)other);
		}

		public override int GetHashCode()
		{
			// A constant hash stays consistent with Equals for mutable fields, but every instance
			// lands in the same hash bucket.
			return 0;
		}

		/// <summary>
		/// Used only by Clone; the base constructor rejects a null source before this body runs.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
		private RTCStatusInternet(RTCStatusInternet other)
			: base(other)
		{
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}
			ServerType = other.ServerType;
			IsConnected = other.IsConnected;
			ConnectionError = other.ConnectionError;
			BytesReceived = other.BytesReceived;
			TimeConnected = other.TimeConnected;
		}
	}
}
