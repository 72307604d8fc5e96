using System;
using System.Collections.Generic;

namespace Brimeto.GalneNix.GNSS.Core.Data
{
    /// <summary>
    /// The Satellite Details.
    /// </summary>
    public class SatelliteDetails
    {
        #region Properties

        /// <summary>
        /// Gets the ID.
        /// </summary>
        /// <value>
        /// The ID.
        /// </value>
        public SVID ID
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the bands.
        /// </summary>
        /// <value>
        /// The bands.
        /// </value>
        public Dictionary<SVBandType, SVBandDetails> Bands
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the elevation.
        /// </summary>
        /// <value>
        /// The elevation.
        /// </value>
        public Double Elevation
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the azimuth.
        /// </summary>
        /// <value>
        /// The azimuth.
        /// </value>
        public Double Azimuth
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the URA.
        /// </summary>
        /// <value>
        /// The URA.
        /// </value>
        public Double URA
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the ioDE.
        /// </summary>
        /// <value>
        /// The ioDE.
        /// </value>
        public UInt16 IODE
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is ephemeris available.
        /// </summary>
        /// <value>
        /// <b>true</b> if this instance is ephemeris available; otherwise, <b>false</b>.
        /// </value>
        public Boolean EphemerisAvailable
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is tracked.
        /// </summary>
        /// <value>
        /// <b>true</b> if this instance is tracked; otherwise, <b>false</b>.
        /// </value>
        public Boolean IsTracked
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is disabled.
        /// </summary>
        /// <value>
        /// <b>true</b> if this instance is disabled; otherwise, <b>false</b>.
        /// </value>
        public Boolean IsDisabled
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is unhealthy.
        /// </summary>
        /// <value>
        /// <b>true</b> if this instance is unhealthy; otherwise, <b>false</b>.
        /// </value>
        public Boolean IsUnhealthy
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is used.
        /// </summary>
        /// <value>
        /// <b>true</b> if this instance is used; otherwise, <b>false</b>.
        /// </value>
        public Boolean IsUsed
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is valid.
        /// </summary>
        /// <value>
        /// <b>true</b> if this instance is valid; otherwise, <b>false</b>.
        /// </value>
        public Boolean IsValid
        {
            get
            {
                if(this.ID != null)
                    return this.ID.IsValid;
                else
                    return false;
            }
        }

        #endregion

        #region CTOR

        /// <summary>
        /// Initializes a new instance of the <see cref="SatelliteDetails" /> class.
        /// </summary>
        /// <param name="svID">The sv ID.</param>
        /// <exception cref="ArgumentNullException">
        /// thrown when the id is <b>null</b> or invalid.
        /// </exception>
        public SatelliteDetails( SVID svID )
        {
            // Both a null id and an invalid id throw ArgumentNullException under the same
            // parameter name.
            if( svID == null )
                throw new ArgumentNullException( "svID" );

            // IsValid may reset an out-of-range id to PRN 0 and the Invalid system before this
            // throws, so the caller's instance is changed.
            if( !svID.IsValid )
                throw new ArgumentNullException( "svID" );

            // Bands stays null until SetBand or SetBands runs, so readers of Bands must handle
            // null.
            this.ID = svID;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SatelliteDetails"/> class.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <exception cref="ArgumentNullException">
        /// thrown when <b>other</b> or its bands are <b>null</b>.
        /// </exception>
        public SatelliteDetails( SatelliteDetails other )
        {
            // This copy takes the ID, bands, angles, URA, IODE and every flag from the source.
            if( other == null )
                throw new ArgumentNullException( "other" );

            if( other.Bands == null )
                throw new ArgumentNullException( "other" );

            // The dictionary is new but the SVBandDetails values are shared with the source, so
            // changing a band through one object shows in the other.
            this.Bands = new Dictionary<SVBandType, SVBandDetails>( other.Bands );
            this.ID = other.ID;
            this.Elevation = other.Elevation;
            this.Azimuth = other.Azimuth;
            this.URA = other.URA;
            this.IODE = other.IODE;
            this.EphemerisAvailable = other.EphemerisAvailable;
            this.IsTracked = other.IsTracked;
            this.IsDisabled = other.IsDisabled;
            this.IsUnhealthy = other.IsUnhealthy;
            this.IsUsed = other.IsUsed;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the band.
        /// </summary>
        /// <param name="bandType">Type of the band.</param>
        /// <param name="details">The details.</param>
        public void SetBand( SVBandType bandType, SVBandDetails details )
        {
            // Creates the dictionary on first use, because the id constructor leaves it null.
            if( this.Bands is null )
            {
                this.Bands = new Dictionary<SVBandType, SVBandDetails>();
            }

            // Replaces any earlier entry for the same band. A null details throws on the next
            // line, after it has already been stored.
            this.Bands[ bandType ] = details;
            // IsTracked only ever becomes true here. A later non-tracking band never clears it.
            if( details.IsTracking )
            {
                this.IsTracked = true;
            }
        }

        /// <summary>
        /// Sets the bands.
        /// </summary>
        /// <param name="bands">The bands.</param>
        /// <exception cref="ArgumentNullException">
        /// if <b>bands</b> is <b>null</b>.
        /// </exception>
        public void SetBands( Dictionary<SVBandType, SVBandDetails> bands )
        {
            if( bands is null )
                throw new ArgumentNullException( "bands" );

            // Keeps the caller's dictionary by reference and does not recompute IsTracked from the
            // new bands.
            this.Bands = bands;
        }

        #endregion

    }
}
