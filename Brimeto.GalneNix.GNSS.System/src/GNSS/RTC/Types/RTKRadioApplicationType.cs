namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types
{
    /// <summary>
    /// Ordinals 0 to 3 in declaration order.
    /// </summary>
    public enum RTKRadioApplicationType
    {
        RTK1 = 0,
        RTK15_175_L1,
        RTK15_175_Wide,
        Unspecified
    }
}
