using System;
using System.Linq;

namespace Brimeto.GalneNix.GNSS.Core.Data
{
    /// <summary>
    /// Layered augmentation definition compatible with all solution providers
    /// </summary>
    public sealed class Augmentation
    {
        /// <summary>
        /// Strongly units correction solution type to indicated use and expected accuracy; bitmask
        /// </summary>
        public enum SolutionType : byte
        {
            /// <summary>
            /// Solution is uncorrected
            /// </summary>
            Uncorrected   = 0,

            /// <summary>
            /// Solution status could not be determined
            /// </summary>
            Unknown,
            
            /// <summary>
            /// Code corrected solution
            /// </summary>
            CodeCorrected,

            /// <summary>
            /// Carrier corrected but float solution
            /// </summary>
            CarrierFloat,

            /// <summary>
            /// Carrier corrected and ambiguities resolved
            /// </summary>
            CarrierFixed,

            Stand_Alone = Uncorrected,
            StandAlone = Uncorrected,
            DGPS = CodeCorrected,
            FloatPosition = CarrierFloat
        };

        /// <summary>
        /// Broad search for engine types
        /// </summary>
        public enum EngineType : byte
        {
            /// <summary>
            /// The members without explicit values are numbered one after another from 0, so new
            /// members must be added at the end to keep stored values.
            /// </summary>
            None = 0,
            Unknown,
            RTX,
            SBAS,
            OmniSTAR,
            RTK,
            WARTK,
            RTKLite,
            RTXFast,
            BasicGrade,
            BlackwingWARTK,
            RawDataRelay,
            None_22_1_prd,
            NoAugmentation = None
        }

        /// <summary>
        /// Signal mode usage
        /// </summary>
        [Flags]
        public enum FrequencyType : byte
        {
            /// <summary>
            /// A flag set; L1 | L2 gives 0x03 for dual-frequency use, and Unknown sits in the high
            /// bit so it can be combined with the others.
            /// </summary>
            None = 0,
            L1 = 0x01,
            L2 = 0x02,
            Unknown = 0x80,
            Single = L1
        };

        /// <summary>
        /// Uses the default int underlying type, unlike the byte-backed enums around it.
        /// </summary>
        public enum NetworkType
        {
            None = 0,
            Local = 1,
            Regional = 2,
            Global = 3,
            Unknown = 4,
            Private = 5
        };

        /// <summary>
        /// Occupation categorization
        /// </summary>
        public enum OccupationType : byte
        {
            None = 0,
            Unknown,
            Static,
            Kinematic,
            NotApplicable = None
        };

        /// <summary>
        /// Explicit values 0 to 6; stored or transmitted numbers depend on them staying fixed.
        /// </summary>
        public enum RTXType
        {
            None = 0,
            CenterPoint = 1,
            xFill = 2,
            RangePoint = 3,
            FieldPoint = 4,
            ViewPoint = 5,
            GVBS = 6,
            RTXNone = None
        }

        /// <summary>
        /// Source for corrections
        /// </summary>
        public enum SourceType : byte
        {
            /// <summary>
            /// No source
            /// </summary>
            None = 0,

            /// <summary>
            /// Source could not be determined
            /// </summary>
            Unknown,
    
            /// <summary>
            /// Source is true SBAS, e.g. WAAS or EGNOS
            /// </summary>
            SBAS,

            /// <summary>
            /// GNSS corrections transmitted from internet-sourced SuperStar II base
            /// </summary>
            Internet,
    
            /// <summary>
            /// Source is OmniSTAR- vector state-space or differential code corrections
            /// </summary>
            OmniSTAR,

            /// <summary>
            /// Differential code corrections from a radio beacon
            /// </summary>
            Beacon,

            /// <summary>
            /// Corrections from a reference station
            /// </summary>
            Reference,

            NotDefined = None
        };

        /// <summary>
        /// Gets the current state of the augmentation correction signal.
        /// </summary>
        public SolutionType Solution { get; set; }

        /// <summary>
        /// Gets the current state of the augmentation correction signal.
        /// </summary>
        public EngineType Engine { get; set; }

        /// <summary>
        /// Inidcates the upstream source of the corrections
        /// </summary>
        public SourceType Source { get; set; }

