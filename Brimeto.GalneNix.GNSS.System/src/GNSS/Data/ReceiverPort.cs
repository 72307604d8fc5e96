using System;

namespace Brimeto.GalneNix.GNSS.System.GNSS.Data
{
	/// <summary>
	/// Defines a port on the receiver
	/// </summary>
	public abstract class ReceiverPort : ICloneable, IEquatable<ReceiverPort>
	{
		/// <summary>
		/// Defines the index of the communication port on the receiver to which the device is connected
		/// </summary>
		public int PortIndex { get; private set; }

		/// <summary>
		/// Values are single bits so they can be combined, for example Connected | NMEAOutput gives
		/// 3.
		/// </summary>
		[Flags]
		public enum PortCapabilitiesType
		{
			None = 0,
			Connected = 1 << 0,
			NMEAInput = Connected,
			NMEAOutput = 1 << 1
		}

		/// <summary>
		/// Gets or sets the capabilities of the port
		/// </summary>
		/// <remarks>
		/// The capabilities are a bitmask where each bit indictates that a port is capable
		/// of using particular protocol.  This allows the application to request particular
		/// messages only be sent through the port which is listed as supporting that communications
		/// protocol.
		/// </remarks>
		public PortCapabilitiesType PortCapabilities { get; set; }

		/// <summary>
		/// Used by the private copy constructors of the derived types so Clone carries both index
		/// and capabilities.
		/// </summary>
		protected ReceiverPort(ReceiverPort other)
		{
			if(other == null)
				throw new ArgumentNullException("other");

			PortIndex = other.PortIndex;
			PortCapabilities = other.PortCapabilities;
		}

		/// <summary>
		/// Override of == operator
		/// </summary>
		public static bool operator ==(ReceiverPort first, ReceiverPort second)
		{
			// object.Equals handles null on either side before calling the virtual Equals, so two
			// nulls compare equal.
			return object.Equals(first, second);
		}

		/// <summary>
		/// Override of != operator
		/// </summary>
		public static bool operator !=(ReceiverPort first, ReceiverPort second)
		{
			return (first == second) == false;
		}

		/// <summary>
		/// Comparison of objects types and port index
		/// </summary>
		public override bool Equals(object other)
		{
			return Equals(other as ReceiverPort);
		}

		public bool Equals(ReceiverPort other)
		{
			bool others_is_null = object.ReferenceEquals(other, null);

			if (others_is_null)
				return false;

			if (object.ReferenceEquals(this, other))
				return true;

			// Ports of different concrete types are never equal, even when they share an index.
			if (GetType() != other.GetType())
				return false;

			// Only the index is compared, so two ports differing only in capabilities are equal.
			return (PortIndex == other.PortIndex);
		}

		public override int GetHashCode()
		{
			// A constant keeps the hash consistent with Equals whatever is compared, but every
			// port lands in the same hash bucket.
			return 0;
		}

		/// <summary>
		/// Default constructor with port index set
		/// </summary>
		protected ReceiverPort(int portIndex)
		{
			PortIndex = portIndex;
			PortCapabilities = PortCapabilitiesType.None;
		}

		protected ReceiverPort(int portIndex, PortCapabilitiesType capabilities)
		{
			PortIndex = portIndex;
			PortCapabilities = capabilities;
		}

		public abstract object Clone();
	}
}
