using System;
using Brimeto.GalneNix.GNSS.System.Core;

namespace Brimeto.GalneNix.GNSS.System.GNSS.Data
{
    /// <summary>
    /// This class holds information about a device.
    /// </summary>
    public sealed class ReceiverInfo : DeviceInfo, ICloneable, IReceiverInfo
    {
        /// <summary>
        /// Constructor for default values.
        /// </summary>
        public ReceiverInfo()
        {
            // A new receiver gets ID 255 unless it is copied from another receiver info.
            ReceiverID = 255;
        }

        /// <summary>
        /// Constructor with <see cref="IDeviceInfo"/> parameter.
        /// </summary>
        public ReceiverInfo(IDeviceInfo deviceInfo) : base(deviceInfo)
        {
            // Plain device info carries no receiver ID, so the same 255 default is used.
            ReceiverID = 255;
        }

        /// <summary>
        /// Constructor with <see cref="IReceiverInfo"/> parameter.
        /// </summary>
        public ReceiverInfo(IReceiverInfo receiverInfo) : base(receiverInfo)
        {
            // The base copy runs first, then the receiver ID is taken from the source.
            ReceiverID = receiverInfo.ReceiverID;
        }

        public override object Clone()
        {
            return new ReceiverInfo(this);
        }

        /// <summary>
        /// Private and used only by Clone. Because the class is sealed, no derived copy is needed.
        /// </summary>
        private ReceiverInfo(ReceiverInfo other) : base(other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }
            ReceiverID = other.ReceiverID;
        }

        /// <inheritdoc />
        public ushort ReceiverID { get; set; }
    }
}
