/*
 * Extends the minimal factory state with OmniSTAR, ITRF epoch and RTX subscription status, holding
 * the latter per subscription type.
 */
using System.Collections.Generic;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.GalneNix.GNSS.System.GNSS.Device
{
    public class GNSSDataFactoryStateData : MinimalGNSSDataFactoryStateData
    {
        public Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData.IRTCStatusOmniSTAR OmniSTARStatus { get; set; }
        public Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData.IRTCStatusITRFEpoch ITRFEpochStatus { get; set; }
        public Dictionary<RTXSubscriptionType, Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData.IRTCStatusRTXSubscription> RTXSubscriptionStatusEntries { get; set; }

        public GNSSDataFactoryStateData()
            : base()
        {
            // Only the dictionary is created here; the OmniSTAR and ITRF status properties start
            // null. Keying by RTXSubscriptionType keeps at most one status per subscription.
            RTXSubscriptionStatusEntries = new Dictionary<RTXSubscriptionType, Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData.IRTCStatusRTXSubscription>();
        }
   }
}
