using System;

namespace Brimeto.GalneNix.GNSS.Core.Data
{
    /// <summary>
    /// The 3d position.
    /// </summary>
    public sealed class Position3D
    {
        #region Properties

        /// <summary>
        /// Gets the latitude.
        /// </summary>
        /// <value>
        /// The latitude.
        /// </value>
        public Double Latitude
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the longitude.
        /// </summary>
        /// <value>
        /// The longitude.
        /// </value>
        public Double Longitude
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the altitude.
        /// </summary>
        /// <value>
        /// The altitude.
        /// </value>
        public Double Altitude
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a value indicating whether [altitude is HAE].
        /// </summary>
        /// <value>
        /// <b>true</b> if [altitude is HAE]; otherwise, <b>false</b>.
        /// </value>
        public Boolean AltitudeIsHAE
        {
            get;
            private set;
        }

        #endregion

        #region CTOR


        /// <summary>
        /// Initializes a new instance of the <see cref="Position3D" /> class.
        /// </summary>
        /// <param name="latitude">The latitude.</param>
        /// <param name="longitude">The longitude.</param>
        /// <param name="altitude">The altitude.</param>
        /// <param name="altitudeIsHAE">if set to <b>true</b> if the altitude is HAE.</param>
        public Position3D( Double latitude, Double longitude, Double altitude, Boolean altitudeIsHAE )
        {
            // Values are stored exactly as given, with no range check on latitude or longitude and
            // no conversion of altitude.
            this.Latitude = latitude;
            this.Longitude = longitude;
            this.Altitude = altitude;
            // AltitudeIsHAE records which reference the altitude is measured from; nothing here
            // converts between references.
            this.AltitudeIsHAE = altitudeIsHAE;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Position3D" /> class.
        /// </summary>
        /// <param name="other">The other.</param>
        public Position3D( Position3D other )
        {
            // Copies every field, so the copy compares field by field with its source. Passing
            // null throws on the first access.
            this.Latitude = other.Latitude;
            this.Longitude = other.Longitude;
            this.Altitude = other.Altitude;
            this.AltitudeIsHAE = other.AltitudeIsHAE;
        }

        #endregion

    }
}
