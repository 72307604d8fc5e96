namespace Brimeto.GalneNix.GNSS.Core.Data
{
    /// <summary>
    /// The L-band correction satellite chosen in the settings or reported in the status. AutoSelect
    /// to RTXCN carry the values written on the wire; the names after them, used by the frequency
    /// tables and as defaults, follow on.
    /// </summary>
    public enum OmniSTARSatelliteType
    {
        AutoSelect = 0,
        Custom = 1,
        PASAT = 2,
        IOR = 3,
        POR = 4,
        ESAT = 5,
        AORE = 6,
        AORW = 7,
        ASAT = 8,
        AUSAT = 9,
        MSVWN = 10,
        MSVCN = 11,
        MSVEN = 12,
        RTXEN = 13,
        RTXWN = 14,
        RTXAP = 15,
        RTXAE = 16,
        RTXSA = 17,
        RTXCN = 18,
        None,
        Unspecified,
        Atlantic,
        Europe,
        AsiaPacific,
        IndianOcean,
        Pacific,
        G1,
        G2,
        G1p,
        G2p,
        G3,
        G4,
        _129,
        _130,
        _131,
        _133,
        _134,
        _135
    }
}
