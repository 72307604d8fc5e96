/*
 * Gives one client its own view of a GNSS engine that several clients share through
 * GNSSEngineManager. Connect registers the client and receives a shared wrapper. The handlers
 * attached to that wrapper keep only the change-request events this client raised and forward them
 * to the caching base. Incoming receiver data is thinned before publishing: OnWeekTimeReceived
 * updates a per-2-second epoch counter, and PositionFrequencySatisfied reads it. Synthesized
 * positions are dropped, or dithered and relabelled, depending on the client's high-accuracy
 * entitlement. Reported capabilities and requested position frequency are trimmed to the client's
 * RTX and multi-Hz entitlements, and every outbound command first checks that a wrapper is held.
 */
namespace Brimeto.GNSSDirect.Server
{
    using System;
    using System.Collections.ObjectModel;

    using Brimeto.GalneNix.Core;
    using Brimeto.GalneNix.Core.Authorization;
    using Brimeto.GalneNix.GNSS.Core.Data;
    using Brimeto.GalneNix.GNSS.Core.Data.Epoch;
    using Brimeto.GalneNix.GNSS.Engine;
    using Brimeto.GalneNix.GNSS.System.GNSS.Algorithms;
    using Brimeto.GalneNix.GNSS.System.GNSS.Data;
    using Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData;
    using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;
    using Brimeto.GalneNix.GNSS.System.GNSS.SendData;
    using Brimeto.GalneNix.GNSS.System.GNSS.SendData.Types;

    public class ShareableGNSSEngine : ShareableGNSSEngineCoreCachingBase<IGNSSEngineCore>,
                                       IDisposable,
                                       IShareableGNSSEngineCore,
                                       IShareableGNSSEngine
    {
        /// <summary>
        /// Copied once from the client in the constructor and used here to tag log messages; it is
        /// not re-read from the client later.
        /// </summary>
        private int m_connectionID;

        private const double MaximumEpochTime = 2.0;
        /// <summary>
        /// Index of the 2-second window of the last week-time epoch (TimeMS / 2000). It starts at
        /// 0, so a first epoch with TimeMS 500 matches it and raises the counter to 1 rather than
        /// resetting it.
        /// </summary>
        private ulong m_lastRcvrTime;
        /// <summary>
        /// Counts the week-time epochs seen in the current window after the first, so 0 means only
        /// the opening epoch has arrived. As a byte it wraps back to 0 after 255 increments in C#'s
        /// default unchecked context.
        /// </summary>
        private byte m_epochAccum = 0;

        /// <summary>
        /// Identity registered with the manager and compared with request.Requester to tell this
        /// client's requests from other clients'. DisposeInternal sets it to null.
        /// </summary>
        private IGNSSEngineClient m_gnssEngineClient;
        private GNSSEngineManager m_gnssEngineManager;
        /// <summary>
        /// Shared wrapper returned by Register. It is null whenever this instance is not connected,
        /// and VerifyReadyState and the subscribe helpers test exactly that.
        /// </summary>
        private IShareableWrapper m_shareableEngine;

        /// <summary>
        /// Configuration request captured at ChangeHeld so AcknowledgeConfigChangingReceived can
        /// release its hold. It is cleared when Changed arrives.
        /// </summary>
        private ReceiverChangeRequest<IReceiverConfiguration> m_configurationChangeRequest;
        /// <summary>
        /// Operation request captured at ChangeHeld so AcknowledgeOperationOccurringReceived can
        /// release its hold. It is cleared when Changed arrives.
        /// </summary>
        private ReceiverChangeRequest<IReceiverOperation> m_operationChangeRequest;

        /// <summary>
        /// Created on the first synthesized position that reaches dithering and reused afterwards,
        /// so any state the algorithm keeps carries from one solution to the next.
        /// </summary>
        private PositionDithering ditheringAlgorithm;
        /// <summary>
        /// Frequency recorded from the latest changed configuration target. While it equals Hz10,
        /// PositionFrequencySatisfied lets every epoch through.
        /// </summary>
        private PositionFrequencyType m_requestedPositionFrequency;

        /// <summary>
        /// The getter reads the base's cached value, which SetConfiguration does not write. A set
        /// therefore shows up here only once the base's own cache changes.
        /// </summary>
        public new IReceiverConfiguration Configuration
        {
            get => base.Configuration;
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                SetConfiguration(value);
            }
        }

        public int ConnectionID
        {
            get => m_connectionID;
            private set => m_connectionID = value;
        }

