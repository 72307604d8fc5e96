using System;
using System.Collections.Generic;

namespace Brimeto.GalneNix.GNSS.Core.Data
{
    /// <summary>
    /// The SV ID.
    /// </summary>
    public class SVID : IEquatable<SVID>
    {
        #region Constants

        /// <summary>
        /// The SV id for the first GPS.
        /// </summary>
        private const Byte FirstGPS = 1;

        /// <summary>
        /// The SV id for the last GPS.
        /// </summary>
        private const Byte LastGPS = 32;

        /// <summary>
        /// The SV id for the first QZSS.
        /// </summary>
        private const Byte FirstQZSS = 193;

        /// <summary>
        /// The SV id for the first SBAS.
        /// </summary>
        private const Byte FirstSBAS = 120;

        /// <summary>
        /// The SV id for the last SBAS.
        /// </summary>
        private const Byte LastSBAS = 158;

        #endregion


        #region Nested types

        /// <summary>
        /// Lookup row tying a GNSSType to its display name and one-letter prefix.
        /// </summary>
        private class SystemName
        {
            public GNSSType System { get; set; }
            public String Name { get; set; }
            public String Prefix { get; set; }
        }

        #endregion


        #region Static Fields

        /// <summary>
        /// GetName and GetPrefix scan this table linearly, so each GNSSType should appear once; a
        /// duplicate would let the later row win.
        /// </summary>
        private static SystemName[] systemsAndNames = new SystemName[]
        {
            new SystemName
            {
                // Add "Invalid"
                System = GNSSType.Invalid,
                Name = "Invalid",
                Prefix = "V"
            },
            new SystemName
            {
                // Add "GPS"
                System = GNSSType.GPS,
                Name = "GPS",
                Prefix = "G"
            },
            new SystemName
            {
                // Add "SBAS"
                System = GNSSType.SBAS,
                Name = "SBAS",
                Prefix = "W"
            },
            new SystemName
            {
                // Add "GLONASS"
                System = GNSSType.GLONASS,
                Name = "GLONASS",
                Prefix = "R"
            },
            new SystemName
            {
                // Add "Galileo"
                System = GNSSType.Galileo,
                Name = "Galileo",
                Prefix = "E"
            },
            new SystemName
            {
                // Add "QZSS"
                System = GNSSType.QZSS,
                Name = "QZSS",
                Prefix = "J"
            },
            new SystemName
            {
                // Add "BeiDou"
                System = GNSSType.BeiDou,
                Name = "BeiDou",
                Prefix = "B"
            },
            new SystemName
            {
                // Add "OmniSTAR"
                System = GNSSType.OmniSTAR,
                Name = "OmniSTAR",
                Prefix = "O"
            }
        };

        /// <summary>
        /// The mapping of SBAS SV IDs to the correct GNSS system.
        /// </summary>
        private static readonly Dictionary<Byte, SBASType> sbasMapping = new Dictionary<Byte, SBASType>()
        {
            { 120,  SBASType.EGNOS },
            { 121,  SBASType.EGNOS },
            { 130,  SBASType.EGNOS },
            { 131,  SBASType.WAAS },
            { 133,  SBASType.WAAS },
            { 135,  SBASType.WAAS },
            { 127,  SBASType.SDCM },
            { 128,  SBASType.SDCM },
            { 125,  SBASType.GAGAN },
            { 126,  SBASType.GAGAN },
            { 137,  SBASType.MSAS },
            { 129,  SBASType.MSAS },
            { 140,  SBASType.MSAS },
            { 193,  SBASType.QZSS },
            { 194,  SBASType.QZSS },
            { 195,  SBASType.QZSS },
            { 196,  SBASType.QZSS },
            { 197,  SBASType.QZSS },
            { 198,  SBASType.QZSS },
            { 199,  SBASType.QZSS },
            { 200,  SBASType.QZSS },
            { 201,  SBASType.QZSS },
            { 202,  SBASType.QZSS }
        };

        #endregion


        #region Properties

