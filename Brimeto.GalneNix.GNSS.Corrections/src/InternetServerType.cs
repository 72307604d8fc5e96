namespace Brimeto.GalneNix.GNSS.Corrections
{
    /// <summary>
    /// The kind of internet correction server. The values follow the wire order of the server
    /// (None, Direct, NTRIP, RTX).
    /// </summary>
    public enum InternetServerType
    {
        None = 0,
        Direct = 1,
        NTRIP = 2,
        RTX = 3,
        RTXSRV = RTX,
        RTCM = 4,
    }
}