        /// <summary>
        /// Indicates the occupation of the SV site
        /// </summary>
        public OccupationType Occupation { get; set; }
        
        /// <summary>
        /// Indicates the GNSS signal frequencies used for augmentation
        /// </summary>
        public FrequencyType Frequency { get; set; }

        public NetworkType Network { get; set; }

        public RTXType RTX { get; set; }

        /// <summary>
        /// Assigns every field; no combination is checked, so any consistency between solution,
        /// engine and source is left to the caller.
        /// </summary>
        public Augmentation(SolutionType solution, EngineType engine, SourceType source, OccupationType occupation, FrequencyType frequency, NetworkType network, RTXType rtx)
        {
            Solution = solution;
            Engine = engine;
            Source = source;
            Occupation = occupation;
            Frequency = frequency;
            Network = network;
            RTX = rtx;
        }

        /// <summary>
        /// Copies each value field; passing null throws NullReferenceException, unlike the DOPInfo
        /// copy constructor.
        /// </summary>
        public Augmentation(Augmentation other)
        {
            Solution = other.Solution;
            Engine = other.Engine;
            Source = other.Source;
            Occupation = other.Occupation;
            Frequency = other.Frequency;
            Network = other.Network;
            RTX = other.RTX;
        }
    }

    /// <summary>
    /// 2-dimensional vector
    /// </summary>
    public sealed class Axis2D
    {
        /// <summary>
        /// Used by CalculateCEA, which fills in non-negative horizontal and vertical radii.
        /// </summary>
        public double Horizontal { get; set; }
        public double Vertical { get; set; }

        public Axis2D(double horizontal, double vertical)
        {
            Horizontal = horizontal;
            Vertical = vertical;
        }
        public Axis2D(Axis2D other)
        {
            Horizontal = other.Horizontal;
            Vertical = other.Vertical;
        }
    }
    /// <summary>
    /// Three-dimensional vector
    /// </summary>
    public sealed class Axis3D
    {
        /// <summary>
        /// The setters are private, so an Axis3D cannot change after it is built.
        /// </summary>
        public double North { get; private set; }
        public double East { get; private set; }
        public double Up { get; private set; }
        public Axis3D(double north, double east, double up)
        {
            North = north;
            East = east;
            Up = up;
        }

        /// <summary>
        /// Copies all three components; other must not be null.
        /// </summary>
        public Axis3D(Axis3D other)
        {
            North = other.North;
            East = other.East;
            Up = other.Up;
        }
    }
    /// <summary>
    /// Holds information about receiver clock while solution is processed
    /// </summary>
    public sealed class Clock
    {
        // Receiver clock bias.
        public int Bias { get; private set; }
        // Receiver clock drift.
        public int Drift { get; private set; }

        /// <summary>
        /// Bias and drift are kept as whole integers; their units are set by whoever supplies them.
        /// </summary>
        public Clock(int bias, int drift)
        {
            Bias = bias;
            Drift = drift;
        }

        public Clock(Clock other)
        {
            Bias = other.Bias;
            Drift = other.Drift;
        }
    }
    /// <summary>
    /// DOP Info
    /// </summary>
    public sealed class DOPInfo
    {
        /// <summary>
        /// Position DOP
        /// </summary>
        public double PDOP { get; set; }

        /// <summary>
        /// Horizontal DOP
        /// </summary>
        public double HDOP { get; set; }

        /// <summary>
        /// Vertical DOP
        /// </summary>
        public double VDOP { get; set; }

        /// <summary>
        /// Time DOP
        /// </summary>
        public double TDOP { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public DOPInfo()
        {
            // NaN marks DOP values that have not been received, so checks must use double.IsNaN,
            // because NaN == NaN is false.
            PDOP = double.NaN;
            HDOP = double.NaN;
            VDOP = double.NaN;
            TDOP = double.NaN;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        public DOPInfo(DOPInfo other)
        {
            // The message text is passed as the parameter-name argument of ArgumentNullException.
            if (other == null)
                throw new ArgumentNullException("Unable to copy from a null object");

            PDOP = other.PDOP;
            HDOP = other.HDOP;
            VDOP = other.VDOP;
            TDOP = other.TDOP;
        }
    }
}
