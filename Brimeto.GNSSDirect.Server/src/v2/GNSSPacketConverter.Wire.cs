using Brimeto.GalneNix.GNSS.Core.Data.Epoch;

namespace Brimeto.GNSSDirect.Server.v2
{
    public partial class GNSSPacketConverter
    {
        /// <summary>
        /// Wire values of the request kind a UserPermissionRequest packet carries after its
        /// identifier.
        /// </summary>
        protected static class WireCommand
        {
            public enum RequestType : byte
            {
                None = 0,
                Configuration = 1,
                Operation = 2,
            }
        }

        /// <summary>
        /// Sets the flag of each optional part of the solution that is present, so the packet
        /// carries exactly the blocks its flags name.
        /// </summary>
        protected PositionSolutionFlags GetPositionSolutionFlags(IPositionSolution dataObject)
        {
            PositionSolutionFlags flags = 0;
            if (dataObject.Position != null) flags |= PositionSolutionFlags.PositionValid;
            if (dataObject.Velocity2D != null) flags |= PositionSolutionFlags.Velocity2DValid;
            if (dataObject.Velocity3D != null) flags |= PositionSolutionFlags.Velocity3DValid;
            if (dataObject.Heading != null) flags |= PositionSolutionFlags.HeadingValid;
            if (dataObject.CEA != null) flags |= PositionSolutionFlags.CEAValid;
            if (dataObject.DOPInfo != null) flags |= PositionSolutionFlags.DOPInfoValid;
            if (dataObject.Augmentation != null) flags |= PositionSolutionFlags.AugmentationValid;
            if (dataObject.Satellites != null) flags |= PositionSolutionFlags.SatellitesValid;
            return flags;
        }
    }
}
