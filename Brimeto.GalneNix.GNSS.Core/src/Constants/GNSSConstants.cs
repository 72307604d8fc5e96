using System;
using System.Linq;

namespace Brimeto.GalneNix.GNSS.Core.Constants
{
    /// <summary>
    /// Definition of common GNSS constants.
    /// </summary>
    public static class GNSSConstants
    {
        /// <summary>
        /// Conversion factor from knots to meters / second.
        /// </summary>
        public const double Knots2MetersPerSecond = 0.514;

        /// <summary>
        /// Constants related to accessing the frequency table for the visible satellites (see http://www.omnistar.com Downloads page).
        /// </summary>
        public static class OmniSTAR
        {
            /// <summary>
            /// Minimum PRN for OmniSTAR GEOs
            /// </summary>
            public const byte MinPRN = 1;

            /// <summary>
            /// Maximum PRN for OmniSTAR GEOs
            /// </summary>
            public const byte MaxPRN = 37;

            /// <summary>
            /// Number of satellites you need PRN values for
            /// </summary>
            public const byte SVCount = 37;

            /// <summary>
            /// OmniSTAR frequency
            /// </summary>
            public class SVFrequencyEntry
            {
                /// <summary>
                /// One row of a frequency table: the satellite, its carrier frequency in Hz and its
                /// data rate.
                /// </summary>
                public Core.Data.OmniSTARSatelliteType Satellite;
                public UInt32 FrequencyHz;
                public UInt16 DataRate;
            }

            /// <summary>
            /// The backing arrays are exposed only through read-only wrappers, so callers cannot
            /// change the rows.
            /// </summary>
            private static readonly SVFrequencyEntry[] _omniStarFrequencies;
            private static readonly SVFrequencyEntry[] _rtxFrequencies;
            private static readonly global::System.Collections.ObjectModel.ReadOnlyCollection<SVFrequencyEntry> _omniStarFrequenciesReadOnly;
            private static readonly global::System.Collections.ObjectModel.ReadOnlyCollection<SVFrequencyEntry> _rtxFrequenciesReadOnly;

            static OmniSTAR()
            {
                // Index 0 is a zero entry, so a satellite's position in the array lines up with a
                // one-based number.
                _omniStarFrequencies = new SVFrequencyEntry[]
                {
                    new SVFrequencyEntry {Satellite = default(Data.OmniSTARSatelliteType), FrequencyHz = 0, DataRate = 0},
                    new SVFrequencyEntry {Satellite = Data.OmniSTARSatelliteType.Atlantic, FrequencyHz = 1557007000, DataRate = 10},
                    new SVFrequencyEntry {Satellite = Data.OmniSTARSatelliteType.Europe, FrequencyHz = 1525002000, DataRate = 10},
                    new SVFrequencyEntry {Satellite = Data.OmniSTARSatelliteType.AsiaPacific, FrequencyHz = 1557006000, DataRate = 10},
                    new SVFrequencyEntry {Satellite = Data.OmniSTARSatelliteType.IndianOcean, FrequencyHz = 1555001000, DataRate = 10},
                    new SVFrequencyEntry {Satellite = Data.OmniSTARSatelliteType.Pacific, FrequencyHz = 1555000000, DataRate = 10},
                    new SVFrequencyEntry {Satellite = Data.OmniSTARSatelliteType.G1, FrequencyHz = 1508720000, DataRate = 10},
                    new SVFrequencyEntry {Satellite = Data.OmniSTARSatelliteType.G2, FrequencyHz = 1508480000, DataRate = 5},
                    new SVFrequencyEntry {Satellite = Data.OmniSTARSatelliteType.G1p, FrequencyHz = 1508720000, DataRate = 10},
                    new SVFrequencyEntry {Satellite = Data.OmniSTARSatelliteType.G2p, FrequencyHz = 1508480000, DataRate = 5},
                    new SVFrequencyEntry {Satellite = Data.OmniSTARSatelliteType.G3, FrequencyHz = 1538000000, DataRate = 10},
                    new SVFrequencyEntry {Satellite = Data.OmniSTARSatelliteType.G4, FrequencyHz = 1537848000, DataRate = 10}
                };


                // RTX table with its own zero placeholder at index 0; note the satellite numbers
                // skip 132.
                _rtxFrequencies = new SVFrequencyEntry[]
                {
                    new SVFrequencyEntry {Satellite = default(Data.OmniSTARSatelliteType), FrequencyHz = 0, DataRate = 0},
                    new SVFrequencyEntry {Satellite = Data.OmniSTARSatelliteType._129, FrequencyHz = 1545700000, DataRate = 5},
                    new SVFrequencyEntry {Satellite = Data.OmniSTARSatelliteType._130, FrequencyHz = 1545875000, DataRate = 10},
                    new SVFrequencyEntry {Satellite = Data.OmniSTARSatelliteType._131, FrequencyHz = 1545825000, DataRate = 10},
                    new SVFrequencyEntry {Satellite = Data.OmniSTARSatelliteType._133, FrequencyHz = 1545765000, DataRate = 10},
                    new SVFrequencyEntry {Satellite = Data.OmniSTARSatelliteType._134, FrequencyHz = 1537660000, DataRate = 10},
                    new SVFrequencyEntry {Satellite = Data.OmniSTARSatelliteType._135, FrequencyHz = 1545100000, DataRate = 5}
                };

                _omniStarFrequenciesReadOnly = new global::System.Collections.ObjectModel.ReadOnlyCollection<SVFrequencyEntry>(_omniStarFrequencies);
                _rtxFrequenciesReadOnly = new global::System.Collections.ObjectModel.ReadOnlyCollection<SVFrequencyEntry>(_rtxFrequencies);
            }