        /// <summary>
        /// Gets or sets the prn.
        /// </summary>
        /// <value>
        /// The prn.
        /// </value>
        public Byte PRN
        {
            // The meaning of PRN depends on System. SBAS and QZSS keep the raw 120–158 and 193–202
            // numbering, while GLONASS, Galileo and BeiDou start at 1.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the system.
        /// </summary>
        /// <value>
        /// The system.
        /// </value>
        public GNSSType System
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether [is valid].
        /// </summary>
        /// <value>
        /// <b>true</b> if [is valid]; otherwise, <b>false</b>.
        /// </value>
        public Boolean IsValid
        {
            get
            {
                // Validation can rewrite this instance, zeroing PRN and setting System to Invalid
                // when the PRN is out of range.
                return ( this.CheckIsValid( this ) );
            }
        }

        #endregion

        #region CTOR

        /// <summary>
        /// Initializes a new instance of the <see cref="SVID"/> class.
        /// </summary>
        public SVID()
        {
            // Zero PRN with the Invalid system is the "no satellite" value that the lookup methods
            // return for unknown input.
            this.PRN = 0;
            this.System = GNSSType.Invalid;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SVID"/> class.
        /// </summary>
        /// <param name="prn">The prn.</param>
        /// <exception cref="NotSupportedException">Thrown when an id is invalid</exception>
        public SVID( Byte prn )
        {
            this.PRN = prn;
            // The system is taken from the GNSS numbering used by GetFromGNSSPRN, so an
            // unmatched PRN stays Invalid and throws.
            this.System = GetFromGNSSPRN( prn ).System;

            if( !this.CheckIsValid( this ) )
                throw new NotSupportedException();
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="SVID"/> class.
        /// </summary>
        /// <param name="prn">The prn.</param>
        /// <param name="system">The system.</param>
        /// <exception cref="NotSupportedException">Thrown when an id is invalid</exception>
        public SVID( Byte prn, GNSSType system )
        {
            this.PRN = prn;
            this.System = system;

            // The GLONASS form normalises PRNs 65–73 to 1–9 before the range check, so new
            // SVID(65, GLONASS) gets PRN 1.
            if( !this.CheckIsValid( this ) )
                throw new NotSupportedException();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SVID" /> class.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <exception cref="NotSupportedException">
        /// </exception>
        public SVID(SVID other)
        {
            // A null other throws NullReferenceException here, not an ArgumentException.
            if( !other.IsValid )
                throw new NotSupportedException();

            this.PRN = other.PRN;
            this.System = other.System;

            if( !this.CheckIsValid( this ) )
                throw new NotSupportedException();
        }

        #endregion

        #region Operators

        /// <summary>
        /// Determines whether the specified first is equal.
        /// </summary>
        /// <param name="first">The first.</param>
        /// <param name="second">The second.</param>
        /// <returns><b>true</b> if it does; otherwise <b>false</b>.</returns>
        public static Boolean operator ==(SVID first, SVID second)
        {
            // Object.Equals handles null on either side and then calls the virtual Equals.
            return Object.Equals(first, second);
        }

        /// <summary>
        /// Determines whether the specified first is not equal.
        /// </summary>
        /// <param name="first">The first.</param>
        /// <param name="second">The second.</param>
        /// <returns><b>true</b> if it does; otherwise <b>false</b>.</returns>
        public static Boolean operator !=( SVID first, SVID second )
        {
            return ( first == second ) == false;
        }

        #endregion

        #region Object Overloads

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override Boolean Equals( Object other )
        {
            return Equals( other as SVID );
        }

        /// <summary>
        /// Determines whether the specified <see cref="SVID" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="SVID" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="SVID" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public Boolean Equals( SVID other )
        {
            if( ReferenceEquals( other, null ) )
                return false;

            if( ReferenceEquals( this, other ) )
                return true;

            // Requires the exact runtime type, so an instance of a subclass never equals a base
            // SVID with the same fields.
            if( this.GetType() != other.GetType() )
                return false;

            if( (this.PRN == other.PRN) &&
                (this.System == other.System) )
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.Int32" /> that represents the hash code for this instance.
        /// </returns>
        public override Int32 GetHashCode()
        {
            // Packs PRN into bits 8–15 and System into bits 0–7, for example PRN 5 with system
            // value 3 gives 0x0503. GetFromHashCode reverses this, which holds only while GNSSType
            // values fit in a byte.
            Int32 code = ( this.PRN << 8 );
            code |= (Byte)this.System;
            return code;
        }

        #endregion

        #region Statics

        /// <summary>
        /// Checks if the id is a SBAS SV.
        /// </summary>
        /// <param name="svID">The sv ID.</param>
        /// <returns>true if it true</returns>
        public static Boolean IsSBASID( SVID svID )
        {
            // QZSS ids count as SBAS here because PRNs 193–202 are mapped to the QZSS augmentation
            // service.
            return svID.IsValid && ( ( svID.System == GNSSType.SBAS ) || ( svID.System == GNSSType.QZSS ) );
        }

        /// <summary>
        /// Gets the sbas system.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>The SBAS system of the id.</returns>
        public static SBASType GetSBASSystem( SVID id )
        {
            SBASType retVal = SBASType.Unknown;
            if( IsSBASID( id ) )
            {
                // An unmapped PRN makes the indexer throw KeyNotFoundException, which is swallowed
                // so that Unknown is returned.
                try
                {
                    retVal = sbasMapping[ id.PRN ];
                }
                catch( Exception ) { }
            }

            return retVal;
        }

        /// <summary>
        /// Gets the sv ID from GNSS.
        /// </summary>
        /// <param name="prn">The prn.</param>
        /// <returns>The SVID</returns>
        public static SVID GetFromGNSSPRN(Byte prn)
        {
            // Unmatched input, including PRN 0, returns an invalid SVID instead of throwing.
            SVID retVal = new SVID();

            if( prn == 0 )
                return retVal;

            // GPS
            if( ( prn >= FirstGPS ) && ( prn <= LastGPS ) )
            {
                retVal.PRN = prn;
                retVal.System = GNSSType.GPS;
            }
            // GLONASS
            else if( ( prn >= 65 ) && ( prn <= 73 ) )
            {
                // GLONASS slots 65–73 map to 1–9, for example 70 gives 6. Only nine slots are
                // covered here.
                retVal.PRN = (Byte)( prn - 64 );
                retVal.System = GNSSType.GLONASS;
            }
            // SBAS
            else if( ( prn >= FirstSBAS ) && ( prn <= LastSBAS ) )
            {
                retVal.PRN = prn;
                retVal.System = GNSSType.SBAS;
            }
            // QZSS
            else if( ( prn >= FirstQZSS ) && ( prn <= 202 ) )
            {
                retVal.PRN = prn;
                retVal.System = GNSSType.QZSS;
            }

            return retVal;
        }

        /// <summary>
        /// Gets the sv ID from NMEAPRN.
        /// </summary>
        /// <param name="prn">The prn.</param>
        /// <returns>The SVID</returns>
        public static SVID GetFromNMEAPRN( Byte prn )
        {
            if( ( prn >= FirstGPS ) && ( prn <= LastGPS ) )
                return new SVID( prn, GNSSType.GPS );

            // NMEA SBAS 33–64 maps to 120–151, for example 33 gives 120.
            if( ( prn >= 33 ) && ( prn <= 64 ) )
                return new SVID( (Byte)( prn + 87 ), GNSSType.SBAS );

            if( ( prn >= 65 ) && ( prn <= 96 ) )
                return new SVID( (Byte)( prn - 64 ), GNSSType.GLONASS );

            // The special value 255 maps to GLONASS slot 32.
            if( prn == 255 )
                return new SVID( 32, GNSSType.GLONASS );

            // Only 193–200 are taken as QZSS, because 201 and above are read as BeiDou (201 gives
            // 1).
            if( ( prn >= FirstQZSS ) && ( prn <= 200 ) )
                return new SVID( prn, GNSSType.QZSS );

            if( ( prn >= 201 ) && ( prn <= 237 ) )
                return new SVID( (Byte)( prn - 200 ), GNSSType.BeiDou );

            return new SVID();
        }

        /// <summary>
        /// Gets the sv ID from UBXPRN.
        /// </summary>
        /// <param name="prn">The prn.</param>
        /// <returns>The SVID</returns>
        public static SVID GetFromUBXPRN( Byte prn )
        {
            if( ( prn >= FirstGPS ) && ( prn <= LastGPS ) )
                return new SVID( prn, GNSSType.GPS );

            // UBX numbers 33–64 here are BeiDou 6–37, for example 33 gives 6, unlike the SBAS
            // meaning in NMEA.
            if( ( prn >= 33 ) && ( prn <= 64 ) )
                return new SVID( (Byte)( prn - 27 ), GNSSType.BeiDou );

            if( ( prn >= 65 ) && ( prn <= 96 ) )
                return new SVID( (Byte)( prn - 64 ), GNSSType.GLONASS );

            if( prn == 255 )
                return new SVID( 32, GNSSType.GLONASS );

            if( ( prn >= FirstSBAS ) && ( prn <= LastSBAS ) )
                return new SVID( prn, GNSSType.SBAS );

            // UBX 159–163 are BeiDou 1–5, found by subtracting 158.
            if( ( prn >= 159 ) && ( prn <= 163 ) )
                return new SVID( (Byte)( prn - LastSBAS ), GNSSType.BeiDou );

            // UBX QZSS stops at 197, and Galileo 211–246 maps to 1–36.
            if( ( prn >= FirstQZSS ) && ( prn <= 197 ) )
                return new SVID( prn, GNSSType.QZSS );

            if( ( prn >= 211 ) && ( prn <= 246 ) )
                return new SVID( (Byte)( prn - 210 ), GNSSType.Galileo );

            return new SVID();
        }

        /// <summary>
        /// Converts a encoded SV ID from its HashCode.
        /// </summary>
        /// <param name="hashCode">The hash code.</param>
        /// <returns>The satellite ID</returns>
        public static SVID GetFromHashCode( Int32 hashCode )
        {
            // Only the low 16 bits are read. A code that fails validation throws
            // NotSupportedException.
            return new SVID( (Byte)( ( hashCode & 0xFF00 ) >> 8 ),
                             (GNSSType)( hashCode & 0xFF ) );
        }

        /// <summary>
        /// Gets the display PRN.
        /// </summary>
        /// <param name="svID">The SV ID.</param>
        /// <returns>The formatted PRN.</returns>
        public static Byte GetDisplayPRN( SVID svID )
        {
            switch(svID.System )
            {
                case GNSSType.GPS:
                case GNSSType.SBAS:
                case GNSSType.GLONASS:
                case GNSSType.Galileo:
                case GNSSType.BeiDou:
                    return svID.PRN;

                case GNSSType.QZSS:
                    // QZSS display numbers count from zero: PRN 193 shows as 0 and 202 as 9.
                    return (byte)( svID.PRN - FirstQZSS);

                case GNSSType.OmniSTAR:
                case GNSSType.Invalid:
                default:
                    // OmniSTAR, Invalid and any other value have no display PRN, so the method
                    // throws.
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets the bitmap.
        /// </summary>
        /// <param name="svID">The satellite ID.</param>
        /// <returns>The bitmap</returns>
        public static UInt32 GetBitmap(SVID svID)
        {
            if( !svID.IsValid )
                throw new NotSupportedException();

            switch(svID.System)
            {
                case GNSSType.SBAS:
                    // Gives a zero-based bit index within the system, for example SBAS 120 gives 0
                    // and GPS 1 gives 0.
                    return (UInt32)(svID.PRN - FirstSBAS);

                case GNSSType.QZSS:
                    return (UInt32)(svID.PRN - FirstQZSS);

                case GNSSType.Invalid:
                    throw new NotSupportedException();

                default:
                    // Every other valid system is offset by the first GPS PRN, 1, so GLONASS 1
                    // gives 0.
                    return (UInt32)(svID.PRN - FirstGPS);
            }
        }

        /// <summary>
        /// Gets the system name.
        /// </summary>
        /// <param name="system">The system.</param>
        /// <returns>The name of the system.</returns>
        public static String GetName( GNSSType system )
        {
            // An unknown system returns an empty string, not null.
            String retVal = String.Empty;
            for( Int32 i = 0; i < systemsAndNames.Length; ++i )
            {
                if( systemsAndNames[ i ].System == system )
                {
                    retVal = systemsAndNames[ i ].Name;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Gets the system prefix.
        /// </summary>
        /// <param name="system">The system.</param>
        /// <returns>The prefix of the system.</returns>
        public static String GetPrefix( GNSSType system )
        {
            // An unknown system returns an empty string.
            String retVal = String.Empty;
            for( Int32 i = 0; i < systemsAndNames.Length; ++i )
            {
                if( systemsAndNames[ i ].System == system )
                {
                    retVal = systemsAndNames[ i ].Prefix;
                }
            }

            return retVal;
        }

        #endregion


        #region Private Functions

        /// <summary>
        /// Determines whether the specified svid is valid.
        /// </summary>
        /// <param name="svid">The svid.</param>
        /// <returns>
        ///   <b>true</b> false otherwise.
        /// </returns>
        private Boolean CheckIsValid( SVID svid )
        {
            // This check modifies the instance passed in. An invalid id ends with PRN 0 and the
            // Invalid system.
            if( svid.PRN == 0 )
            {
                svid.System = GNSSType.Invalid;

                return false;
            }

            switch( svid.System )
            {
                case GNSSType.GPS:
                    if( ( svid.PRN < FirstGPS ) ||
                        ( svid.PRN > LastGPS ) )
                    {
                        svid.PRN = 0;
                        svid.System = GNSSType.Invalid;
                    }
                    break;

                case GNSSType.SBAS:
                    if( ( svid.PRN < FirstSBAS ) ||
                        ( svid.PRN > LastSBAS ) )
                    {
                        svid.PRN = 0;
                        svid.System = GNSSType.Invalid;
                    }
                    break;

                case GNSSType.GLONASS:
                    // Raw GLONASS slot numbers 65–73 are normalised to 1–9 in place before the
                    // range check.
                    if( ( svid.PRN >= 65 ) &&
                        ( svid.PRN <= 73 ) )
                    {
                        svid.PRN -= 64;
                    }

                    if( ( svid.PRN < 1 ) ||
                        ( svid.PRN > 32 ) )
                    {
                        svid.PRN = 0;
                        svid.System = GNSSType.Invalid;
                    }
                    break;

                case GNSSType.Galileo:
                    if( ( svid.PRN < 1 ) ||
                        ( svid.PRN > 65 ) )
                    {
                        svid.PRN = 0;
                        svid.System = GNSSType.Invalid;
                    }
                    break;

                case GNSSType.QZSS:
                    if( ( svid.PRN < FirstQZSS ) ||
                        ( svid.PRN > 202 ) )
                    {
                        svid.PRN = 0;
                        svid.System = GNSSType.Invalid;
                    }
                    break;

                case GNSSType.BeiDou:
                    if( ( svid.PRN < 1 ) ||
                        ( svid.PRN > 59 ) )
                    {
                        svid.PRN = 0;
                        svid.System = GNSSType.Invalid;
                    }
                    break;
                case GNSSType.OmniSTAR:
                    if((svid.PRN < 1) ||
                       (svid.PRN > 59))
                    {
                        svid.PRN = 0;
                        svid.System = GNSSType.Invalid;
                    }
                    break;

                // The Invalid system is never valid, even with a nonzero PRN.
                case GNSSType.Invalid:
                default:
                    break;
            }

            // The id counts as valid only when both the PRN and the system survived the per-system
            // range checks.
            if( ( svid.PRN == 0 ) ||
                ( svid.System == GNSSType.Invalid ) )
            {
                return false;
            }

            return true;

        }
        #endregion
    }
}
