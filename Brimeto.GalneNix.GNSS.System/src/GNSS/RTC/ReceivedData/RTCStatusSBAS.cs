/*
 * Keeps the satellite details of one SBAS status report as a read-only collection, which may be
 * null. The public constructor wraps the caller's array, while Clone's private constructor copies
 * the element references into a fresh array. A clone therefore shares the SatelliteDetails objects
 * but not the array. Equality compares the lists element by element by reference, which makes a
 * clone equal to its source.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.Core.Data;

namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData
{
	public class RTCStatusSBAS : RTCReceivedDataBase, ICloneable, IEquatable<IRTCStatusSBAS>, IEquatable<RTCStatusSBAS>, IRTCReceivedData, IPublishable, IRTCStatusSBAS
	{
		private ReadOnlyCollection<SatelliteDetails> _svDetails;

		public ReadOnlyCollection<SatelliteDetails> Satellites
		{
			get
			{
				return this._svDetails;
			}
		}

		/// <summary>
		/// ReadOnlyCollection wraps the array without copying it, so later writes to the caller's
		/// array show through Satellites. A null array leaves Satellites null.
		/// </summary>
		public RTCStatusSBAS(SatelliteDetails[] svDetails)
		{
			if (svDetails != null)
			{
				this._svDetails = new ReadOnlyCollection<SatelliteDetails>(svDetails);
			}
		}

		public object Clone()
		{
			return new RTCStatusSBAS(this);
		}

		public static bool operator ==(RTCStatusSBAS first, IRTCStatusSBAS second)
		{
			return object.Equals(first, second);
		}

		public static bool operator !=(RTCStatusSBAS first, IRTCStatusSBAS second)
		{
			return !(first == second);
		}

		public override bool Equals(object other)
		{
			return this.Equals(other as IRTCStatusSBAS);
		}

		public bool Equals(RTCStatusSBAS other)
		{
			return this.Equals(other as IRTCStatusSBAS);
		}

		public bool Equals(IRTCStatusSBAS other)
		{
			if (object.ReferenceEquals(other, null))
			{
				return false;
			}
			// Continues on identity or matching runtime type. Both lists null counts as equal; one
			// null and one non-null does not; two non-null lists must first match in length.
			if (object.ReferenceEquals(this, other) || !(base.GetType() != other.GetType()))
			{
				if (this.Satellites == null && other.Satellites == null)
				{
					return true;
				}
				if (this.Satellites != null && other.Satellites != null)
				{
					if (this.Satellites.Count != other.Satellites.Count)
					{
						return false;
					}
					for (int i = 0; i < this.Satellites.Count; i++)
					{
						// Elements are matched by reference and in order, so separate
						// SatelliteDetails objects with equal contents make the lists unequal.
						if (!object.ReferenceEquals(this.Satellites[i], other.Satellites[i]))
						{
							return false;
						}
					}
					return true;
				}
			}
			return false;
		}

		public override int GetHashCode()
		{
			return 0;
		}

		private RTCStatusSBAS(RTCStatusSBAS other)
			: base(other)
		{
			if (other == null)
			{
				throw new ArgumentNullException(Resources._source);
			}
			if (other.Satellites != null)
			{
				if (other.Satellites.Count == 0)
				{
					// An empty source gets its own empty array instead of sharing the source's
					// collection.
					_svDetails = new ReadOnlyCollection<SatelliteDetails>(new List<SatelliteDetails>().ToArray());
					return;
				}
				// CopyTo fills the new array with the same element references. For example, a
				// three-item source yields a three-slot array pointing at the same three objects,
				// so the clone still equals the source.
				SatelliteDetails[] details = new SatelliteDetails[other.Satellites.Count];
				other.Satellites.CopyTo(details, 0);
				_svDetails = new ReadOnlyCollection<SatelliteDetails>(details);
			}
			else
			{
				_svDetails = null;
			}
		}
	}
}
