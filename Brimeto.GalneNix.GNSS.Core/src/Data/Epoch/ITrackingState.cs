using System.Collections.Generic;

namespace Brimeto.GalneNix.GNSS.Core.Data.Epoch
{
    /// <summary>
    /// Define Collection of Satellite Objects
    /// </summary>
    public interface ITrackingState : IEnumerable<SatelliteDetails>, global::System.ICloneable
    {
        /// <summary>
        /// Gets Size of Collection of Satellite Objects
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Add or Update Satellite Details
        /// </summary>
        /// <param name="svDetails">Structure containing tracking info for a given satellite</param>
        void SetDetails(SatelliteDetails svDetails);

        /// <summary>
        /// Check if satellite with id SVID is contained in collection
        /// </summary>
        /// <param name="svID">Satellite Identifier</param>
        /// <returns>True if satellite with ID SVID is found in collection, false otherwise</returns>
        bool ContainsKey(SVID svID);

        /// <summary>
        /// Return Satellite Details
        /// </summary>
        /// <param name="svID">Satellite Identifier</param>
        /// <returns>Structure containing tracking info for a given satellite</returns>
        SatelliteDetails GetDetails(SVID svID);
    }
}
