using System;

using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData
{
    /// <summary>
    /// One RTX subscription; several are delivered together, keyed by Type.
    /// </summary>
    public interface IRTCStatusRTXSubscription : ICloneable, IEquatable<IRTCStatusRTXSubscription>, IRTCReceivedData
    {
        /// <summary>The type of RTX subscription that the receiver has (F9P, FP, VP, CenterPoint, etc.)</summary>
        RTXSubscriptionType Type { get; set; }

        /// <summary>The start date of the subscription</summary>
        DateTime StartDate { get; set; }

        /// <summary>The end date of the subscription</summary>
        DateTime EndDate { get; set; }

        /// <summary>The countries that are exempt from the subscription (if any)</summary>
        RTXExemptionType Exemption { get; set; }
    }
}
