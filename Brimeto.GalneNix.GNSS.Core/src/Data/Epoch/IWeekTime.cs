using System;

namespace Brimeto.GalneNix.GNSS.Core.Data.Epoch
{
    /// <summary>
    /// Define Interface to Convert Time
    /// </summary>
    public interface IWeekTime : ICloneable
    {
        /// <summary>
        /// Gets or sets GPS Date Time
        /// </summary>
        GPSDateTime DateTime { get; set; }
    }
}
