namespace Brimeto.GalneNix.GNSS.System.Core
{
    public partial class VersionInfo
    {
        /// <inheritdoc />
        public bool AtLeast(IVersionInfo version)
        {
            // Major decides first, then Minor; on an equal number the date decides, and a version
            // compared against one without a date is taken as at least it.
            if (Major != version.Major)
            {
                return Major > version.Major;
            }

            if (Minor != version.Minor)
            {
                return Minor > version.Minor;
            }

            if (version.Date == null)
            {
                return true;
            }

            return Date != null && Date.Value >= version.Date.Value;
        }
    }
}
