using System;

namespace Brimeto.GalneNix.GNSS.Core.Data.Epoch
{
    /// <summary>
    /// Define Position Solution Mode Type
    /// </summary>
    public enum PositionSolutionModeType
    {
        /// <summary>
        /// Gets solution without estimations
        /// </summary>
        None = 0,

        /// <summary>
        /// Gets old solution mode with estimations 
        /// </summary>
        Old = 1,

        /// <summary>
        /// Gets clock-only solution mode with estimations 
        /// </summary>
        ClockOnly = 2,

        /// <summary>
        /// Gets Lat Lon solution mode with estimations
        /// </summary>
        LatLon = 3,

        /// <summary>
        /// Gets Lat Lon Alt solution mode with estimations
        /// </summary>
        LatLonAlt = 4
    };
}
