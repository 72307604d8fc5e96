/*
 * Values are implicit ordinals: None is 0, FifteenSeconds is 1, and so on up to FourMinutes at 6.
 */
namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types
{
    public enum RTCAgeLimit
    {
        None = 0,
        FifteenSeconds,
        TwentySeconds,
        TwentyFiveSeconds,
        OneMinute,
        TwoMinutes,
        FourMinutes
    }
}
