using System;

namespace Brimeto.GalneNix.GNSS.Core.Data.Epoch
{
    /// <summary>
    /// Define Position Solution Interface
    /// </summary>
    public interface IPositionSolution : ICloneable
    {
        /// <summary>
        /// Gets or sets GPS Time Values
        /// </summary>
        GPSDateTime WeekTime { get; set; }

        /// <summary>
        /// Gets or sets All Solution Mode Types
        /// </summary>
        PositionSolutionModeType SolutionMode { get; set; }

        /// <summary>
        /// Gets or sets Coordinates For 3 Diamensional
        /// </summary>
        Position3D Position { get; set; }

        /// <summary>
        /// Gets or sets Velocity For 2 Axis
        /// </summary>
        Axis2D Velocity2D { get; set; }

        /// <summary>
        /// Gets or sets Velocity For 3 Axis
        /// </summary>
        Axis3D Velocity3D { get; set; }

        /// <summary>
        /// Gets or sets Captures All Dilutions of Precision
        /// </summary>
        DOPInfo DOPInfo { get; set; }

        /// <summary>
        /// Gets or sets Details about Heading For Compass
        /// </summary>
        Heading Heading { get; set; }

        /// <summary>
        /// Gets or sets Quality Assurance and Quality Control Information
        /// </summary>
        Axis3D QAQCInfo { get; set; }

        /// <summary>
        /// Gets or sets Raw CEA
        /// </summary>
        Axis2D RawCEA { get; set; }

        /// <summary>
        /// Gets CEA
        /// </summary>
        Axis2D CEA { get; }

        /// <summary>
        /// Gets or sets Clock Information
        /// </summary>
        Clock Clock { get; set; }

        /// <summary>
        /// Gets or sets Augmentation Information
        /// </summary>
        Augmentation Augmentation { get; set; }

        /// <summary>
        /// Gets or sets Satellites
        /// </summary>
        SVID[] Satellites { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the position is dithered
        /// </summary>
        bool DitheredPosition { get; set; }
    }
}
