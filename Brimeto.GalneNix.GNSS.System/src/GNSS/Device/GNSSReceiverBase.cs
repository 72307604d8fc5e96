using System;
using System.Collections.ObjectModel;
using System.Linq;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Connections;
using Brimeto.GalneNix.Device.Framework.Basic;
using Brimeto.GalneNix.GNSS.Core.Data.Epoch;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Epoch;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData;

namespace Brimeto.GalneNix.GNSS.System.GNSS.Device
{
    /// <summary>
    /// A base class for all GNSS receivers. GNSS receivers can be commanded with GNSS configuration data and requests.
    /// </summary>
    public abstract class GNSSReceiverBase : BasicDeviceBase, IEpochDataEvents, IReceiverStatusEvents, IRealtimeStatusEvents, IBrimetoRealtimeStatusEvents, IGNSSReceiver
    {
        /// <summary>
        /// Publishes when a known receiver has been detected connected to the system and it's information queried.
        /// This event is published after Open has been called on this receiver and the connection has been resumed, but not when the Suspend method has been called.
        /// </summary>
        public virtual event ProtectedEventHandler<IReceiverInfo, IReceiverCapabilities> Initialised;

        /// <summary>
        /// Publishes when a known receiver has failed to respond to requests for receiver information. This will mean that the receive is unrecognized and commands may or may not be supported.
        /// </summary>
        public virtual event ProtectedEventHandler InitialiseFailed;

        /// <summary>
        /// Publishes the current hardware status of the receiver. 
        /// </summary>
        public virtual event ProtectedEventHandler<IHardwareStatus> HardwareStatusReceived;

        /// <summary>
        /// Publishes the current week number and epoch. 
        /// </summary>
        public virtual event ProtectedEventHandler<IWeekTime> WeekTimeReceived;
        /// <summary>
        /// Publishes the current position, including DGPS corrections. 
        /// </summary>
        public virtual event ProtectedEventHandler<IPositionSolution> PositionSolutionReceived;
        /// <summary>
        /// Publishes the current satellite space vehicles tracking status.
        /// </summary>
        public virtual event ProtectedEventHandler<ITrackingState> TrackingStateReceived;

        /// <summary>
        /// Publishes generic status events to all alive implementers of IRealTimeStatusEvents.
        /// </summary>
        public virtual event ProtectedEventHandler<IRTCStatus> RTCStatusReceived;
        /// <summary>
        /// Publishes internet status information from internet correction sources to all alive implementers of IRealTimeStatusEvents.
        /// </summary>
        public virtual event ProtectedEventHandler<IRTCStatusInternet> InternetStatusReceived;
        /// <summary>
        /// Publishes OmniSTAR status information from OmniSTAR correction sources to all alive implementers of IRealTimeStatusEvents.
        /// </summary>
        public virtual event ProtectedEventHandler<IRTCStatusOmniSTAR> OmniSTARStatusReceived;
        /// <summary>
        /// Publishes SBAS status information from SBAS correction sources to all alive implementers of IRealTimeStatusEvents.
        /// </summary>
        public virtual event ProtectedEventHandler<IRTCStatusSBAS> SBASStatusReceived;
        /// <summary>
        /// Publishes ITRF epoch status information to all alive implementers of IRealTimeStatusEvents.
        /// </summary>
        public virtual event ProtectedEventHandler<IRTCStatusITRFEpoch> ITRFEpochStatusReceived;
        /// <summary>
        /// Publishes RTX subscription status information from RTX corrections to all alive implementers of IRealTimeStatusEvents.
        /// </summary>
        public virtual event ProtectedEventHandler<ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription>> RTXSubscriptionStatusReceived;

        /// <summary>
        /// Protected event handler for requests to the comms to send GNSS configuration messages out - this allows changes to the configuration to be broadcast throughout the system.
        /// </summary>
        protected virtual event ProtectedEventHandler<IGNSSSendData> ConfigureData;

        /// <summary>
        /// Protected event handler for requests to the comms to send GNSS requests out - this allows changes to the configuration to be broadcast throughout the system.
        /// </summary>
        protected virtual event ProtectedEventHandler<IGNSSRequest> RequestData;

        /// <summary>
        /// Opens the receiver on the given connection, leaving it suspended until initialisation
        /// runs on the working thread. A null connection throws before any base state is changed.
        /// </summary>
        public override void Open(IConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }
            // Suspend before base.Open so nothing is read from the device until OnInitialise runs
            // on the worker thread and resumes it; with this order, data arriving during Open is
            // held back instead of reaching a receiver that has not started initialising.
            connection.Suspend();
            base.Open(connection);
            // Initialisation is queued rather than run inline, so Open returns at once and the
            // resume happens on the receiver working thread, in order with any Configure or
            // Request calls queued after it.
            base.WorkQueue.Enqueue(OnInitialise);
        }

        /// <summary>
        /// Notify the receiver with data to update configuration
        /// The data is handled on the receiver working thread
        /// </summary>
        /// <param name="configData"></param>
        public virtual void Configure(IGNSSSendData configData)
        {
            // WorkQueue is null until the base class has been opened, so configuration sent before
            // Open is dropped silently rather than queued or thrown.
            if (base.WorkQueue == null)
            {
                return;
            }
            // Enqueueing keeps configuration messages in call order with initialisation and
            // requests, and moves the publish off the caller's thread.
            base.WorkQueue.Enqueue(OnConfigure, configData);
        }

