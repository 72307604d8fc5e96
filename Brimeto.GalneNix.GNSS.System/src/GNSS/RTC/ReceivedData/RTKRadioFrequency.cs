/*
 * Describes one RTK radio channel by its ID, its frequency and whether it is selected, with a
 * Clone that copies all three values through a private constructor and no equality members of its
 * own.
 */
using System;
using Brimeto.GalneNix.Core;

namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData
{
	public class RTKRadioFrequency : RTCReceivedDataBase, ICloneable, IRTCReceivedData, IPublishable, IRTKRadioFrequency
	{
		private int _channelId;

		private double _frequency;

		private bool _isSelected;

		public int ChannelID
		{
			get
			{
				return this._channelId;
			}
			set
			{
				this._channelId = value;
			}
		}

		public double Frequency
		{
			get
			{
				return this._frequency;
			}
			set
			{
				this._frequency = value;
			}
		}

		public bool IsSelected
		{
			get
			{
				return this._isSelected;
			}
			set
			{
				this._isSelected = value;
			}
		}

		public RTKRadioFrequency()
		{
			// ChannelID starts at -1, so a default instance differs from one set to channel 0.
			this.ChannelID = -1;
			this.Frequency = 0.0;
			this.IsSelected = false;
		}

		public object Clone()
		{
			return new RTKRadioFrequency(this);
		}

		private RTKRadioFrequency(RTKRadioFrequency other)
			: base(other)
		{
			if (other == null)
			{
				throw new ArgumentNullException(Resources._source);
			}
			ChannelID = other.ChannelID;
			Frequency = other.Frequency;
			IsSelected = other.IsSelected;
		}
	}
}
