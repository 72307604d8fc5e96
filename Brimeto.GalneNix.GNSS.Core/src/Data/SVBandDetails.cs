using System;

namespace Brimeto.GalneNix.GNSS.Core.Data
{
    /// <summary>
    /// The band details.
    /// </summary>
    public class SVBandDetails
    {
        #region Properties
        
        /// <summary>
        /// Gets or sets the SNR.
        /// </summary>
        /// <value>
        /// The SNR.
        /// </value>
        public Double SNR
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is tracking.
        /// </summary>
        /// <value>
        /// <b>true</b> if this instance is tracking; otherwise, <b>false</b>.
        /// </value>
        public Boolean IsTracking
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is tracking at base.
        /// </summary>
        /// <value>
        /// <b>true</b> if this instance is tracking at base; otherwise, <b>false</b>.
        /// </value>
        public Boolean IsTrackingAtBase
        {
            get;
            set;
        }

        #endregion

        #region CTORS

        /// <summary>
        /// Initializes a new instance of the <see cref="SVBandDetails"/> class.
        /// </summary>
        public SVBandDetails()
        {
            // Defaults mean no signal: an SNR of zero and no tracking at rover or base.
            this.SNR = 0.0;
            this.IsTracking = false;
            this.IsTrackingAtBase = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SVBandDetails"/> class.
        /// </summary>
        /// <param name="snr">The SNR.</param>
        /// <param name="isTracking">if set to <b>true</b> [is tracking].</param>
        /// <param name="isTrackingAtBase">if set to <b>true</b> [is tracking at base].</param>
        public SVBandDetails( Double snr, Boolean isTracking, Boolean isTrackingAtBase )
        {
            this.SNR = snr;
            this.IsTracking = isTracking;
            this.IsTrackingAtBase = isTrackingAtBase;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SVBandDetails"/> class.
        /// </summary>
        /// <param name="other">The other.</param>
        public SVBandDetails( SVBandDetails other  )
        {
            // A null other throws here. The copy is independent because all fields are value
            // types.
            this.SNR = other.SNR;
            this.IsTracking = other.IsTracking;
            this.IsTrackingAtBase = other.IsTrackingAtBase;
        }

        #endregion

    }
}
