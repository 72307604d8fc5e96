/*
 * Holds SBAS correction settings, namely whether test mode is allowed. Clone copies that flag
 * through a private constructor, and Equals compares it after requiring the same runtime type.
 */
using System;
using System.Globalization;

namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.Settings
{
	public class RTCSettingsSBAS : IEquatable<IRTCSettingsSBAS>, IRTCSettingsSBAS
	{
		private bool m_allowTestMode;

		public bool AllowTestMode
		{
			get
			{
				return m_allowTestMode;
			}
			set
			{
				m_allowTestMode = value;
			}
		}

		public override string ToString()
		{
			// A default instance prints [testMode=False].
			return string.Format(CultureInfo.InvariantCulture, "[testMode={0}]", new object[1]
			{
				AllowTestMode
			});
		}

		public RTCSettingsSBAS()
		{
			// Test mode is off unless a caller enables it.
			AllowTestMode = false;
		}

		public virtual IRTCSettingsSBAS Clone()
		{
			return new RTCSettingsSBAS(AllowTestMode);
		}

		private RTCSettingsSBAS(bool allowTestMode)
		{
			AllowTestMode = allowTestMode;
		}

		public override int GetHashCode()
		{
			// A constant hash, consistent with Equals.
			return 0;
		}

		public static bool operator ==(RTCSettingsSBAS lhs, IRTCSettingsSBAS rhs)
		{
			return object.Equals(lhs, rhs);
		}

		public static bool operator !=(RTCSettingsSBAS lhs, IRTCSettingsSBAS rhs)
		{
			return !(lhs == rhs);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as IRTCSettingsSBAS);
		}

		public bool Equals(IRTCSettingsSBAS other)
		{
			if (ReferenceEquals(other, null))
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			// A subclass never equals a base instance, even with the same flag.
			if (other.GetType() != GetType())
			{
				return false;
			}
			return AllowTestMode == other.AllowTestMode;
		}
	}
}