        /// <summary>
        /// Notify the receiver with request data to request data from the GNSS receiver.
        /// The request is handled on the receiver working thread
        /// </summary>
        /// <param name="requestData"></param>
        public virtual void Request(IGNSSRequest requestData)
        {
            // As with Configure, a request made before Open is dropped silently because there is
            // no work queue yet.
            if (base.WorkQueue == null)
            {
                return;
            }
            base.WorkQueue.Enqueue(OnRequest, requestData);
        }

        /// <summary>
        /// Protected so only concrete receiver types can be created; the connection and work queue
        /// are set up later by Open.
        /// </summary>
        protected GNSSReceiverBase()
        {
        }

        /// <summary>
        /// Method called out on the receiver working thread, indicating that the connection is ready to be used to communicate with the GNSS receiver. 
        /// </summary>
        protected virtual void OnInitialise()
        {
            // The connection may have been closed between Open and this queued call running; in
            // that case it is left suspended rather than resumed.
            if (Connection.IsOpen)
            {
                Connection.Resume();
            }
        }

        /// <summary>
        /// Method called out on the receiver working thread, publishing configuration data to be sent to the GNSS receiver. 
        /// </summary>
        protected virtual void OnConfigure(IGNSSSendData configData)
        {
            // Raises the protected ConfigureData event so the comms layer can send the message;
            // when no subscriber is attached the configuration goes nowhere.
            ConfigureData.Publish(configData);
        }

        /// <summary>
        /// Method called out on the receiver working thread, publishing a request to be sent to the GNSS receiver.
        /// </summary>
        protected virtual void OnRequest(IGNSSRequest requestData)
        {
            // Raises the protected RequestData event for the comms layer; as with configuration,
            // the request goes nowhere when there is no subscriber.
            RequestData.Publish(requestData);
        }

        /// <summary>
        /// Notify the receiver that the Idle Time has been exceeded. 
        /// </summary>
        protected override void OnIdleTimeout()
        {
        }

        /// <summary>
        /// Notify that hardware status events is received on the receiver working thread.
        /// </summary>
        /// <param name="data"></param>
        protected virtual void OnHardwareStatusReceived(IHardwareStatus data)
        {
            // Each On...Received method is virtual so a derived receiver can filter or enrich data
            // before it is republished, or call the base to pass it on unchanged.
            HardwareStatusReceived.Publish(data);
        }

        /// <summary>
        /// Notify that week time events is received on the receiver working thread.
        /// </summary>
        /// <param name="data"></param>
        protected virtual void OnWeekTimeReceived(IWeekTime data)
        {
            WeekTimeReceived.Publish(data);
        }

        /// <summary>
        /// Notify that position solution events is received on the receiver working thread.
        /// </summary>
        /// <param name="data"></param>
        protected virtual void OnPositionSolutionReceived(IPositionSolution data)
        {
            PositionSolutionReceived.Publish(data);
        }

        /// <summary>
        /// Notify that tracking state events is received on the receiver working thread.
        /// </summary>
        /// <param name="data"></param>
        protected virtual void OnTrackingStateReceived(ITrackingState data)
        {
            TrackingStateReceived.Publish(data);
        }

        /// <summary>
        /// Notify that RTC status events is received on the receiver working thread.
        /// </summary>
        /// <param name="data"></param>
        protected virtual void OnRTCStatusReceived(IRTCStatus data)
        {
            RTCStatusReceived.Publish(data);
        }

        /// <summary>
        /// Notify that Internet status events is received on the receiver working thread.
        /// </summary>
        /// <param name="data"></param>
        protected virtual void OnInternetStatusReceived(IRTCStatusInternet data)
        {
            InternetStatusReceived.Publish(data);
        }

        /// <summary>
        /// Notify that OmniSTAR status events is received on the receiver working thread.
        /// </summary>
        /// <param name="data"></param>
        protected virtual void OnOmniSTARStatusReceived(IRTCStatusOmniSTAR data)
        {
            OmniSTARStatusReceived.Publish(data);
        }

        /// <summary>
        /// Notify that SBAS status events is received on the receiver working thread.
        /// </summary>
        /// <param name="data"></param>
        protected virtual void OnSBASStatusReceived(IRTCStatusSBAS data)
        {
            SBASStatusReceived.Publish(data);
        }

        /// <summary>
        /// Notify that ITRFEpoch status events is received on the receiver working thread.
        /// </summary>
        /// <param name="data"></param>
        protected virtual void OnITRFEpochStatusReceived(IRTCStatusITRFEpoch data)
        {
            ITRFEpochStatusReceived.Publish(data);
        }

        /// <summary>
        /// Notify that RTXSubscription status events is received on the receiver working thread.
        /// </summary>
        /// <param name="data"></param>
        protected virtual void OnRTXSubscriptionStatusReceived(ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription> data)
        {
            // The dictionary is keyed by subscription type, so each RTX subscription appears at
            // most once per published status.
            RTXSubscriptionStatusReceived.Publish(data);
        }

        /// <summary>
        /// Publishes the Initialised Event Queue
        /// </summary>
        /// <param name="info"></param>
        /// <param name="capabilities"></param>
        protected void PublishInitialised(IReceiverInfo info, IReceiverCapabilities capabilities)
        {
            // Derived receivers call this once receiver information and capabilities have been
            // queried after the connection is resumed.
            this.Initialised.Publish(info, capabilities);
        }

        /// <summary>
        /// Publishes the InitialiseFailed Event Queue
        /// </summary>
        protected void PublishInitialiseFailed()
        {
            // Derived receivers call this when the receiver does not answer the information
            // queries, letting subscribers treat it as unrecognised.
            this.InitialiseFailed.Publish();
        }
    }
}
