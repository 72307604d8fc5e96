/*
 * Applies position dithering to a GNSS position solution, in place. It wraps a core dithering
 * engine built once from horizontal and vertical precision values. Dither runs only on a solution
 * that has a position, a fix, QA/QC deviations and a week time. It feeds the coordinates,
 * deviations and GPS week/time of week to the engine. Only when the engine reports success does it
 * replace the position, deviations and augmentation on the same solution object.
 */
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.Core.Data;
using Brimeto.GalneNix.GNSS.Core.Data.Epoch;

namespace Brimeto.GalneNix.GNSS.System.GNSS.Algorithms
{
    #region Class Declaration
    /// <summary>
    /// PositionDithering object.  
    /// </summary>    
    public class PositionDithering
    {
        #region Public Methods
        /// <summary>
        /// Position Dithering
        /// </summary>   
        public PositionDithering(double horizPrecision, double vertPrecision)
        {
            // The core engine is built once here and reused for every Dither call, so the
            // precision values cannot change without a new instance.
            m_dither = new Brimeto.GalneNix.GNSS.Core.Algorithms.PositionDithering(horizPrecision, vertPrecision);
        }

        /// <summary>
        /// correct the positions if the dithered position is available
        /// </summary>   
        public bool Dither(ref IPositionSolution positionSolution)
        {
            // A null solution falls straight through to return false and, unlike the other failed
            // checks, logs nothing.
            if (positionSolution != null)
            {
                if (positionSolution.Position != null)
                {
                    // A NoFix solution has no meaningful coordinates, so it is left as it is.
                    if (positionSolution.SolutionMode != PositionSolutionModeType.NoFix)
                    {
                        if (positionSolution.QAQCInfo != null)
                        {
                            if (positionSolution.WeekTime != null)
                            {
                                // Properties cannot be passed by ref, so the values go through
                                // locals that the engine overwrites; if the engine returns false
                                // the locals are dropped and the solution stays unchanged.
                                double inLatitude = positionSolution.Position.Latitude;
                                double inLongitude = positionSolution.Position.Longitude;
                                double inAltitude = positionSolution.Position.Altitude;
                                double inSdEast = positionSolution.QAQCInfo.East;
                                double inSdNorth = positionSolution.QAQCInfo.North;
                                double inSdUp = positionSolution.QAQCInfo.Up;
                                if (m_dither.Dither(positionSolution.WeekTime.Week, positionSolution.WeekTime.TimeOfWeekMS,
                                    ref inLatitude, ref inLongitude, ref inAltitude, ref inSdEast, ref inSdNorth, ref inSdUp))
                                {
                                    // A new Position3D is built rather than edited, and it carries
                                    // over the input's AltitudeIsHAE flag.
                                    positionSolution.Position = new Position3D(inLatitude, inLongitude, inAltitude, positionSolution.Position.AltitudeIsHAE);
                                    positionSolution.QAQCInfo = new Axis3D(inSdEast, inSdNorth, inSdUp);
                                    // The augmentation is reset to all Unknown/None values, so the
                                    // dithered result reports no correction source.
                                    positionSolution.Augmentation = new Augmentation(Augmentation.SolutionType.Unknown, Augmentation.EngineType.Unknown, Augmentation.SourceType.None,
                                                                                Augmentation.OccupationType.Unknown, Augmentation.FrequencyType.Unknown, Augmentation.NetworkType.Unknown, Augmentation.RTXType.None);
                                    return true;
                                }
                            }
                            else
                            {
                                Log.Instance<PositionDithering>(this).Debug("Position Dithering: WeekTime nullable");
                            }
                        }
                        else
                        {
                            Log.Instance<PositionDithering>(this).Debug("Position Dithering: QAQCInfo nullable");
                        }
                    }
                    else
                    {
                        Log.Instance<PositionDithering>(this).Debug("Position Dithering: No Fix");
                    }
                }
                else
                {
                    Log.Instance<PositionDithering>(this).Debug("Position Dithering: Position nullable");
                }
            }
            // Reached on any failed precondition or when the engine declines to dither.
            return false;
        }
        #endregion

        #region Private Member Variables
        private Brimeto.GalneNix.GNSS.Core.Algorithms.PositionDithering m_dither;
        #endregion
    }
    #endregion
}
