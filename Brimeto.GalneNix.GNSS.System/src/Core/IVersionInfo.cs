using System;

namespace Brimeto.GalneNix.GNSS.System.Core
{
    /// <summary>
    /// A version made of a major and a minor number, with an optional date.
    /// </summary>
    public interface IVersionInfo : ICloneable
    {
        /// <summary>The version as Major + Minor / 10000.</summary>
        decimal Value { get; set; }
        /// <summary>The version as Major + Minor / 10000.</summary>
        double DoubleValue { get; set; }
        /// <summary>The date of the version, when known.</summary>
        DateTime? Date { get; set; }
        /// <summary>The major number.</summary>
        int Major { get; set; }
        /// <summary>The minor number.</summary>
        int Minor { get; set; }

        /// <summary>True when this version is the given version or later.</summary>
        bool AtLeast(int major, int minor);
        /// <summary>True when this version is the given version and date or later.</summary>
        bool AtLeast(int major, int minor, int year, int month, int day);
        /// <summary>True when this version is the given version or later.</summary>
        bool AtLeast(IVersionInfo version);
    }
}
