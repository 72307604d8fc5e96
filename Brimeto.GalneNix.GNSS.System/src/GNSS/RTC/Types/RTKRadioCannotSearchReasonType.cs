/*
 * Unknown and None share 0; the rest follow implicitly, from RTK1CannotAutoInitialise (1) through
 * CancelledPoorPropagationRatio (7).
 */
namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types
{
    public enum RTKRadioCannotSearchReasonType
    {
        Unknown = 0,
        None = Unknown,
        RTK1CannotAutoInitialise,
        SearchDisabled,
        NotStatic,
        LessThan5CommonSVs,
        InsufficientMeasurementAveraging,
        InsufficientL2Measurements,
        CancelledPoorPropagationRatio
    }
}