        /// <summary>
        /// Null while not connected, since it returns the wrapper field directly.
        /// </summary>
        protected override IGNSSEngineCore Decorated => m_shareableEngine;

        private PositionDithering Dithering
        {
            get => ditheringAlgorithm;
            set => ditheringAlgorithm = value;
        }

        private PositionFrequencyType PositionFrequency
        {
            get => m_requestedPositionFrequency;
            set => m_requestedPositionFrequency = value;
        }

        /// <summary>
        /// Does not connect. Dithering stays null so it is built lazily, and frequency starts at
        /// Hz10 so no epochs are filtered until a changed configuration records another value.
        /// </summary>
        public ShareableGNSSEngine(IGNSSEngineClient gnssEngineClient, GNSSEngineManager gnssEngineManager)
        {
            if (gnssEngineClient == null)
            {
                throw new ArgumentNullException("gnssEngineClient");
            }

            var manager = gnssEngineManager;
            if (manager == null)
            {
                throw new ArgumentNullException("gnssEngineManager");
            }

            Dithering = null;
            PositionFrequency = PositionFrequencyType.Hz10;

            m_gnssEngineClient = gnssEngineClient;

            m_gnssEngineManager = gnssEngineManager;

            m_connectionID = gnssEngineClient.ConnectionID;
        }

        public void Connect(Uri connectionUri)
        {
            if (m_shareableEngine != null)
            {
                // Goes to the base handler rather than the override, so the engine already held is
                // neither unregistered nor disposed by a second Connect.
                base.OnConnectFailed(UriConnectFailedReason.Inaccessible);
                return;
            }

            UnsubscribeFromEvents();

            IShareableWrapper shareableEngine = null;

            try
            {
                // Register failures are reported through OnConnectFailed, not thrown. An
                // authorization error maps to NotAuthorized, FailedToOpenException to
                // FailedToOpen, UriFormatException to BadUri, and anything else to Inaccessible.
                shareableEngine = m_gnssEngineManager.Register(m_gnssEngineClient, connectionUri);
            }
            catch (AuthorizationException)
            {
                OnConnectFailed(UriConnectFailedReason.NotAuthorized);
                return;
            }
            catch (GalneNix.Connections.FailedToOpenException)
            {
                OnConnectFailed(UriConnectFailedReason.FailedToOpen);
                return;
            }
            catch (UriFormatException)
            {
                OnConnectFailed(UriConnectFailedReason.BadUri);
                return;
            }
            catch (Exception)
            {
                OnConnectFailed(UriConnectFailedReason.Inaccessible);
                return;
            }

            if (shareableEngine == null)
            {
                OnConnectFailed(UriConnectFailedReason.Inaccessible);
                return;
            }

            try
            {
                // The field must be set before SubscribeToEvents, which returns without attaching
                // when it is null. Handlers are attached before Connect so that a
                // ConnectionAcquired or ConnectFailed raised by it is handled. A failure here goes
                // through the override, which detaches, unregisters and clears the field again.
                m_shareableEngine = shareableEngine;
                ResetStatus();
                SubscribeToEvents();
                shareableEngine.Connect(m_gnssEngineClient);
            }
            catch (Exception failedToConnect)
            {
                Log.Instance<ShareableGNSSEngine>(this).ErrorFormat("An exception occured while connecting to the engine '{0}'." + failedToConnect.Message, ConnectionID, failedToConnect);
                OnConnectFailed(UriConnectFailedReason.Inaccessible);
            }
        }

        /// <summary>
        /// Throws InvalidOperationException when not connected, but errors from releasing the hold
        /// are only logged. OnConfigurationChanging also calls this directly when a held change
        /// equals the current configuration.
        /// </summary>
        public void AcknowledgeConfigChangingReceived()
        {
            VerifyReadyState();

            try
            {
                m_shareableEngine.ConfigurationPolicy.ReleaseHold(m_configurationChangeRequest, m_gnssEngineClient);
            }
            catch (Exception failedToConnect)
            {
                Log.Instance<ShareableGNSSEngine>(this).ErrorFormat("An exception occured while connecting to the engine '{0}'." + failedToConnect.Message, ConnectionID, failedToConnect);
            }
        }

        /// <summary>
        /// Releases the hold taken by the operation policy after OnOperationOccurring was raised;
        /// errors from the release are logged, not thrown.
        /// </summary>
        public void AcknowledgeOperationOccurringReceived()
        {
            VerifyReadyState();

            try
            {
                m_shareableEngine.OperationPolicy.ReleaseHold(m_operationChangeRequest, m_gnssEngineClient);
            }
            catch (Exception failedToConnect)
            {
                Log.Instance<ShareableGNSSEngine>(this).ErrorFormat("An exception occured while connecting to the engine '{0}'." + failedToConnect.Message, ConnectionID, failedToConnect);
            }
        }

