using System;
using Brimeto.GalneNix.GNSS.Core.Constants;
using Brimeto.GalneNix.GNSS.Core.Data;

namespace Brimeto.GalneNix.GNSS.Core.Algorithms
{
	/// <summary>
	/// Provides methods to simplify commonly used algorithms.
	/// </summary>
	public static class GNSSAlgorithms
	{
		/// <summary>
		/// Calculates the heading in Radians from the velocity and heading, which are locked to the current heading if velocity is outside certain false-input boundaries.
		/// </summary>
        /// <param name="velocity">The velocity as an "XYZ" vector: North,East,Up</param>
		/// <param name="lastHeading">The heading from the last epoch to possibly lock to this one.</param>
		/// <returns>The calculated heading from 0 to 2pi in Radians.</returns>
		public static Heading CalculateHeading(Axis3D velocity, Heading lastHeading)
		{
            // Atan2(East, North) measures from north toward east, giving a compass heading; due
            // east (0,1) yields pi/2.
            double heading = (Math.Atan2(velocity.East, velocity.North)%GNSSConstants.GPS.TwoPI);

			// Fixes the heading to 0 to 2pi Rad, rather than -pi to pi Rad.
			if (0 > heading)
			{
				// A heading of -pi/2 (due west) becomes 3pi/2 here, keeping the result within 0 to
				// 2pi.
				heading += (Math.PI*2);
			}
			// Only the North and East components count toward speed; Up is ignored so climbing
			// does not unlock the heading.
			double horizontalVelocity = Math.Sqrt(((velocity.East*velocity.East)
				+ (velocity.North*velocity.North)));
            // The Heading keeps both the possibly locked value and the raw heading, so the next
            // epoch can tell whether locking is in effect.
            return new Heading
            (
                LockHeading(horizontalVelocity, heading, lastHeading), heading
            );
		}
        /// <summary>
        /// Checks various boundaries and locks the current heading to the last one if the boundaries are not satisfied.
        /// </summary>
        /// <param name="horizontalVelocity">The horizontal velocity of the currect epoch.</param>
        /// <param name="currentHeading">The heading of the current epoch.</param>
        /// <param name="lastHeading">The heading of the last epoch.</param>
        /// <returns>The heading for this epoch; either locked or true.</returns>
        public static double LockHeading(double horizontalVelocity, double currentHeading, Heading lastHeading)
        {
            // With no previous epoch there is nothing to lock to, so the raw heading is used.
            if (lastHeading == null)
                return currentHeading;
            // At or below LowSpeedThreshold the heading from velocity is treated as noise and the
            // last locked heading is kept.
            if ( horizontalVelocity > GNSSConstants.GPS.LowSpeedThreshold)
            {
                // Equal locked and unlocked values mean the last epoch was not held, so the new
                // heading is accepted without the turn check.
                if (lastHeading.Locked == lastHeading.Unlocked)
                    return currentHeading;
                // The difference is wrapped to -pi to pi, so headings near 0 and near 2pi (such as 0.1 and
                // 6.2) count as a small turn of about 0.18 rad.
                double diff = Math.IEEERemainder(currentHeading - lastHeading.Locked, Math.PI*2);
                // A jump larger than pi/3 (60 degrees) in one epoch is treated as a false input
                // while already locked.
                if (Math.Abs(diff) > GNSSConstants.GPS.SuddenTurnThreshold)
                    return lastHeading.Locked;
            }
            else
                return lastHeading.Locked;
            return currentHeading;
        }
        /// <summary>
        /// Calculates the Circular Error Average or "CEA" (from horizontal RMS, vertical RMS) which represents the distance from the supposed position
        /// in whicb we could expect the data to be within for a certain confidence (confidence depends on CEP, CEA, etc.)
        /// </summary>
        /// <param name="qaqcInfo">The RMS of N,E,U respectively.</param>
        /// <returns>The horizontal and vertical CEA</returns>
        public static Axis2D CalculateCEA(Axis3D qaqcInfo)
        {
            // Horizontal error is the root of the summed North and East squares; RMS values of 3
            // and 4 give 5.
            double horizontal = Math.Sqrt(qaqcInfo.North * qaqcInfo.North + qaqcInfo.East * qaqcInfo.East);
            return new Axis2D(Math.Abs(horizontal), Math.Abs(qaqcInfo.Up));
        }
    }
}
