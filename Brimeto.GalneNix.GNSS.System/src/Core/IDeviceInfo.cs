using System;

namespace Brimeto.GalneNix.GNSS.System.Core
{
    /// <summary>
    /// Identity and versions of a detected device.
    /// </summary>
    public interface IDeviceInfo : ICloneable
    {
        /// <summary>The device (model) identifier.</summary>
        string DeviceID { get; set; }
        /// <summary>The serial number of the device.</summary>
        string SerialID { get; set; }
        /// <summary>The protocol the device speaks.</summary>
        string Protocol { get; set; }
        /// <summary>The chipset of the device.</summary>
        string Chipset { get; set; }

        /// <summary>True when the device runs alpha or beta firmware.</summary>
        bool AlphaBetaFirmware { get; set; }

        /// <summary>The product (firmware) version.</summary>
        IVersionInfo ProductVersion { get; set; }
        /// <summary>The reference version.</summary>
        IVersionInfo ReferenceVersion { get; set; }
        /// <summary>The core version.</summary>
        IVersionInfo CoreVersion { get; set; }
    }
}
