namespace Brimeto.GalneNix.GNSS.Core.Data
{
    /// <summary>
    /// The augmentation service an SBAS or QZSS PRN belongs to; Unknown for unmapped PRNs.
    /// </summary>
    public enum SBASType
    {
        Unknown,
        WAAS,
        EGNOS,
        MSAS,
        GAGAN,
        SDCM,
        QZSS
    }
}
