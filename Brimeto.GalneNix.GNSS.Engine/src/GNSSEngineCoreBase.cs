/*
 * Holds the latest state reported by a GNSS receiver and raises one event for each kind of report.
 * A derived engine feeds parsed data into the protected On methods, which store the value in the
 * matching property and then call a Publish method that forwards non-null values to subscribers.
 * Hardware, RTC, internet, OmniSTAR, SBAS, ITRF epoch and RTX subscription reports are stored and
 * published only when they differ from the stored value. Week time, tracking state and position
 * solution are stored and published on every call. OnConnected and OnDisconnected set the
 * connection state, while ResetStatus and ResetConfiguration clear stored state separately.
 */
namespace Brimeto.GalneNix.GNSS.Engine
{
    using global::System;
    using global::System.Collections.ObjectModel;
    using Brimeto.GalneNix.Core;
    using Brimeto.GalneNix.GNSS.Core.Data.Epoch;
    using Brimeto.GalneNix.GNSS.System.GNSS.Data;
    using Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData;
    using Brimeto.GalneNix.GNSS.System.GNSS.RTC.SendData;
    using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;
    using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Status;
    using Brimeto.GalneNix.GNSS.System.GNSS.SendData;

    public abstract class GNSSEngineCoreBase:
        IGNSSEngineCore{

        /// <summary>
        /// Backing field for ReceiverConfiguration, ReceiverSettings and RealtimeSettings. Only
        /// this class and derived classes can write it, and in this class only ResetConfiguration
        /// does so, setting it back to null.
        /// </summary>
        protected IReceiverConfiguration _receiverConfiguration;

        /// <summary>
        /// Connected Event Publisher
        /// </summary>
        public virtual event ProtectedEventHandler<IReceiverInfo, IReceiverCapabilities> Connected;

        /// <summary>
        /// Disconnected Event Publisher
        /// </summary>
        public virtual event ProtectedEventHandler<DisconnectedReason> Disconnected;

        /// <summary>
        /// HardwareStatus Event Publisher
        /// </summary>
        public virtual event ProtectedEventHandler<IHardwareStatus> HardwareStatusReceived;

        /// <summary>
        /// WeekTime Event Publisher
        /// </summary>
        public virtual event ProtectedEventHandler<IWeekTime> WeekTimeReceived;

        /// <summary>
        /// TrackingState Event Publisher
        /// </summary>
        public virtual event ProtectedEventHandler<ITrackingState> TrackingStateReceived;

        /// <summary>
        /// PositionSolution Event Publisher
        /// </summary>
        public virtual event ProtectedEventHandler<IPositionSolution> PositionSolutionReceived;

        /// <summary>
        /// RTCStatus Event Publisher
        /// </summary>
        public virtual event ProtectedEventHandler<IRTCStatus> RTCStatusReceived;

        /// <summary>
        /// InternetStatus Event Publisher
        /// </summary>
        public virtual event ProtectedEventHandler<IRTCStatusInternet> InternetStatusReceived;

        /// <summary>
        /// OmniSTARStatus Event Publisher
        /// </summary>
        public virtual event ProtectedEventHandler<IRTCStatusOmniSTAR> OmniSTARStatusReceived;

        /// <summary>
        /// SBASStatus Event Publisher
        /// </summary>
        public virtual event ProtectedEventHandler<IRTCStatusSBAS> SBASStatusReceived;

        /// <summary>
        /// ITRFEpochStatus Event Publisher
        /// </summary>
        public virtual event ProtectedEventHandler<IRTCStatusITRFEpoch> ITRFEpochStatusReceived;

        /// <summary>
        /// Indicates RTXSubscriptionStatus event has been invoked.
        /// </summary>
        public virtual event ProtectedEventHandler<ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription>> RTXSubscriptionStatusReceived;

        /// <summary>
        /// ReceiverConfiguration.
        /// </summary>
        public virtual IReceiverConfiguration ReceiverConfiguration
        {
            get
            {
                return this._receiverConfiguration;
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// ReceiverSettings subset of the ReceiverConfiguration property.
        /// </summary>
        public virtual IReceiverSettings ReceiverSettings
        {
            get
            {
                // While no configuration is held, for example after ResetConfiguration, this
                // returns null instead of dereferencing the null field.
                if(this._receiverConfiguration == null)
                {
                    return null;
                }

                return this._receiverConfiguration.ReceiverSettings;
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// RealtimeSettings subset of the ReceiverConfiguration property.
        /// </summary>
        public virtual IRealtimeSettings RealtimeSettings
        {
            get
            {
                // Same null guard as ReceiverSettings, so callers must handle a null result
                // whenever no configuration is held.
                if(this._receiverConfiguration == null)
                {
                    return null;
                }

                return this._receiverConfiguration.RealtimeSettings;
            }


            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Indicate an active connection.
        /// </summary>
        public virtual bool IsConnected
        {
            // OnConnected sets this to true, and OnDisconnected and ResetStatus set it to false.
            get;
            protected set;
        }
        
        /// <summary>
        /// <see cref="IReceiverInfo"/>
        /// </summary>
        public virtual IReceiverInfo ReceiverInfo
        {
            get;
            protected set;
        }
        
        /// <summary>
        /// <see cref="IReceiverCapabilities"/>
        /// </summary>
        public virtual IReceiverCapabilities ReceiverCapabilities
        {
            get;
            protected set;
        }

        /// <summary>
        /// <see cref="IHardwareStatus" />
        /// </summary>
        public virtual IHardwareStatus HardwareStatus
        {
            get;
            protected set;
        }

        /// <summary>
        /// <see cref="IWeekTime" /> 
        /// </summary>
        public virtual IWeekTime WeekTime
        {
            get;
            protected set;
        }

        /// <summary>
        /// <see cref="ITrackingState" />
        /// </summary>
        public virtual ITrackingState TrackingState
        {
            get;
            protected set;
        }

        /// <summary>
        /// <see cref="IPositionSolution" />
        /// </summary>
        public virtual IPositionSolution PositionSolution
        {
            get;
            protected set;
        }

        /// <summary>
        /// <see cref="IRTCStatus" />
        /// </summary>
        public virtual IRTCStatus RTCStatus
        {
            get;
            protected set;
        }

        /// <summary>
        /// <see cref="IRTCStatusInternet" />
        /// </summary>
        public virtual IRTCStatusInternet InternetStatus
        {
            get;
            protected set;
        }

        /// <summary>
        /// <see cref="IRTCStatusOmniSTAR" />
        /// </summary>
        public virtual IRTCStatusOmniSTAR OmniSTARStatus
        {
            get;
            protected set;
        }

        /// <summary>
        /// <see cref="IRTCStatusSBAS" />
        /// </summary>
        public virtual IRTCStatusSBAS SBASStatus
        {
            get;
            protected set;
        }

        /// <summary>
        /// <see cref="IRTCStatusITRFEpoch" />
        /// </summary>
        public virtual IRTCStatusITRFEpoch ITRFEpochStatus
        {
            get;
            protected set;
        }

        /// <summary>
        /// <see cref="IRTCStatusRTXSubscription" />
        /// </summary>
        public virtual ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription> RTXSubscriptionStatus
        {
            get;
            protected set;
        }

        /// <summary>
        /// Clears only the configuration and leaves the stored status and IsConnected to
        /// ResetStatus, so a full reset needs both calls.
        /// </summary>
        protected virtual void ResetConfiguration()
        {
            this._receiverConfiguration = null;
        }

        protected virtual void ResetStatus()
        {
            // Only properties are assigned here and no event is raised, so subscribers are not
            // told that IsConnected went false or that the values were cleared;
            // _receiverConfiguration is left as it is.
            this.IsConnected = false;
            this.ReceiverInfo = null;
            this.ReceiverCapabilities = null;
            this.HardwareStatus = null;
            this.WeekTime = null;
            this.TrackingState = null;
            this.PositionSolution = null;
            this.RTCStatus = null;
            this.InternetStatus = null;
            this.OmniSTARStatus = null;
            this.SBASStatus = null;
            this.ITRFEpochStatus = null;
            this.RTXSubscriptionStatus = null;
        }

        protected virtual void PublishConnected(IReceiverInfo info, IReceiverCapabilities capabilities)
        {
            // Connected is raised only when both arguments are present. If either is null,
            // OnConnected still marks the engine connected, but no subscriber hears of it.
            if( info != null && capabilities != null)
            {
                this.Connected.Publish(info,capabilities);
            }
        }

        protected virtual void PublishDisconnected(DisconnectedReason reason)
        {
            // Unlike the other Publish methods there is no guard here, so every call forwards the
            // reason.
            this.Disconnected.Publish(reason);
        }

        protected virtual void PublishHardwareStatusReceived(IHardwareStatus hardwareStatus)
        {
            // Null reports are dropped here, so an On method that stores null clears the property
            // but raises no event.
            if(hardwareStatus != null)
            {
                // Storing here as well means a direct call that bypasses OnHardwareStatusReceived
                // still updates HardwareStatus. The other Publish methods don't store their value.
                this.HardwareStatus = hardwareStatus;
                this.HardwareStatusReceived.Publish(hardwareStatus);
            }
        }

        protected virtual void PublishWeekTimeReceived(IWeekTime weekTime)
        {
            // The null check drops empty reports, so OnWeekTimeReceived(null) clears WeekTime
            // without notifying anyone.
            if(weekTime != null)
            {
                this.WeekTimeReceived.Publish(weekTime);
            }
        }
        protected virtual void PublishTrackingStateReceived(ITrackingState trackingState)
        {
            if(trackingState != null)
            {
                this.TrackingStateReceived.Publish(trackingState);
            }
        }

        protected virtual void PublishPositionSolutionReceived(IPositionSolution posvel)
        {
            if(posvel != null)
            {
                this.PositionSolutionReceived.Publish(posvel);
            }
        }

        protected virtual void PublishRTCStatusReceived(IRTCStatus rtcStatus)
        {
            if(rtcStatus != null)
            {
                this.RTCStatusReceived.Publish(rtcStatus);
            }
        }

        protected virtual void PublishInternetStatusReceived(IRTCStatusInternet internetStatus)
        {
            if(internetStatus != null)
            {
                this.InternetStatusReceived.Publish(internetStatus);
            }
        }

        protected virtual void PublishOmniSTARStatusReceived(IRTCStatusOmniSTAR omniSTARStatus)
        {
            if(omniSTARStatus != null)
            {
                this.OmniSTARStatusReceived.Publish(omniSTARStatus);
            }
        }

        protected virtual void PublishSBASStatusReceived(IRTCStatusSBAS sbasStatus)
        {
            if(sbasStatus != null)
            {
                this.SBASStatusReceived.Publish(sbasStatus);
            }
        }

        protected virtual void PublishITRFEpochStatusReceived(IRTCStatusITRFEpoch epochStatus)
        {
            if(epochStatus != null)
            {
                this.ITRFEpochStatusReceived.Publish(epochStatus);
            }
        }

        protected virtual void PublishRTXSubscriptionStatusReceived(ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription> rtxSubscriptionStatus)
        {
            if (rtxSubscriptionStatus != null)
            {
                this.RTXSubscriptionStatusReceived.Publish(rtxSubscriptionStatus);
            }
        }

        protected virtual void OnConnected(IReceiverInfo info, IReceiverCapabilities capabilities)
        {
            // The receiver details and the connected flag are set before publishing, so they are
            // already in place when Connected is raised.
            this.ReceiverInfo = info;
            this.ReceiverCapabilities = capabilities;
            this.IsConnected = true;

            // A receiver that reports it is not RTX capable drops any RTX subscription status left
            // from an earlier connection. With null capabilities the stored status is kept, and
            // the clearing itself raises no event.
            if (this.ReceiverCapabilities != null && !this.ReceiverCapabilities.RTXCapable)
            {
                this.RTXSubscriptionStatus = null;
            }

            // The values are handed on as given, so the null check in PublishConnected decides
            // whether subscribers are told.
            this.PublishConnected(info, capabilities);
        }

        protected virtual void OnDisconnected(DisconnectedReason reason)
        {
            // Only the flag changes, and the stored receiver info and status stay readable until
            // ResetStatus runs.
            this.IsConnected = false;
            this.PublishDisconnected(reason);
        }

        protected virtual void OnHardwareStatusReceived(IHardwareStatus hardwareStatus)
        {
            // object.Equals treats two nulls or the same reference as equal and otherwise calls
            // the incoming object's Equals, so a repeated identical report is neither stored nor
            // published. A change from a value to null stores null, but the Publish method drops
            // it, so no event follows.
            if (!object.Equals(hardwareStatus, this.HardwareStatus))
            {
                this.HardwareStatus = hardwareStatus;
                this.PublishHardwareStatusReceived(hardwareStatus);
            }
        }

        protected virtual void OnWeekTimeReceived(IWeekTime weekTime)
        {
            // There is no change check, so week time is stored and published on every call, even
            // when it equals the last value.
            this.WeekTime = weekTime;
            this.PublishWeekTimeReceived(weekTime);
        }

        protected virtual void OnTrackingStateReceived(ITrackingState trackingState)
        {
            // Stored and published on every call, like week time, so subscribers see each report.
            this.TrackingState = trackingState;
            this.PublishTrackingStateReceived(trackingState);
        }

        protected virtual void OnPositionSolutionReceived(IPositionSolution positionSolution)
        {
            // Stored and published on every call. A null solution clears the property without
            // raising PositionSolutionReceived.
            this.PositionSolution = positionSolution;
            this.PublishPositionSolutionReceived(positionSolution);
        }

        protected virtual void OnRTCStatusReceived(IRTCStatus rtcStatus)
        {
            // Same change-only rule as OnHardwareStatusReceived, so repeats are ignored and a
            // change to null clears RTCStatus silently.
            if (!object.Equals(rtcStatus, this.RTCStatus))
            {
                this.RTCStatus = rtcStatus;
                this.PublishRTCStatusReceived(rtcStatus);
            }
        }

        protected virtual void OnInternetStatusReceived(IRTCStatusInternet internetStatus)
        {
            // Change-only like RTCStatus, so identical internet reports don't reach subscribers
            // twice.
            if (!object.Equals(internetStatus, this.InternetStatus))
            {
                this.InternetStatus = internetStatus;
                this.PublishInternetStatusReceived(internetStatus);
            }
        }

        protected virtual void OnOmniSTARStatusReceived(IRTCStatusOmniSTAR omnistarStatus)
        {
            // Change-only. How precisely a repeat is recognised depends on the stored type's
            // Equals, and a new but equal-valued object counts as a change only if that type
            // doesn't override Equals.
            if (!object.Equals(omnistarStatus, this.OmniSTARStatus))
            {
                this.OmniSTARStatus = omnistarStatus;
                this.PublishOmniSTARStatusReceived(omnistarStatus);
            }
        }

        protected virtual void OnSBASStatusReceived(IRTCStatusSBAS sbasStatus)
        {
            // Change-only, and a transition to null stores null without publishing.
            if (!object.Equals(sbasStatus, this.SBASStatus))
            {
                this.SBASStatus = sbasStatus;
                this.PublishSBASStatusReceived(sbasStatus);
            }
        }

        protected virtual void OnITRFEpochStatusReceived(IRTCStatusITRFEpoch itrfEpochStatus)
        {
            // Change-only like the other RTC status kinds.
            if (!object.Equals(itrfEpochStatus, this.ITRFEpochStatus))
            {
                this.ITRFEpochStatus = itrfEpochStatus;
                this.PublishITRFEpochStatusReceived(itrfEpochStatus);
            }
        }

        protected virtual void OnRTXSubscriptionStatusReceived(ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription> rtxSubscriptionStatus)
        {
            // ReadOnlyDictionary does not override Equals, so this is a reference comparison. A
            // new dictionary instance with the same entries still counts as a change and is stored
            // and published, and passing the same instance again is ignored.
            if (!object.Equals(rtxSubscriptionStatus, this.RTXSubscriptionStatus))
            {
                // Storing happens before publishing, so RTXSubscriptionStatus already holds the
                // new dictionary when RTXSubscriptionStatusReceived is raised.
                this.RTXSubscriptionStatus = rtxSubscriptionStatus;
                this.PublishRTXSubscriptionStatusReceived(rtxSubscriptionStatus);
            }
        }
    }
}
