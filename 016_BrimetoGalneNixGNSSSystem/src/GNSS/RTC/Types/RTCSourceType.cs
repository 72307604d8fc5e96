namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types
{
    /// <summary>
    /// Values after None are implicit (1 to 5); inserting a value renumbers those after it.
    /// </summary>
    public enum RTCSourceType
    {
        None = 0,
        Internet,
        OmniSTAR,
        OmniSTAR_and_Internet,
        SBAS,
        RTKRadio
    }
}
