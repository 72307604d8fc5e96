using System;

namespace Brimeto.GalneNix.GNSS.Core.Algorithms
{
    /// <summary>
    /// A class for performing distance conversions.
    /// </summary>
    public class DistanceConverter
    {
        /// <summary>
        /// Factor converting degrees into radians.
        /// </summary>
        public const double Deg2Rad = Constants.GNSSConstants.GPS.DEG2RAD;

        /// <summary>
        /// Calculates the distance (in kilometers) between two lat/longs
        /// </summary>
        /// <param name="latRadians1">The first point's latitude</param>
        /// <param name="longRadians1">The first point's longitude</param>
        /// <param name="latRadians2">The second point's latitude</param>
        /// <param name="longRadians2">The second point's longitude</param>
        /// <returns>The distance between the two points in kilometers</returns>
        public static double FromPositionKM(double latRadians1, double longRadians1, double latRadians2, double longRadians2)
        {
            // Haversine formula on a sphere of radius 6371 km; inputs must be radians, so degree
            // values have to be scaled by GNSSConstants.GPS.DEG2RAD first.
            double deltaLatRadians = latRadians2 - latRadians1;
            double deltaLongRadians = longRadians2 - longRadians1;
            double a = Math.Sin(deltaLatRadians/2)*Math.Sin(deltaLatRadians/2)
                + Math.Cos(latRadians1)*Math.Cos(latRadians2)*Math.Sin(deltaLongRadians/2)*Math.Sin(deltaLongRadians/2);
            // Atan2 of sqrt(a) and sqrt(1-a) gives the central angle; for points 1 degree of
            // latitude apart c is about 0.01745 and the result about 111.2 km.
            double c = 2*Math.Atan2(Math.Sqrt(a), Math.Sqrt(1-a));
            return 6371*c;
        }
    }
}
