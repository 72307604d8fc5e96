/*
 * Stores one OmniSTAR status record of service, status, satellite, frequency, data rate, error
 * rate and signal-to-noise values, all freely settable. Equality funnels through
 * Equals(IRTCStatusOmniSTAR), which also demands the same runtime type, so another
 * IRTCStatusOmniSTAR implementation holding identical values is never equal. Clone builds a
 * field-by-field copy through the private copy constructor.
 */
using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.Core.Constants;
using Brimeto.GalneNix.GNSS.Core.Data;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData
{
	public class RTCStatusOmniSTAR : RTCReceivedDataBase, ICloneable, IEquatable<IRTCStatusOmniSTAR>, IEquatable<RTCStatusOmniSTAR>, IRTCReceivedData, IRTCStatusOmniSTAR, IPublishable
	{
		private OmniSTARServiceType _service;

		private OmniSTARStatusType _status;

		private OmniSTARSatelliteType _svId;

		private uint _freq;

		private ushort _dataRate;

		private int _errorRate;

		private double _snr;

		public OmniSTARServiceType Service
		{
			get
			{
				return this._service;
			}
			set
			{
				this._service = value;
			}
		}

		public OmniSTARStatusType Status
		{
			get
			{
				return this._status;
			}
			set
			{
				this._status = value;
			}
		}

		public OmniSTARSatelliteType SVID
		{
			get
			{
				return this._svId;
			}
			set
			{
				this._svId = value;
			}
		}

		public uint FrequencyHz
		{
			get
			{
				return this._freq;
			}
			set
			{
				this._freq = value;
			}
		}

		public ushort DataRate
		{
			get
			{
				return this._dataRate;
			}
			set
			{
				this._dataRate = value;
			}
		}

		public int ErrorRate
		{
			get
			{
				return this._errorRate;
			}
			set
			{
				this._errorRate = value;
			}
		}

		public double SNR
		{
			get
			{
				return this._snr;
			}
			set
			{
				this._snr = value;
			}
		}

		public RTCStatusOmniSTAR()
		{
			this.Service = OmniSTARServiceType.None;
			this.Status = OmniSTARStatusType.Off;
			this.SVID = OmniSTARSatelliteType.None;
			this.FrequencyHz = 0u;
			this.DataRate = 0;
			// ErrorRate defaults to -1 rather than 0, so a fresh instance does not compare equal
			// to one whose rate was set to 0.
			this.ErrorRate = -1;
			this.SNR = 0.0;
		}

		public object Clone()
		{
			return new RTCStatusOmniSTAR(this);
		}

		public static bool operator ==(RTCStatusOmniSTAR first, IRTCStatusOmniSTAR second)
		{
			return object.Equals(first, second);
		}

		public static bool operator !=(RTCStatusOmniSTAR first, IRTCStatusOmniSTAR second)
		{
			return !(first == second);
		}

		public override bool Equals(object other)
		{
			return this.Equals(other as IRTCStatusOmniSTAR);
		}

		public bool Equals(RTCStatusOmniSTAR other)
		{
			return this.Equals(other as IRTCStatusOmniSTAR);
		}

		public bool Equals(IRTCStatusOmniSTAR other)
		{
			if (object.ReferenceEquals(other, null))
			{
				return false;
			}
			// SVID goes through object.Equals, which boxes both values and calls Equals on the
			// first. SNR compares with ==, so a NaN SNR makes two separate instances unequal.
			return object.ReferenceEquals(this, other) || (!(base.GetType() != other.GetType()) && this.Service == other.Service && this.Status == other.Status && object.Equals(this.SVID, other.SVID) && this.FrequencyHz == other.FrequencyHz && this.DataRate == other.DataRate && this.ErrorRate == other.ErrorRate && this.SNR == other.SNR);
		}

		public override int GetHashCode()
		{
			return 0;
		}

		private RTCStatusOmniSTAR(RTCStatusOmniSTAR other)
			: base(other)
		{
			if (other == null)
			{
				throw new ArgumentNullException(Resources._source);
			}
			// Status is read into a local first and assigned after FrequencyHz. Each setter only
			// stores its own field, so this order yields the same copy as any other order.
			OmniSTARStatusType status = other.Status;
			Service = other.Service;
			SVID = other.SVID;
			FrequencyHz = other.FrequencyHz;
			Status = status;
			DataRate = other.DataRate;
			ErrorRate = other.ErrorRate;
			SNR = other.SNR;
		}
	}
}
