namespace Brimeto.GalneNix.GNSS.Core.Data
{
    /// <summary>
    /// The satellite system of an SVID. Values 0 to 7 are the ones written on the wire; the short
    /// names are the same systems under the names some protocol readers use.
    /// </summary>
    public enum GNSSType
    {
        Invalid = 0,
        GPS = 1,
        SBAS = 2,
        GLONASS = 3,
        Galileo = 4,
        QZSS = 5,
        BeiDou = 6,
        OmniSTAR = 7,
        GLN = GLONASS,
        GAL = Galileo,
        QZS = QZSS,
        BDS = BeiDou
    }
}