            /// <summary>
            /// The wrapper is built once in the static constructor, so every call returns the same
            /// shared instance.
            /// </summary>
            public static global::System.Collections.ObjectModel.ReadOnlyCollection<SVFrequencyEntry> OmniSTARFrequencies { get { return _omniStarFrequenciesReadOnly; } }
            public static global::System.Collections.ObjectModel.ReadOnlyCollection<SVFrequencyEntry> RTXFrequencies { get { return _rtxFrequenciesReadOnly; } }
        }


        /// <summary>
        /// Specific to BeiDou GNSS constellation
        /// </summary>
        public static class BeiDou
        {
            /// <summary>
            /// Minimum PRN for BeiDou GEOs
            /// </summary>
            public const byte MinPRN = 1;

            /// <summary>
            /// Maximum PRN for BeiDou GEOs
            /// </summary>
            public const byte MaxPRN = 37;

            /// <summary>
            /// Minimum PRN for BeiDou GEOs reported via NMEA
            /// </summary>
            public const byte MinPRN_NMEA = 201;

            /// <summary>
            /// Maximum PRN for BeiDou GEOs reported via NMEA
            /// </summary>
            public const byte MaxPRN_NMEA = 237;

            /// <summary>
            /// Value added to PRN of BeiDou SV (1 - 37) to get the NMEA SV (201 - 237)
            /// </summary>
            public const byte PRNModifier_NMEA = 200;

            /// <summary>
            /// Minimum 1st PRN range for BeiDou SVs reported via u-blox binary messages
            /// </summary>
            public const byte MinPRN1_UBX = 33;

            /// <summary>
            /// Maximum 1st PRN range for BeiDou SVs reported via u-blox binary messages
            /// </summary>
            public const byte MaxPRN1_UBX = 64;

            /// <summary>
            /// Minimum 2nd PRN range for BeiDou SVs reported via u-blox binary messages
            /// </summary>
            public const byte MinPRN2_UBX = 159;

            /// <summary>
            /// Maximum 2nd PRN range for BeiDou SVs reported via u-blox binary messages
            /// </summary>
            public const byte MaxPRN2_UBX = 163;