        public void ApplyNMEAOutputSettings(INMEAOutputSettings settings)
        {
            VerifyReadyState();

            // Like the other command methods, this requires a connection and tags the request with
            // this client as requester. The outcome arrives later through the OperationPolicy
            // Resolved, ChangeHeld and Changed events.
            m_shareableEngine.SendOperationRequest(m_gnssEngineClient, new NMEAOutputOperation(settings));
        }

        public void InstallOption(string optionKey)
        {
            VerifyReadyState();

            m_shareableEngine.SendOperationRequest(m_gnssEngineClient, new InstallOptionOperation(optionKey));
        }

        public void Disconnect()
        {
            // Runs the disconnect override with ApiRequest. When no engine is held it returns
            // before the base is told, so no disconnect is published.
            OnDisconnected(DisconnectedReason.ApiRequest);
        }

        public void Reset()
        {
            VerifyReadyState();

            m_shareableEngine.SendOperationRequest(m_gnssEngineClient, new ReceiverOperation(ReceiverOperationType.Reset, false));
        }

        public void PowerDown()
        {
            VerifyReadyState();

            m_shareableEngine.SendOperationRequest(m_gnssEngineClient, new ReceiverOperation(ReceiverOperationType.PowerDown, false));
        }

        public void Dispose()
        {
            // After this the client reference is null, so SetConfiguration throws and OnConnected
            // drops its event.
            DisposeInternal(true);
            GC.SuppressFinalize(this);
        }

        protected override void SubscribeToEvents()
        {
            // Does nothing, including the base subscriptions, when no engine is held. Any
            // exception is logged, so attachment can stop part way through the list.
            try
            {
                var shareableEngine = m_shareableEngine;
                if (shareableEngine == null)
                {
                    return;
                }

                base.SubscribeToEvents();
                shareableEngine.ConnectFailed += OnConnectFailed;
                shareableEngine.ConfigurationPolicy.UserPermissionRequired += OnConfigurationUserPermissionRequired;
                shareableEngine.ConfigurationPolicy.Resolved += OnConfigurationResolved;
                shareableEngine.ConfigurationPolicy.ChangeHeld += OnConfigurationChangeHeld;
                shareableEngine.ConfigurationPolicy.Changed += OnConfigurationChanged;
                shareableEngine.OperationPolicy.UserPermissionRequired += OnOperationUserPermissionRequired;
                shareableEngine.OperationPolicy.Resolved += OnOperationResolved;
                shareableEngine.OperationPolicy.ChangeHeld += OnOperationChangeHeld;
                shareableEngine.OperationPolicy.Changed += OnOperationChanged;
                shareableEngine.ConnectionAcquired += OnConnectionAcquired;
            }
            catch (Exception failedToSubscribe)
            {
                Log.Instance<ShareableGNSSEngine>(this).ErrorFormat("An exception occured while connecting to the engine '{0}'." + failedToSubscribe.Message, ConnectionID, failedToSubscribe);
            }
        }

        protected override void UnsubscribeFromEvents()
        {
            // Detaches in the reverse order of SubscribeToEvents. It needs the wrapper field, so
            // it must run before that field is cleared.
            try
            {
                var shareableEngine = m_shareableEngine;
                if (shareableEngine == null)
                {
                    return;
                }

                shareableEngine.ConnectionAcquired -= OnConnectionAcquired;
                shareableEngine.OperationPolicy.Changed -= OnOperationChanged;
                shareableEngine.OperationPolicy.ChangeHeld -= OnOperationChangeHeld;
                shareableEngine.OperationPolicy.Resolved -= OnOperationResolved;
                shareableEngine.OperationPolicy.UserPermissionRequired -= OnOperationUserPermissionRequired;
                shareableEngine.ConfigurationPolicy.Changed -= OnConfigurationChanged;
                shareableEngine.ConfigurationPolicy.ChangeHeld -= OnConfigurationChangeHeld;
                shareableEngine.ConfigurationPolicy.Resolved -= OnConfigurationResolved;
                shareableEngine.ConfigurationPolicy.UserPermissionRequired -= OnConfigurationUserPermissionRequired;
                shareableEngine.ConnectFailed -= OnConnectFailed;
                base.UnsubscribeFromEvents();
            }
            catch (Exception failedToUnsubscribe)
            {
                Log.Instance<ShareableGNSSEngine>(this).ErrorFormat("An exception occured while connecting to the engine '{0}'." + failedToUnsubscribe.Message, ConnectionID, failedToUnsubscribe);
            }
        }

