namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types
{
    /// <summary>
    /// Values after None are implicit (1 to 6); inserting a value renumbers those after it.
    /// </summary>
    public enum RTCSourceType
    {
        None = 0,
        Internet,
        OmniSTAR,
        Satellite = OmniSTAR,
        Demodulator = OmniSTAR,
        OmniSTAR_and_Internet,
        SBAS,
        RTKRadio,
        BaseReceiver = RTKRadio,
        RTX
    }
}