            /// <summary>
            /// Value subtracted from PRN of BeiDou SV (33 - 64) reported via u-blox binary messages to get the output SV (6 - 37)
            /// </summary>
            public const byte PRNModifier1_UBX = 27;

            /// <summary>
            /// Value subtracted from PRN of BeiDou SV (159 - 163) reported via u-blox binary messages to get the output SV (1 - 5)
            /// </summary>
            public const byte PRNModifier2_UBX = 158;

            /// <summary>
            /// Number of satellites you need PRN values for
            /// </summary>
            public const byte SVCount = MaxPRN - MinPRN + 1;
        }

        /// <summary>
        /// Specific to GLONASS GNSS constellation
        /// </summary>
        public static class GLONASS
        {
            /// <summary>
            /// Minimum PRN for GLONASS satellite ie. GLONASS 1
            /// </summary>
            public const byte MinPRN = 1;

            /// <summary>
            /// Maximum PRN for GLONASS satellite ie. GLONASS 32
            /// </summary>
            public const byte MaxPRN = 32;

            /// <summary>
            /// Value subtracted to PRN of GLONASS SV (65 - 96) to get the GLONASS SV (1-32)
            /// </summary>
            public const byte PRNModifier_NMEA = MinPRN1_NMEA - MinPRN;

            /// <summary>
            /// Minimum PRN for GLONASS satellites reported in Brimeto binary format (can support 32 satellites but only 28 in use currently)
            /// </summary>
            public const byte MinPRN_Brimeto = 52;

            /// <summary>
            /// Maximum PRN for GLONASS satellites reported in Brimeto binary format (can support 32 satellites but only 28 in use currently)
            /// </summary>
            public const byte MaxPRN_Brimeto = 84;

            /// <summary>
            /// Value subtracted from PRN of GLONASS SV (52-84) to get the GLONASS SV (1-32)
            /// </summary>
            public const byte PRNModifier_Brimeto = MinPRN_Brimeto - MinPRN;
            
            /// <summary>
            /// Minimum PRN for 1st GLONASS satellite PRN range reported by u-blox binary messages
            /// </summary>
            public const byte MinPRN1_NMEA = 65;

            /// <summary>
            /// Maximum PRN for 1st GLONASS satellite PRN range reported by u-blox binary messages
            /// </summary>
            public const byte MaxPRN1_NMEA = 96;

            /// <summary>
            /// Minimum PRN for 2nd GLONASS satellite PRN range reported by u-blox binary messages
            /// </summary>
            public const byte MinPRN2_NMEA = 255;

            /// <summary>
            /// Maximum PRN for 2nd GLONASS satellite PRN range reported by u-blox binary messages
            /// </summary>
            public const byte MaxPRN2_NMEA = 255;

            /// <summary>
            /// Number of satellites you need PRN values for
            /// </summary>
            public const byte SVCount = MaxPRN - MinPRN + 1;
        }

        /// <summary>
        /// Specific to GPS GNSS consetllation
        /// </summary>
        public static class GPS
        {
            /// <summary>
            /// Minimum PRN for GPS satellite ie. PRN 1
            /// </summary>
            public const byte MinPRN = 1;

            /// <summary>
            /// Maximum PRN for GPS satellite ie. PRN 32
            /// </summary>
            public const byte MaxPRN = 32;

            /// <summary>
            /// Number of satellites you need PRN values for
            /// </summary>
            public const byte SVCount = MaxPRN - MinPRN + 1;

            /// <summary>
            /// GPS-specific copies of pi and the degree/radian factors; CalculateHeading wraps
            /// headings using TwoPI.
            /// </summary>
            public const double PI = 3.141592653589793;
            public const double TwoPI = 6.283185307179586;
            public const double RAD2DEG = 57.29577951308232;
            public const double DEG2RAD = 0.017453292519943295;

            /// <summary>
            /// Determines the threshold of which heading should be locked (considered a false input).
            /// </summary>
            public const double LowSpeedThreshold = 0.35;