        protected override void OnConfigurationChanging(IReceiverConfiguration destination)
        {
            var isConnected = IsConnected;
            // When connected and the requested configuration already equals the current one, the
            // hold is released at once and the client is not notified of the change.
            if (isConnected && Equals(Configuration, destination))
            {
                AcknowledgeConfigChangingReceived();
                return;
            }

            // The target is cloned before its position frequency is adjusted, so the request
            // object the shared engine passes to every client is not altered. The base receives
            // the adjusted clone.
            var newDestination = (IReceiverConfiguration)destination.Clone();
            {
                SetPositionFrequencyType(newDestination);
            }

            if (IsConnected && Equals(Configuration, destination))
            {
                AcknowledgeConfigChangingReceived();
                return;
            }

            base.OnConfigurationChanging(newDestination);
        }

        protected override void OnConfigurationChanged(IReceiverConfiguration current)
        {
            var isConnected = IsConnected;
            // An unchanged configuration is swallowed here, so the base publishes only real
            // changes.
            if (isConnected && Equals(Configuration, current))
            {
                return;
            }

            // Cloned before adjustment for the same reason as in OnConfigurationChanging: the
            // shared request target stays untouched.
            var newCurrent = (IReceiverConfiguration)current.Clone();
            {
                SetPositionFrequencyType(newCurrent);
            }

            if (IsConnected && Equals(Configuration, current))
            {
                return;
            }

            base.OnConfigurationChanged(newCurrent);
        }

        protected override void OnConnectFailed(UriConnectFailedReason reason)
        {
            try
            {
                // The wrapper is read into a local before the field is cleared, because
                // UnsubscribeFromEvents needs the field and Unregister needs the wrapper.
                var shareableEngine = m_shareableEngine;
                UnsubscribeFromEvents();
                m_shareableEngine = null;
                if (shareableEngine != null)
                {
                    m_gnssEngineManager.Unregister(m_gnssEngineClient, shareableEngine);
                    // The wrapper is disposed only when no other client remains registered on it;
                    // otherwise the other clients keep using it.
                    if (shareableEngine.ClientCount == 0)
                    {
                        shareableEngine.Dispose();
                    }
                    shareableEngine = null;
                }
            }
            catch (Exception failedToConnect)
            {
                Log.Instance<ShareableGNSSEngine>(this).ErrorFormat("An exception occured while connecting to the engine '{0}'." + failedToConnect.Message, ConnectionID, failedToConnect);
            }

            // The base is notified even when teardown threw, so the failure reason always reaches
            // listeners.
            base.OnConnectFailed(reason);
        }

        protected override void OnConnected(IReceiverInfo info, IReceiverCapabilities capabilities)
        {
            var gnssEngineClient = m_gnssEngineClient;
            if (gnssEngineClient == null)
            {
                // A null client means Dispose has run, and the event is dropped.
                Log.Instance<ShareableGNSSEngine>(this).ErrorFormat("OnConnected: Received OmniSTAR LBand engine settings, but the client is no longer listening. Dropping...", ConnectionID);
                return;
            }

            var existingLBandEngineState = gnssEngineClient.HighAccuracyEnabled;
            var existingMultiHzEngineState = gnssEngineClient.MultiHzPositionsEnabled;

            // The capabilities are cloned so entitlement trimming affects only this client's copy.
            // The clone must be a ReceiverCapabilities for the cast to succeed.
            var adjustedCapabilities = (ReceiverCapabilities)capabilities.Clone();
            adjustedCapabilities.RTXCapable = existingLBandEngineState;
            if (!adjustedCapabilities.RTXCapable)
            {
                // ~7u clears the low three bits and keeps the rest; for example, 0x0F becomes
                // 0x08.
                adjustedCapabilities.SupportedLBand &= ~7u; // Remove the RTX bits from SupportedLBand if the user doesn't have RTX enabled.
            }
            // Multi-Hz capability also follows the client's entitlement.
            // PositionFrequencySatisfied reads this adjusted value through ReceiverCapabilities.
            adjustedCapabilities.MultiHzPositionsCapable = existingMultiHzEngineState;
            // This is only ever raised to true here, never lowered, so it stays as reported when
            // OmniSTAR is not supported.
            if (adjustedCapabilities.OmniSTARLBandCapable)
            {
                adjustedCapabilities.LBandSettingsCapable = true;
            }
            adjustedCapabilities.DualRTXCapable = false; // We're hiding dual RTX for now.

            base.OnConnected(info, adjustedCapabilities);
        }

