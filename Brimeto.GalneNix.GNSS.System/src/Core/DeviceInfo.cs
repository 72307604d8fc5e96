/*
 * Holds one device's identity as plain settable properties: four text fields, a firmware flag and
 * three version descriptors. Clone builds a new instance through the protected copy constructor,
 * which copies each property in turn. The version objects are copied by reference, so the clone
 * and its source share them.
 */
using System;

namespace Brimeto.GalneNix.GNSS.System.Core
{
    /// <inheritdoc />
    public class DeviceInfo : ICloneable, IDeviceInfo
    {
        /// <inheritdoc />
        public string DeviceID { get; set; }
        /// <inheritdoc />
        public string SerialID { get; set; }
        /// <inheritdoc />
        public string Protocol { get; set; }
        /// <inheritdoc />
        public string Chipset { get; set; }

        /// <inheritdoc />
        public bool AlphaBetaFirmware { get; set; }

        /// <inheritdoc />
        public IVersionInfo ProductVersion { get; set; }
        /// <inheritdoc />
        public IVersionInfo ReferenceVersion { get; set; }
        /// <inheritdoc />
        public IVersionInfo CoreVersion { get; set; }

        /// <summary>
        /// Construct a new DeviceInfo
        /// </summary>
        public DeviceInfo()
        {
        }

        /// <inheritdoc />
        public virtual object Clone()
        {
            // Because this is typed DeviceInfo, overload resolution picks the DeviceInfo
            // constructor over the IDeviceInfo one. A subclass that does not override Clone gets
            // back a plain DeviceInfo, not an instance of its own type.
            return new DeviceInfo(this);
        }

        /// <summary>
        /// Construct a new DeviceInfo with all properties copied from another
        /// </summary>
        /// <param name="other"></param>
        protected DeviceInfo(IDeviceInfo other)
        {
            if (other == null) {
                throw new ArgumentNullException("other");
            }

            DeviceID = other.DeviceID;
            SerialID = other.SerialID;
            Protocol = other.Protocol;
            Chipset = other.Chipset;
            AlphaBetaFirmware = other.AlphaBetaFirmware;
        
            // Only references are copied here, so changing Major on the source's ProductVersion
            // also changes it on the copy.
            ProductVersion = other.ProductVersion;
            ReferenceVersion = other.ReferenceVersion;
            CoreVersion = other.CoreVersion;
        }

        /// <summary>
        /// Construct a new DeviceInfo with all properties copied from another
        /// </summary>
        /// <param name="other"></param>
        protected DeviceInfo(DeviceInfo other)
        {
            if (other == null) {
                throw new ArgumentNullException("other");
            }

            DeviceID = other.DeviceID;
            SerialID = other.SerialID;
            Protocol = other.Protocol;
            Chipset = other.Chipset;
            AlphaBetaFirmware = other.AlphaBetaFirmware;
        
            ProductVersion = other.ProductVersion;
            ReferenceVersion = other.ReferenceVersion;
            CoreVersion = other.CoreVersion;
        }
    }
}
