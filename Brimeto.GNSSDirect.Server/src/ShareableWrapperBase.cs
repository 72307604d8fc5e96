/*
 * Mirrors a shared GNSS engine core for a subclass. It copies the core's current receiver state
 * into its own inherited properties and hooks the core's events to its own handlers. The subclass
 * supplies the core, and each method returns without doing anything when that core is null.
 * Unsubscribing detaches the handlers in the exact reverse of the order they were attached.
 * Because handlers are attached with +=, calling SubscribeToEvents twice without unsubscribing
 * attaches each handler twice.
 */
using Brimeto.GalneNix.Authorization.v2;
using Brimeto.GalneNix.Core.Authorization;
using Brimeto.GalneNix.GNSS.Core.Data.Epoch;
using Brimeto.GalneNix.GNSS.Engine;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData;
using IReceiverStatusEvents = Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Status.IReceiverStatusEvents;
namespace Brimeto.GNSSDirect.Server
{
    public abstract class ShareableWrapperBase : GNSSEngineCoreBase
    {
        /// <summary>
        /// Each method reads this once into a local, so it works against one instance even if the
        /// property later returns a different core.
        /// </summary>
        protected abstract IGNSSEngineCore GNSSEngineCore { get; }

        protected virtual void RefreshCache()
        {
            var core = GNSSEngineCore;
            if (core == null) return;
            // Written directly to the field _receiverConfiguration, while every other value here
            // goes through a property.
            _receiverConfiguration = core.ReceiverConfiguration;
            IsConnected = core.IsConnected;
            ReceiverInfo = core.ReceiverInfo;
            ReceiverCapabilities = core.ReceiverCapabilities;
            HardwareStatus = core.HardwareStatus;
            WeekTime = core.WeekTime;
            TrackingState = core.TrackingState;
            PositionSolution = core.PositionSolution;
            RTCStatus = core.RTCStatus;
            InternetStatus = core.InternetStatus;
            OmniSTARStatus = core.OmniSTARStatus;
            SBASStatus = core.SBASStatus;
            ITRFEpochStatus = core.ITRFEpochStatus;
            RTXSubscriptionStatus = core.RTXSubscriptionStatus;
        }
        protected virtual void SubscribeToEvents()
        {
            var core = GNSSEngineCore;
            if (core == null) return;
            // Each handler added here must also be removed in UnsubscribeFromEvents; one that is
            // added but not removed keeps this wrapper attached to the core.
            core.Connected += OnConnected;
            core.Disconnected += OnDisconnected;
            core.HardwareStatusReceived += OnHardwareStatusReceived;
            core.WeekTimeReceived += OnWeekTimeReceived;
            core.TrackingStateReceived += OnTrackingStateReceived;
            core.PositionSolutionReceived += OnPositionSolutionReceived;
            core.RTCStatusReceived += OnRTCStatusReceived;
            core.InternetStatusReceived += OnInternetStatusReceived;
            core.OmniSTARStatusReceived += OnOmniSTARStatusReceived;
            core.SBASStatusReceived += OnSBASStatusReceived;
            core.ITRFEpochStatusReceived += OnITRFEpochStatusReceived;
            core.RTXSubscriptionStatusReceived += OnRTXSubscriptionStatusReceived;
        }
        protected virtual void UnsubscribeFromEvents()
        {
            // This must return the same core that SubscribeToEvents used; if the property now
            // returns a different core, the old one keeps its handlers.
            var core = GNSSEngineCore;
            if (core == null) return;
            core.RTXSubscriptionStatusReceived -= OnRTXSubscriptionStatusReceived;
            core.ITRFEpochStatusReceived -= OnITRFEpochStatusReceived;
            core.SBASStatusReceived -= OnSBASStatusReceived;
            core.OmniSTARStatusReceived -= OnOmniSTARStatusReceived;
            core.InternetStatusReceived -= OnInternetStatusReceived;
            core.RTCStatusReceived -= OnRTCStatusReceived;
            core.PositionSolutionReceived -= OnPositionSolutionReceived;
            core.TrackingStateReceived -= OnTrackingStateReceived;
            core.WeekTimeReceived -= OnWeekTimeReceived;
            core.HardwareStatusReceived -= OnHardwareStatusReceived;
            core.Disconnected -= OnDisconnected;
            core.Connected -= OnConnected;
        }
    }
}
