namespace Brimeto.GalneNix.GNSS.Core.Data
{
    /// <summary>
    /// The sv band track.
    /// </summary>
    public class SVBandTrack
    {
        #region Properties

        /// <summary>
        /// Gets or sets the band.
        /// </summary>
        /// <value>
        /// The band.
        /// </value>
        public SVBandType Band
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the track.
        /// </summary>
        /// <value>
        /// The track.
        /// </value>
        public SVTrackType Track
        {
            get;
            set;
        }

        #endregion

        #region CTOR

        /// <summary>
        /// Initializes a new instance of the <see cref="SVBandTrack"/> class.
        /// </summary>
        /// <param name="band">The band.</param>
        /// <param name="track">The track.</param>
        public SVBandTrack( SVBandType band, SVTrackType track )
        {
            // Pairs one band with its track kind. Both are plain settable values with no
            // validation.
            this.Band = band;
            this.Track = track;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SVBandTrack"/> class.
        /// </summary>
        /// <param name="bandTrack">The band track.</param>
        public SVBandTrack( SVBandTrack bandTrack )
        {
            // A null bandTrack throws on access. The copy shares nothing with its source.
            this.Band = bandTrack.Band;
            this.Track = bandTrack.Track;
        }

        #endregion
    }
}