        protected override void OnDisconnected(DisconnectedReason reason)
        {
            try
            {
                var shareableEngine = m_shareableEngine;
                UnsubscribeFromEvents();
                m_shareableEngine = null;
                // With no engine held the method returns before base.OnDisconnected, so a repeated
                // disconnect publishes nothing.
                if (shareableEngine == null)
                {
                    return;
                }

                // Unregisters without checking ClientCount or disposing the wrapper, unlike the
                // connect-failure path.
                m_gnssEngineManager.Unregister(m_gnssEngineClient, shareableEngine);
                base.OnDisconnected(reason);
                shareableEngine = null;
            }
            catch (Exception failedToDisconnect)
            {
                Log.Instance<ShareableGNSSEngine>(this).ErrorFormat("An exception occured while connecting to the engine '{0}'." + failedToDisconnect.Message, ConnectionID, failedToDisconnect);
            }
        }

        protected override void OnWeekTimeReceived(IWeekTime weekTime)
        {
            // This section is used for determining if we need to do position epoch removal.
            // Count the number of position epochs received in the current 2 second window.

            var currentRcvrTime = weekTime.DateTime.TimeMS / (1000UL * 2UL);

            if (currentRcvrTime != m_lastRcvrTime)
            {
                m_lastRcvrTime = currentRcvrTime;
                m_epochAccum = 0;
            }
            else
            {
                m_epochAccum++;
            }

            // The counter is updated before this check, so dropped epochs still advance it.
            if (!PositionFrequencySatisfied())
            {
                return;
            }

            base.OnWeekTimeReceived(weekTime);
        }

        protected override void OnTrackingStateReceived(ITrackingState trackingState)
        {
            // Every data handler shares the counter that only week time updates. After the first
            // week time in a window passes, later data passes until the next week time raises the
            // counter to 1.
            if (!PositionFrequencySatisfied())
            {
                return;
            }

            base.OnTrackingStateReceived(trackingState);
        }

        protected override void OnPositionSolutionReceived(IPositionSolution status)
        {
            if (!PositionFrequencySatisfied())
            {
                return;
            }

            // We're going to throw out synthesized solutions on engines that don't support the high accuracy feature.
            var WeekTime = status.WeekTime;
            // Only solutions with a time, CEA, position and augmentation, and with mode Undefined
            // or Synthesized, are altered; every other solution falls through unchanged.
            if (WeekTime != null)
            {
                var cea = status.CEA;
                if (cea != null)
                {
                    var position = status.Position;
                    if (position != null)
                    {
                        if ((status.SolutionMode == PositionSolutionModeType.Undefined || status.SolutionMode == PositionSolutionModeType.Synthesized) && status.Augmentation != null)
                        {
                            Log.Instance<ShareableGNSSEngine>(this).DebugFormat("Engine '{0}': Recieved synthesized position: Time: {1} Horizontal CEA: {2} Vertical CEA: {3}", ConnectionID, status.WeekTime.TimeOfWeekMS, status.CEA.Horizontal, status.CEA.Vertical);

                            // A synthesized high-accuracy solution from RTK, RTKLite, RTX or
                            // RTXFast is discarded entirely for a client without high-accuracy
                            // entitlement.
                            if ((status.Augmentation.Engine == Augmentation.EngineType.RTK ||
                                status.Augmentation.Engine == Augmentation.EngineType.RTKLite ||
                                status.Augmentation.Engine == Augmentation.EngineType.RTX ||
                                status.Augmentation.Engine == Augmentation.EngineType.RTXFast) &&
                                !m_gnssEngineClient.HighAccuracyEnabled)
                            {
                                Log.Instance<ShareableGNSSEngine>(this).DebugFormat("Engine '{0}': Overriding and not publishing synthesized position on engine without high accuracy capability.", ConnectionID);
                                return;
                            }
                            else
                            {
                                // Every other qualifying solution, including high-accuracy ones
                                // for entitled clients, is dithered on a clone so the caller's
                                // object is untouched.
                                var editableStatus = (IPositionSolution)status.Clone();
                                if (Dithering == null)
                                {
                                    Dithering = new Brimeto.GalneNix.GNSS.System.GNSS.Algorithms.PositionDithering(1, 1);
                                }

                                // Dither may change the clone through the ref argument. A false
                                // result suppresses this solution completely.
                                if (Dithering.Dither(ref editableStatus))
                                {
                                    Log.Instance<ShareableGNSSEngine>(this).DebugFormat("Engine '{0}': Publishing position offset by dithering algorithm.", ConnectionID);
                                }
                                else
                                {
                                    Log.Instance<ShareableGNSSEngine>(this).DebugFormat("Engine '{0}': Not publishing position, as within 2 (1mm res) + 2 meters of last position.", ConnectionID);
                                    return;
                                }

                                Log.Instance<ShareableGNSSEngine>(this).DebugFormat("Engine '{0}': Publishing offset position T: {1} Horizontal CEA: {2} Vertical CEA: {3}", ConnectionID, editableStatus.WeekTime.TimeOfWeekMS, editableStatus.CEA.Horizontal, editableStatus.CEA.Vertical);

                                // The published clone is relabelled as a basic-grade,
                                // single-frequency SBAS float solution, whatever augmentation it
                                // originally carried.
                                editableStatus.Augmentation = new Augmentation(Augmentation.SolutionType.FloatPosition, Augmentation.EngineType.BasicGrade, Augmentation.SourceType.SBAS, Augmentation.OccupationType.NotApplicable, Augmentation.FrequencyType.Single, Augmentation.NetworkType.Private, Augmentation.RTXType.RTXNone);

                                base.OnPositionSolutionReceived(editableStatus);
                                return;
                            }
                        }
                    }
                }
            }

            base.OnPositionSolutionReceived(status);
        }

