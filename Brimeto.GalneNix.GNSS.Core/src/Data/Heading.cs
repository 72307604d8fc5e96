using System.Linq;

namespace Brimeto.GalneNix.GNSS.Core.Data
{
	/// <summary>
	/// This class represents the information that describes a device heading.
	/// </summary>
	public sealed class Heading
	{
		#region Member variables
		/// <summary>
		/// Both headings are in degrees from true north, with north at 0.0 and east at 90.0. After
		/// construction they can only be changed by creating a new instance.
		/// </summary>
		private double _dblLockedHeading = 0.0;
		private double _dblUnlockedHeading = 0.0;
		#endregion

		#region Member properties
		/// <summary>
		/// Provides the heading reference from true north when the heading is locked to the ground.
		/// </summary>
		public double Locked
		{
			get { return _dblLockedHeading; }
			private set { _dblLockedHeading = value; }
		}
		/// <summary>
		/// Provides the heading reference from true north when the heading is free from the ground.
		/// </summary>
		public double Unlocked
		{
			get { return _dblUnlockedHeading; }
			private set { _dblUnlockedHeading = value; }
		}
		#endregion

		#region Construction and Cloning
		/// <summary>
		/// Standard constructor for class.
		/// </summary>
		/// <param name="lockedHeading">Heading from true north when the device is lockedto the ground.</param>
		/// <param name="unlockedHeading">Heading from true north when the device is free from the ground.</param>
		public Heading(double lockedHeading, double unlockedHeading)
		{
			Locked = lockedHeading;
			Unlocked = unlockedHeading;
		}
		/// <summary>
		/// Provides an interface for cloning an existing heading instance.
		/// </summary>
		/// <param name="other">Provides the heading instance that is to be cloned.</param>
		public Heading(Heading other)
		{
			Locked = other.Locked;
			Unlocked = other.Unlocked;
		}
		#endregion
	}
}
