/*
 * Holds one RTX subscription record: a subscription type, start and end dates, and an exemption
 * kind. The public constructor sets both dates to GPSDateTime.GPSStartDate and both enums to None,
 * and the setters accept any dates, including an end before the start. Every equality path reaches
 * Equals(IRTCStatusRTXSubscription), which compares all four values with no runtime type check.
 * Clone copies the four fields through a private constructor.
 */
using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.Core.Data;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData
{
	public class RTCStatusRTXSubscription : RTCReceivedDataBase, ICloneable, IEquatable<IRTCStatusRTXSubscription>, IEquatable<RTCStatusRTXSubscription>, IRTCReceivedData, IPublishable, IRTCStatusRTXSubscription
	{
		private RTXSubscriptionType _type;

		private DateTime _startDate;

		private DateTime _endDate;

		private RTXExemptionType _exemption;

		public RTXSubscriptionType Type
		{
			get
			{
				return this._type;
			}
			set
			{
				this._type = value;
			}
		}

		public DateTime StartDate
		{
			get
			{
				return this._startDate;
			}
			set
			{
				this._startDate = value;
			}
		}

		public DateTime EndDate
		{
			get
			{
				return this._endDate;
			}
			set
			{
				this._endDate = value;
			}
		}

		public RTXExemptionType Exemption
		{
			get
			{
				return this._exemption;
			}
			set
			{
				this._exemption = value;
			}
		}

		public RTCStatusRTXSubscription()
		{
			this.Type = RTXSubscriptionType.None;
			this.StartDate = GPSDateTime.GPSStartDate;
			this.EndDate = GPSDateTime.GPSStartDate;
			this.Exemption = RTXExemptionType.None;
		}

		public static bool operator ==(RTCStatusRTXSubscription first, IRTCStatusRTXSubscription second)
		{
			return object.Equals(first, second);
		}

		public static bool operator !=(RTCStatusRTXSubscription first, IRTCStatusRTXSubscription second)
		{
			return !(first == second);
		}

		public override bool Equals(object other)
		{
			return this.Equals(other as IRTCStatusRTXSubscription);
		}

		public bool Equals(RTCStatusRTXSubscription other)
		{
			return this.Equals(other as IRTCStatusRTXSubscription);
		}

		public bool Equals(IRTCStatusRTXSubscription other)
		{
			if (object.ReferenceEquals(other, null))
			{
				return false;
			}
			// The dates go through object.Equals, which boxes each DateTime and compares ticks
			// only. As a result, two equal instants that differ only in DateTimeKind count as
			// equal.
			return object.ReferenceEquals(this, other) || (this.Type == other.Type && object.Equals(this.StartDate, other.StartDate) && object.Equals(this.EndDate, other.EndDate) && this.Exemption == other.Exemption);
		}

		public override int GetHashCode()
		{
			return 0;
		}

		public object Clone()
		{
			return new RTCStatusRTXSubscription(this);
		}

		private RTCStatusRTXSubscription(RTCStatusRTXSubscription other)
			: base(other)
		{
			if (other == null)
			{
				throw new ArgumentNullException(Resources._source);
			}
			// DateTime and the enums are value types, so the copied values share no state with the
			// source.
			Type = other.Type;
			StartDate = other.StartDate;
			EndDate = other.EndDate;
			Exemption = other.Exemption;
		}
	}
}
