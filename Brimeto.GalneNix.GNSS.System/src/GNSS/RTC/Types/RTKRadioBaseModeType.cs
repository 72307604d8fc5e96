namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types
{
    /// <summary>
    /// Each value but AUTO combines a radio model and a baud rate.
    /// </summary>
    public enum RTKRadioBaseModeType
    {
        TT450s_4800 = 0,
        TT450s_9600,
        TTII_4800,
        AUTO
    }
}