            /// <summary>
            /// Determines the threshold of what is considered a "Sudden Turn" threshold (in radians).
            /// </summary>
            public const double SuddenTurnThreshold = Math.PI / 3;
        }

        /// <summary>
        /// Specific to Galileo GNSS constellation
        /// </summary>
        public static class Galileo
        {
            /// <summary>
            /// Minimum PRN for Galileo GEOs
            /// </summary>
            public const byte MinPRN = 1;

            /// <summary>
            /// Maximum PRN for Galileo GEOs
            /// </summary>
            public const byte MaxPRN = 36;

            /// <summary>
            /// Minimum PRN for Galileo GEOs reported via u-blox binary
            /// </summary>
            public const byte MinPRN_UBX = 211;

            /// <summary>
            /// Maximum PRN for Galileo GEOs reported via u-blox binary
            /// </summary>
            public const byte MaxPRN_UBX = 246;

            /// <summary>
            /// Value added to PRN of Galileo SV (1 - 36) to get the u-blox SV (211 - 246)
            /// </summary>
            public const byte PRNModifier_UBX = 210;

            /// <summary>
            /// Number of satellites you need PRN values for
            /// </summary>
            public const byte SVCount = MaxPRN - MinPRN + 1;
        }

        /// <summary>
        /// Specific to QZSS GNSS constellation
        /// </summary>
        public static class QZSS
        {
            /// <summary>
            /// Minimum PRN for QZSS satellites (or quasi-zenith satellites)
            /// </summary>
            public const byte MinPRN = 193;

            /// <summary>
            /// Maximum PRN for QZSS satellites (or quasi-zenith satellites)
            /// </summary>
            public const byte MaxPRN = 202;

            /// <summary>
            /// Value added to PRN of QZSS SV (1 - 10) to get the SV (193 - 202)
            /// </summary>
            public const byte PRNModifier = 192;

            /// <summary>
            /// Minimum PRN for QZSS reported via u-blox binary
            /// </summary>
            public const byte MinPRN_UBX = 193;

            /// <summary>
            /// Maximum PRN for QZSS reported via u-blox binary
            /// </summary>
            public const byte MaxPRN_UBX = 197;

            /// <summary>
            /// Minimum PRN for QZSS GEOs reported via NMEA
            /// </summary>
            public const byte MinPRN_NMEA = 193;

            /// <summary>
            /// Maximum PRN for QZSS GEOs reported via NMEA
            /// </summary>
            public const byte MaxPRN_NMEA = 200;

            /// <summary>
            /// Number of satellites you need PRN values for
            /// </summary>
            public const byte SVCount = MaxPRN - MinPRN + 1;
        }

        /// <summary>
        /// Specific to SBAS GNSS constellation
        /// </summary>
        public static class SBAS
        {
            /// <summary>
            /// Minimum PRN for SBAS GEOs
            /// </summary>
            public const byte MinPRN = 120;

            /// <summary>
            /// Maximum PRN for SBAS GEOs
            /// </summary>
            public const byte MaxPRN = 158;

            /// <summary>
            /// Value added to PRN of SBAS SV (1 - 39) to get the SV (120 - 158)
            /// </summary>
            public const byte PRNModifier = 119;

            /// <summary>
            /// Minimum PRN for SBAS GEOs reported via NMEA
            /// </summary>
            public const byte MinPRN_NMEA = 34;

            /// <summary>
            /// Maximum PRN for SBAS GEOs reported via NMEA
            /// </summary>
            public const byte MaxPRN_NMEA = 64;

            /// <summary>
            /// Value added to PRN of satellite SBAS SV (34 - 64) to get the SV (120 - 150)
            /// </summary>
            public const byte PRNModifier_NMEA = 86;

            /// <summary>
            /// Number of satellites you need PRN values for
            /// </summary>
            public const byte SVCount = MaxPRN - MinPRN + 1;
        }
    }
}
