/*
 * Values are implicit ordinals: None is 0, then E1 is 1, E2 is 2 and E3 is 3.
 */
namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types
{
    public enum RTXExemptionType
    {
        None = 0,
        E1,
        E2,
        E3
    }
}
