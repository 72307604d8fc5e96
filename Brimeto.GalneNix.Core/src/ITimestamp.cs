using System;

namespace Brimeto.GalneNix.Core
{
    /// <summary>
    /// An interface that describes a Timestamp. A Timestamp is defined as an instant in time when something occurred.
    /// </summary>
    public interface ITimestamp : ICloneable
    {
        /// <summary>
        /// The value of the timestamp.
        /// </summary>
        long Value { get; }
    }
}
