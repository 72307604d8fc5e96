/*
 * Adds time-correlated random offsets to a position so that its error grows to a requested
 * horizontal and vertical size. The constructor seeds the three metre offsets, and each Dither
 * call ages them as a first-order Gauss-Markov process: the old offset is kept with weight
 * exp(-dt/tau) and fresh noise is added with weight sqrt(1-exp(-2dt/tau)). The reported sigmas are
 * then scaled up to match the requested precision. State is carried between calls in the offsets
 * and lastTime, so calls must come in time order.
 */
using System;

namespace Brimeto.GalneNix.GNSS.Core.Algorithms
{
    // Adds GPS-like noise onto a GPS position.
    public class PositionDithering
    {
        private readonly double goalHorizPrecisionM;
        private readonly double goalVertPrecisionM;

        // Correlation can be controlled by changing the time constants.
        private readonly double tauHorizontal = 15;
        private readonly double tauVertical = 15;

        // generated correlated errors
        private double deltaLatM;
        private double deltaLonM;
        private double deltaAltM;

        /// <summary>
        /// Zero means no earlier epoch, so the first call uses a time step of 0.
        /// </summary>
        private double lastTime;

        private readonly Random random = new Random();

        public PositionDithering(double horizPrecision, double vertPrecision)
        {
            goalHorizPrecisionM = horizPrecision;
            goalVertPrecisionM = vertPrecision;

            deltaLatM = CalcRandom() * goalHorizPrecisionM * 0.001;
            deltaLonM = CalcRandom() * goalHorizPrecisionM * 0.001;
            deltaAltM = CalcRandom() * goalVertPrecisionM * 0.001;
        }

