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
        NoPosition = None,
        NoFix = None,

        /// <summary>
        /// Gets old solution mode with estimations 
        /// </summary>
        Old = 1,
        Synthesized = Old,

        /// <summary>
        /// Gets clock-only solution mode with estimations 
        /// </summary>
        ClockOnly = 2,
        Single = ClockOnly,

        /// <summary>
        /// Gets Lat Lon solution mode with estimations
        /// </summary>
        LatLon = 3,
        Position2D = LatLon,
        DGPS = LatLon,
        DifferentialCorrections = LatLon,

        /// <summary>
        /// Gets Lat Lon Alt solution mode with estimations
        /// </summary>
        LatLonAlt = 4,
        Position3D = LatLonAlt,
        PositionOverdetermined = LatLonAlt,
        RTKFloat = LatLonAlt,
        RTK = LatLonAlt,

        /// <summary>
        /// Gets undefined solution mode
        /// </summary>
        Undefined = 5
    };
}