        protected override void OnRTCStatusReceived(IRTCStatus rtcStatus)
        {
            if (!PositionFrequencySatisfied())
            {
                return;
            }

            // Reads the base's cached solution. When that solution is dithered, a clone is
            // published with RTCAge set to -1; otherwise, or with no cached solution, the original
            // status passes through.
            var solution = PositionSolution;
            if (solution != null)
            {
                var isDithered = PositionSolution.DitheredPosition;
                if (!isDithered)
                {
                    base.OnRTCStatusReceived(rtcStatus);
                    return;
                }

                var virtualRTCStatus = (IRTCStatus)rtcStatus.Clone();
                virtualRTCStatus.RTCAge = -1;

                base.OnRTCStatusReceived(virtualRTCStatus);
                return;
            }

            base.OnRTCStatusReceived(rtcStatus);
        }

        protected override void OnSBASStatusReceived(IRTCStatusSBAS sbasStatus)
        {
            if (!PositionFrequencySatisfied())
            {
                return;
            }

            base.OnSBASStatusReceived(sbasStatus);
        }

        protected override void OnITRFEpochStatusReceived(IRTCStatusITRFEpoch itrfEpochStatus)
        {
            if (!PositionFrequencySatisfied())
            {
                return;
            }

            base.OnITRFEpochStatusReceived(itrfEpochStatus);
        }

        protected override void OnRTXSubscriptionStatusReceived(ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription> rtxSubscriptionStatus)
        {
            // This status skips the epoch-frequency gate and is forwarded only when
            // ReceiverCapabilities reports RTX.
            if (ReceiverCapabilities.RTXCapable)
            {
                base.OnRTXSubscriptionStatusReceived(rtxSubscriptionStatus);
            }
        }

