using System;
using System.Threading;
using Brimeto.GalneNix.Core;

namespace Brimeto.GalneNix.GNSS.System.DeviceDetection
{
    /// <summary>
    /// A context for a <see cref="DeviceDetectorState"/>.
    /// </summary>
    public class DeviceDetectorContext : IDeviceDetectorContext, IDisposable
    {        
        /// <summary>
        /// Created afresh for each attempt and only while the connection can send data; a timeout
        /// disposes it before the state changes, so at most one timer is live.
        /// </summary>
        private Timer _attemptTimer;

        public event ProtectedEventHandler<Core.IDeviceInfo> Detected;

		public event ProtectedEventHandler<Core.IDeviceInfo> NotDetected;

        public event ProtectedEventHandler<Core.IDeviceInfo> NotSupported;

        public event ProtectedEventHandler<Core.IDeviceInfo> FailedFirmwareCheck;

        public event ProtectedEventHandler<Core.IDeviceInfo> Aborted;

        /// <summary>
        /// Gets or sets the state of the context
        /// </summary>
        /// <returns>The current <see cref="DeviceDetectorState"/> object.
        /// </returns>
        public DeviceDetectorState State { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceDetectorContext"/> class.
        /// </summary>
        /// <param name="state">The state to begin with.</param>
        public DeviceDetectorContext(DeviceDetectorState state)
        {
            State = state;
            // Subscriptions come from the initial state's Param, so a context started with a null
            // state or null Param never hears from recognisers or the connection.
            InitialiseEvents();
        }

        /// <summary>
        /// Changes to a new state passing in the specified parameters.
        /// </summary>
        /// <param name="newState">The new state to enter.</param>
        /// <param name="param">
        /// State data to pass to the new state.
        /// </param>
        public void Change(DeviceDetectorState newState, DeviceDetectorStateData param)
        {
            // Cleanup any old states
            if (State != null)
            {
                // The outgoing state cleans up first, before the new state's Change runs and
                // possibly starts another transition inside this call.
                State.OnFinished();
            }

            // Transition to the new state
            State = newState;
            // A null state ends the machine without touching Param or raising anything.
            if (State == null) return;
            State.Param = param;
            State.Change(this);
        }

        /// <summary>
        /// Publishes the detected event and disposes of the context.
        /// </summary>
        public void PublishDetected(Core.IDeviceInfo deviceInfo)
        {
            // Unsubscribing before publishing stops a late recogniser or end-of-connection
            // callback from driving the machine into another state after an outcome has been
            // reported.
            ReleaseEvents();
            Detected.Publish(deviceInfo);
        }

        /// <summary>
        /// Publishes the not detected  event and disposes of the context.
        /// </summary>
        public void PublishNotDetected(Core.IDeviceInfo deviceInfo)
        {
            ReleaseEvents();
            NotDetected.Publish(deviceInfo);
        }

        /// <summary>
        /// Publishes the not supported event and disposes of the context
        /// </summary>
        public void PublishNotSupported(Core.IDeviceInfo deviceInfo)
        {
            ReleaseEvents();
            NotSupported.Publish(deviceInfo);
        }

        /// <summary>
        /// Publishes the failed firmware check event and disposes of the context
        /// </summary>
        public void PublishFailedFirmwareCheck(Core.IDeviceInfo deviceInfo)
        {
            ReleaseEvents();
            FailedFirmwareCheck.Publish(deviceInfo);
        }
		
		/// <summary>
        /// Publishes the aborted event and disposes of the context.
        /// </summary>
        public void PublishAborted(Core.IDeviceInfo deviceInfo)
        {
            ReleaseEvents();
            Aborted.Publish(deviceInfo);
        }

        /// <summary>
        /// Do timeout attempt timer started.
        /// </summary>
        /// <param name="timeoutPeriod">Amount of time to wait before timing out.</param>
        public void StartAttemptTimer(int timeoutPeriod)
        {
            // Nothing is timed while the connection cannot send data, so an attempt then lasts
            // until a recogniser or the connection reports.
            if (State?.Param?.ConnectionCanSendData != true) return;

            _attemptTimer = new Timer(OnAttemptTimerTimeout, this, timeoutPeriod, Timeout.Infinite);
        }

        /// <summary>
        /// Stops the attempt timer if running
        /// </summary>
        public void StopAttemptTimer()
        {
            // Only kill the timer if it exists
            if (State?.Param?.ConnectionCanSendData != true) return;
            // Stop is guarded by the same send check as Start, so a timer created while sending
            // was possible stays alive if that flag has since turned false.
            if (_attemptTimer == null) return;
            _attemptTimer.Dispose();
            _attemptTimer = null;
        }

		/// <summary>
		/// Dispose
		/// </summary>
        public void Dispose()
        {
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		private void Dispose(bool disposing)
        {
			// Only the managed timer is released; there is no finalizer work, which is why
			// finalization is suppressed.
			if (disposing)
			{
                _attemptTimer?.Dispose();
                _attemptTimer = null;
			}
		}

        private void InitialiseEvents()
        {
            // Connection events are tied to the recogniser list: with no recognisers the
            // end-of-connection handler is never attached either.
            if (State?.Param?.Recognisers == null) return;
            foreach (var recogniser in State.Param.Recognisers)
            {
                recogniser.Recognised += OnRecognised;
                recogniser.NotSupported += OnRecogniserNotSupported;
            }
            State.Param.Detector.Connection.EndOfConnection += OnEndOfConnection;
        }

        private void ReleaseEvents()
        {
            if (State?.Param?.Recognisers == null) return;
            
            // Must mirror InitialiseEvents on the current Param; if Param was swapped for one with
            // other recognisers, the first handlers stay attached.
            State.Param.Detector.Connection.EndOfConnection -= OnEndOfConnection;
            foreach (var recogniser in State.Param.Recognisers)
            {
                recogniser.Recognised -= OnRecognised;
                recogniser.NotSupported -= OnRecogniserNotSupported;
            }
        }

        private void OnEndOfConnection(bool disposing)
        {
            // Only a disposing end of connection aborts detection; other ends are ignored here.
            if (disposing == false) return;

            Change(new UnexpectedEndOfConnectionState(), State?.Param);
        }

        private void OnRecognised(Core.IDeviceInfo deviceInfo)
        {
            // The recognised device is stored on the shared Param before the transition so
            // DetectedState can read it.
            State.Param.DeviceInfo = deviceInfo;
            Change(new DetectedState(), State.Param);
        }

        private void OnRecogniserNotSupported(Core.IDeviceInfo deviceInfo)
        {
            Change(new NotSupportedState(), State.Param);
        }

        private void OnAttemptTimerTimeout()
        {
            // The timer is one-shot, but it is disposed and cleared first so the next attempt can
            // create a fresh one.
            StopAttemptTimer();
            Change(new AttemptTimeoutState(), State.Param);
        }

        /// <summary>
        /// Static callback for System.Threading.Timer, which passes the context as its state
        /// object; it runs on a thread-pool thread, not the caller's.
        /// </summary>
        private static void OnAttemptTimerTimeout(object obj)
        {
            if (obj == null) return;
            var ctx = (DeviceDetectorContext)obj;
            ctx.OnAttemptTimerTimeout();
        }
    }
}