        /// <summary>
        /// Returns true if either axis was dithered; the position and sigmas are written back only
        /// then. Latitude and longitude are in radians and altitude is in metres.
        /// </summary>
        public bool Dither(ushort gpsWeek, uint gpsTimeOfWeekMS, ref double latitude, ref double longitude, ref double altitude, ref double sigmaEast, ref double sigmaNorth, ref double sigmaUp)
        {
            bool dithered = false;

            double deltaTime = 0;
            double varTimeConstant = 0;
            double covTimeConstant = 0;

            double lambdaHoriz = 1;
            double lambdaVert = 1;

            double sqrVarEast = sigmaEast * sigmaEast;
            double sqrVarNorth = sigmaNorth * sigmaNorth;
            double sqrVarUp = sigmaUp * sigmaUp;

            // Time in second, so dividing by 1000.
            double currentTime = (uint)(gpsWeek * 7 * 24 * 3600) + (gpsTimeOfWeekMS / 1000.0);

            // Sigmas below 1 count as 1, which keeps the share and ratio divisions away from zero.
            if (sqrVarEast < 1)
                sqrVarEast = 1;

            if (sqrVarNorth < 1)
                sqrVarNorth = 1;

            if (sqrVarUp < 1)
                sqrVarUp = 1;

            // On the first call deltaTime stays 0, so the time constant is 1 and the noise weight
            // is 0; the seeded offsets pass through unchanged.
            if (lastTime > 0)
            {
                deltaTime = currentTime - lastTime;
            }

            lastTime = currentTime;

            if (goalHorizPrecisionM > 0)
            {
                varTimeConstant = Math.Exp(-deltaTime / tauHorizontal);
                covTimeConstant = Math.Sqrt(1 - varTimeConstant * varTimeConstant);

                double goalVar = goalHorizPrecisionM * goalHorizPrecisionM;
                double sumVar = sqrVarEast + sqrVarNorth;

                // Only the missing variance is added as noise. Example: a goal of 3 gives a goal
                // variance of 9; sigmas of 1 and 1 sum to 2, so sigmaX = sqrt(3.5) and lambdaHoriz
                // = 4.5.
                if (goalVar > sumVar)
                {
                    double sigmaScale = goalVar - sumVar;
                    double sigmaX = (Math.Sqrt(sigmaScale * 0.5));
                    lambdaHoriz = goalVar / sumVar;

                    double eastShare = sqrVarEast / sumVar;
                    double northShare = sqrVarNorth / sumVar;

                    deltaLatM = (deltaLatM * varTimeConstant) + (covTimeConstant * sigmaX * eastShare * CalcRandom());
                    deltaLonM = (deltaLonM * varTimeConstant) + (covTimeConstant * sigmaX * northShare * CalcRandom());
                    dithered = true;
                }
                else
                {
                    lambdaHoriz = 1;

                    // When the receiver is already at the goal, the offsets restart from zero
                    // rather than decaying.
                    deltaLatM = 0;
                    deltaLonM = 0;
                }
            }

            /* Same as above, but for height
            */
            if (goalVertPrecisionM > 0)
            {
                varTimeConstant = Math.Exp(-deltaTime / tauVertical);
                covTimeConstant = Math.Sqrt(1 - varTimeConstant * varTimeConstant);

                double goalVarU = goalVertPrecisionM * goalVertPrecisionM;

                if (goalVarU > sqrVarUp)
                {
                    double sigmaScaleU = goalVarU - sqrVarUp;
                    lambdaVert = goalVarU / sqrVarUp;

                    deltaAltM = (deltaAltM * varTimeConstant) + (covTimeConstant * Math.Sqrt(sigmaScaleU) * CalcRandom());
                    dithered = true;
                }
                else
                {
                    lambdaVert = 1;

                    deltaAltM = 0;
                }
            }

            // Add the correlated delta positions to the GPS positions
            if (dithered)
            {
                double latitudeInRad = latitude;
                double longitudeInRad = longitude;
                double altitudeInM = altitude;

                // Metre offsets become radians using the 6378137 m radius; deltaLonM is added to
                // latitude, and deltaLatM to longitude.
                latitudeInRad = latitudeInRad + (deltaLonM / 6378137);
                altitudeInM = altitudeInM + deltaAltM;

                // Within 0.1 rad of either pole the cosine is fixed at cos(pi/2 - 0.1), which avoids
                // dividing by a cosine near zero close to the poles.
                if (Math.Abs(latitudeInRad) > Math.PI / 2 - 0.1)
                {

                    longitudeInRad = longitudeInRad + (deltaLatM / (6378137 * Math.Cos(Math.PI / 2 - 0.1)));
                }
                else
                {
                    longitudeInRad = longitudeInRad + (deltaLatM / (6378137 * Math.Cos(latitudeInRad)));
                }

                // Scaling by lambda makes the reported variance match the goal; in the example
                // each sigma becomes sqrt(4.5), about 2.12, and the two sum to 9.
                sqrVarEast *= lambdaHoriz;
                sqrVarNorth *= lambdaHoriz;
                sqrVarUp *= lambdaVert;

                sigmaEast = Math.Sqrt(sqrVarEast);
                sigmaNorth = Math.Sqrt(sqrVarNorth);
                sigmaUp = Math.Sqrt(sqrVarUp);

                latitude = latitudeInRad;
                longitude = longitudeInRad;
                altitude = altitudeInM;
            }

            return dithered;
        }

        /// <summary>
        /// Use the Central Limit theorem for the sum of several uniform distributions to generate a new probability distribution that's gaussian.
        /// See: http://en.wikipedia.org/wiki/Central_limit_theorem
        /// </summary>
        private double CalcRandom()
        {
            // Each term Next(100)/100 lies in 0 to 0.99 with a variance near 1/12, so the sum of
            // twelve has a variance near 1. Subtracting 6 centres the result close to zero, giving
            // a roughly standard normal value in -6 to 5.88.
            double value = 0;
            for (int i = 0; i < 12; ++i)
            {
                value += random.Next(100) / 100.0;
            }

            return value - 6;
        }
    }
}