        private void SetConfiguration(IReceiverConfiguration configuration)
        {
            Log.Instance<ShareableGNSSEngine>(this).TraceFormat("Engine '{0}': Setting IReceiverConfiguration", ConnectionID);

            // These two checks throw to the caller. Errors inside the following try block are only
            // logged.
            if (m_gnssEngineClient == null) throw new InvalidOperationException("An attempt was made to configure a receiver that has never been configured.  Please configure at least once");

            if (m_gnssEngineClient.ReceiverConfiguration == null) throw new InvalidOperationException("You must call the OnConfigurationChanged event before setting a configuration object as there's no base to adjust");

            try
            {
                // The caller's object is adjusted in place, not cloned. The request is sent only
                // while the wrapper reports a connection; otherwise the configuration is just
                // stored on the client.
                SetPositionFrequencyType(configuration);

                m_gnssEngineClient.ReceiverConfiguration = configuration;

                if (m_shareableEngine != null && m_shareableEngine.IsConnected)
                {
                    m_shareableEngine.SendConfigurationRequest(m_gnssEngineClient);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<ShareableGNSSEngine>(this).ErrorFormat("An exception occured while connecting to the engine '{0}'." + ex.Message, ConnectionID, ex);
            }
        }

        private void OnConfigurationResolved(ReceiverChangeRequest<IReceiverConfiguration> request, bool isSuccessful)
        {
            try
            {
                var sourceEngine = request.Requester;
                var currentEngine = m_gnssEngineClient;

                // Only a failed request raised by this client produces a denial. Successes, and
                // other clients' outcomes, are ignored here.
                if (sourceEngine == currentEngine && !isSuccessful)
                {
                    OnConfigurationChangeDenied();
                }
            }
            catch (Exception failedToReceiveResolved)
            {
                Log.Instance<ShareableGNSSEngine>(this).ErrorFormat("An exception occured while connecting to the engine '{0}'." + failedToReceiveResolved.Message, ConnectionID, failedToReceiveResolved);
            }
        }

        private void OnConfigurationChangeHeld(ReceiverChangeRequest<IReceiverConfiguration> request)
        {
            // The request is stored before notifying, because OnConfigurationChanging may call
            // AcknowledgeConfigChangingReceived at once, and that reads this field.
            m_configurationChangeRequest = request;
            OnConfigurationChanging(request.Target);
        }

        private void OnConfigurationChanged(ReceiverChangeRequest<IReceiverConfiguration> request)
        {
            m_configurationChangeRequest = null;
            // The frequency is taken from the unadjusted target and recorded before notifying, so
            // the epoch gate updates even when the override returns early for an unchanged
            // configuration.
            PositionFrequency = request.Target.ReceiverSettings.PositionFrequency;
            // Resolves to the IReceiverConfiguration overload, the protected override above, not
            // to this method.
            OnConfigurationChanged(request.Target);
        }

        private void DisposeInternal(bool disposing)
        {
            // Only the disposing path does any work; a false argument leaves all fields untouched.
            if (!disposing) return;

            // Runs first because it needs the wrapper field. The client is cleared last because
            // Unregister needs it, and the shared wrapper is never disposed here.
            UnsubscribeFromEvents();

            var shareableEngine = m_shareableEngine;
            m_shareableEngine = null;
            if (shareableEngine != null)
            {
                m_gnssEngineManager.Unregister(m_gnssEngineClient, shareableEngine);
            }

            m_gnssEngineClient = null;
        }

        private void VerifyReadyState()
        {
            // Each command and acknowledgement calls this first, so calls made before Connect,
            // after a failure or after disconnect throw InvalidOperationException.
            if (m_shareableEngine == null)
            {
                throw new InvalidOperationException("Connect before trying to interact with the engine");
            }
        }

        private void OnOperationResolved(ReceiverChangeRequest<IReceiverOperation> request, bool isSuccessful)
        {
            try
            {
                var sourceEngine = request.Requester;
                var currentEngine = m_gnssEngineClient;

                // Mirrors OnConfigurationResolved: only a failed operation that this client
                // requested is reported as denied.
                if (sourceEngine == currentEngine && !isSuccessful)
                {
                    OnOperationRequestDenied();
                }
            }
            catch (Exception failedToReceiveResolved)
            {
                Log.Instance<ShareableGNSSEngine>(this).ErrorFormat("An exception occured while connecting to the engine '{0}'." + failedToReceiveResolved.Message, ConnectionID, failedToReceiveResolved);
            }
        }

        private void OnOperationUserPermissionRequired(ReceiverChangeRequest<IReceiverOperation> request)
        {
            try
            {
                var sourceEngine = request.Requester;
                var currentEngine = m_gnssEngineClient;

                // The shared policy raises this for every client; only the requester is asked, and
                // only the request identifier is passed on.
                if (sourceEngine == currentEngine)
                {
                    OnOperationUserPermissionRequired(request.Identifier);
                }
            }
            catch (Exception failedToReceiveResolved)
            {
                Log.Instance<ShareableGNSSEngine>(this).ErrorFormat("An exception occured while connecting to the engine '{0}'." + failedToReceiveResolved.Message, ConnectionID, failedToReceiveResolved);
            }
        }

        private void OnConfigurationUserPermissionRequired(ReceiverChangeRequest<IReceiverConfiguration> request)
        {
            try
            {
                var sourceEngine = request.Requester;
                var currentEngine = m_gnssEngineClient;

                // Forwards a configuration permission request only when this client originated it,
                // passing only its identifier.
                if (sourceEngine == currentEngine)
                {
                    OnConfigurationChangeUserPermissionRequired(request.Identifier);
                }
            }
            catch (Exception failedToReceiveResolved)
            {
                Log.Instance<ShareableGNSSEngine>(this).ErrorFormat("An exception occured while connecting to the engine '{0}'." + failedToReceiveResolved.Message, ConnectionID, failedToReceiveResolved);
            }
        }

        private void OnConnectionAcquired(IGNSSEngineClient client, IReceiverConfiguration configuration, bool isSuccessfulConnection)
        {
            try
            {
                Log.Instance<ShareableGNSSEngine>(this).DebugFormat("Connection Acquired. ID '{0}' Client '{1}', Configuration {2}, Successful? '{3}'", ConnectionID, client, configuration, isSuccessfulConnection);

                // ConnectionAcquired fires for every client of the shared engine, so events for
                // other clients are ignored.
                if (client != m_gnssEngineClient) return;

                Log.Instance<ShareableGNSSEngine>(this).DebugFormat("Engine '{0}': Refreshing connection cache based on current engine state.", ConnectionID);
                // The cache is refreshed before the configuration is replayed and before
                // ReceiverInfo, capabilities, hardware status and RTX status are read and
                // published.
                RefreshCache();

                var adjustedConfiguration = (IReceiverConfiguration)configuration.Clone();

                Log.Instance<ShareableGNSSEngine>(this).DebugFormat("Engine '{0}': IReceiverConfiguration acquired.", ConnectionID);

                // Replays Changing and then Changed so the client receives the engine's
                // configuration. Changing may release a hold instead if the configuration is
                // unchanged.
                OnConfigurationChanging(adjustedConfiguration);
                OnConfigurationChanged(adjustedConfiguration);
                // On an unsuccessful connection only the configuration is replayed; no connected
                // or status events are published.
                if (isSuccessfulConnection)
                {
                    Log.Instance<ShareableGNSSEngine>(this).DebugFormat("Engine '{0}': Informing connection of successful connection.", ConnectionID);
                    PublishConnected(ReceiverInfo, ReceiverCapabilities);
                    PublishHardwareStatusReceived(HardwareStatus);
                    PublishRTXSubscriptionStatusReceived(RTXSubscriptionStatus);
                }
            }
            catch (Exception failedToConnect)
            {
                Log.Instance<ShareableGNSSEngine>(this).ErrorFormat("An exception occured while connecting to the engine '{0}'." + failedToConnect.Message, ConnectionID, failedToConnect);
            }
        }

        private void OnOperationChangeHeld(ReceiverChangeRequest<IReceiverOperation> request)
        {
            // The request is kept for AcknowledgeOperationOccurringReceived. The flag tells the
            // client whether it originated the operation.
            m_operationChangeRequest = request;
            OnOperationOccurring(request.Target, request.Requester == m_gnssEngineClient);
        }

        private void OnOperationChanged(ReceiverChangeRequest<IReceiverOperation> request)
        {
            m_operationChangeRequest = null;
            // The flag is true only when this client requested the operation, and the held request
            // is cleared first.
            OnOperationOccurred(request.Target, request.Requester == m_gnssEngineClient);
        }

        private bool PositionFrequencySatisfied()
        {
            var multiHz = ReceiverCapabilities.MultiHzPositionsCapable;
            // Traced: Hz10 accepts everything. Any other frequency with multi-Hz capability
            // accepts only while the counter is 0; without multi-Hz everything is accepted. For
            // example, with a non-Hz10 frequency, multi-Hz, and the second week time in a window,
            // the counter is 1 and the epoch is dropped.
            if (PositionFrequency == PositionFrequencyType.Hz10)
            {
                // Always accept 10hz engines
                return true;
            }

            if (multiHz && m_epochAccum == 0)
            {
                // Always accept 50hz engines that aren't sending 10hz
                return true;
            }

            if (multiHz && m_epochAccum != 0)
            {
                // Throw out all of the other epochs on this engine
                return false;
            }

            return true;
        }

        private void SetPositionFrequencyType(IReceiverConfiguration destination)
        {
            // Mutates the argument: callers pass a clone or their own object. Any and Hz10 are
            // left as they are. Any other value becomes Hz10 when the client lacks multi-Hz and is
            // kept unchanged otherwise.
            var requestedPositionFrequency = destination.ReceiverSettings.PositionFrequency;

            switch (requestedPositionFrequency)
            {
                // Ignore user requests for 10/50hz
                case PositionFrequencyType.Any:
                case PositionFrequencyType.Hz10:
                    break;

                // If the user has selected 10/50, use the engine's preference instead
                default:
                    if (!m_gnssEngineClient.MultiHzPositionsEnabled)
                    {
                        // Only set it to 10hz if the engine can support 10hz
                        destination.ReceiverSettings.PositionFrequency = PositionFrequencyType.Hz10;
                    }

                    break;
            }
        }
    }
}
