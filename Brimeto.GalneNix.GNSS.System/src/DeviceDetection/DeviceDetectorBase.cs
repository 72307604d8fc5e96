using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Connections;
using Brimeto.GalneNix.Device.Framework.Basic;
using Brimeto.GalneNix.Device.Framework.Frame;
using Brimeto.GalneNix.GNSS.System;
using Brimeto.GalneNix.GNSS.System.Core;

namespace Brimeto.GalneNix.GNSS.System.DeviceDetection
{
    public abstract class DeviceDetectorBase : BasicDeviceBase, IDeviceDetector
    {
        private ProtectedEventHandler<DeviceDetectionResult, IDeviceInfo> _detectionCompletedHandlers;
        private DeviceDetectorContext _context;
        private bool _terminated;

        /// <inheritdoc />
        public virtual event ProtectedEventHandler<DeviceDetectionResult, IDeviceInfo> DetectionCompleted
        {
            // A lock-free compare-and-swap loop: it retries if another thread changed the handler
            // list between the read and the swap, so no subscription is lost.
            add
            {
                ProtectedEventHandler<DeviceDetectionResult, IDeviceInfo> oldHandler;
                ProtectedEventHandler<DeviceDetectionResult, IDeviceInfo> newHandler;
                do
                {
                    oldHandler = _detectionCompletedHandlers;
                    newHandler = (ProtectedEventHandler<DeviceDetectionResult, IDeviceInfo>)Delegate.Combine(oldHandler, value);
                } while (Interlocked.CompareExchange(ref _detectionCompletedHandlers, newHandler, oldHandler) != oldHandler);
            }

            remove
            {
                ProtectedEventHandler<DeviceDetectionResult, IDeviceInfo> oldHandler;
                ProtectedEventHandler<DeviceDetectionResult, IDeviceInfo> newHandler;
                do
                {
                    oldHandler = _detectionCompletedHandlers;
                    newHandler = (ProtectedEventHandler<DeviceDetectionResult, IDeviceInfo>)Delegate.Remove(oldHandler, value);
                } while (Interlocked.CompareExchange(ref _detectionCompletedHandlers, newHandler, oldHandler) != oldHandler);
            }
        }

        /// <summary>
        /// The active recognisers
        /// </summary>
        protected ReadOnlyCollection<IDeviceRecogniser> Recognisers { get; private set; }

        /// <summary>
        /// Context used by state machine
        /// </summary>
        protected DeviceDetectorContext Context { get { return _context; } }

        private List<IDeviceRecogniser> _recognisersList = new List<IDeviceRecogniser>();

        /// <summary>
        /// Construct a new DeviceDetectorBase
        /// </summary>
        public DeviceDetectorBase()
        {
            // The wrapper is rebuilt each time the list changes, and callers take a local copy of
            // the property before they use it.
            Recognisers = new ReadOnlyCollection<IDeviceRecogniser>(_recognisersList);
        }

        /// <inheritdoc />
        public override void Open(IConnection connection)
        {
            if (connection == null) {
                return;
            }     

            var roRecognisers = Recognisers;
            if (roRecognisers.Count == 0) {
                return;
            }
            
            // The connection is suspended so that no data arrives before every recogniser and
            // input converter is in place; OnStart resumes it.
            connection.Suspend();

            foreach (var recogniser in roRecognisers) {
                recogniser.SetConnection(connection);
                InstallInputConverters(recogniser.InputConverters);
            }

            // This is reset on each open so that a new run can report a result again.
            _terminated = false;

            base.Open(connection);

            // If the base open fails, nothing is queued, and the connection stays suspended.
            if (!IsOpen) {
                return;
            }

            // OnStart runs on the work queue, not on the calling thread.
            WorkQueue.Enqueue(OnStart);
        }

        /// <inheritdoc />
        public override void Close()
        {
            // The recognisers are cleared on close, so they must be installed again before the
            // next Open.
            ClearRecognisers();

            base.Close();
        }

        /// <inheritdoc />
        public virtual void InstallRecogniser(IDeviceRecogniser recogniser)
        {
            if (recogniser == null) {
                return;
            }

            // Recognisers cannot be changed while the detector is open; a call made while it is
            // open is ignored without any error.
            if (IsOpen) {
                return;
            }

            // The recogniser is told it was installed before it joins the list.
            recogniser.OnInstalled();
            _recognisersList.Add(recogniser);
            Recognisers = new ReadOnlyCollection<IDeviceRecogniser>(_recognisersList);
        }
        
        /// <inheritdoc />
        public virtual void RemoveAllRecognisers()
        {
            if (IsOpen) {
                return;
            }

            _recognisersList.Clear();
            Recognisers = new ReadOnlyCollection<IDeviceRecogniser>(_recognisersList);
        }

        /// <inheritdoc />
        public virtual void Start(IConnection connection)
        {
            Open(connection);
        }

        /// <summary>
        /// Install the specified input converters
        /// </summary>
        /// <param name="converters">Converters to install</param>
        protected void InstallInputConverters(ReadOnlyCollection<IBasicInputConverter> converters)
        {
            foreach (var converter in converters) {
                InstallInputConverter(converter);
            }
        }

        /// <summary>
        /// Start the detection state machine with a specific initial state
        /// </summary>
        /// <param name="initialState">Initial state</param>
        protected void StartStateMachine(DeviceDetectorState initialState)
        {
            var roRecognisers = Recognisers;
            if (roRecognisers.Count == 0) {
                throw new InvalidOperationException("At least one installed recogniser is required");
            }

            // Every state gets the detector, its queue and a snapshot of the recognisers; this
            // throws if the detector has no connection.
            initialState.Param = new DeviceDetectorStateData(this, WorkQueue, roRecognisers);
            _context = new DeviceDetectorContext(initialState);
            _context.Detected += OnDetected;
            _context.NotDetected += OnNotDetected;
            _context.NotSupported += OnNotSupported;
            _context.FailedFirmwareCheck += OnFailedFirmwareCheck;
            _context.Aborted += OnAborted;
            _context.State = initialState;
            // The context handlers are attached before the first state runs, so an immediate
            // result is not missed.
            _context.State.Change(_context);
        }

        /// <inheritdoc />
        protected override void OnEndOfConnection(bool unexpected)
        {
            base.OnEndOfConnection(unexpected);

            // Call the below method to hint at not detected. This is unfortunate, as the semantics
            // of not detecting typically imply that communications are fine, so that the appropriate
            // cleanup is done.
            OnNotDetected(null);
        }
        
        /// <summary>
        /// Called when the detection state machine is to be started
        /// </summary>
        protected virtual void OnStart()
        {
            IConnection conn = Connection;
            if (conn != null) {
                // Enable receive data because we might need it
                conn.Resume();
            }
        }

        /// <summary>
        /// Called when detection has succeeded
        /// </summary>
        /// <param name="deviceInfo">Details of the specific type of device</param>
        protected virtual void OnDetected(IDeviceInfo deviceInfo)
        {
            // Only the first result is ever published; any later Detected, NotDetected,
            // NotSupported, FailedFirmwareCheck or Aborted is ignored. This relies on all results
            // arriving on one thread.
            if (_terminated) {
                return;
            }

            _terminated = true;
            IConnection conn = Connection;
            if (conn != null) {
                // The connection is suspended before subscribers are told, so no further data
                // reaches the recognisers.
                conn.Suspend();
            }

            // This relies on Publish accepting a null handler list when no one is subscribed.
            _detectionCompletedHandlers.Publish(DeviceDetectionResult.Detected, deviceInfo);
        }

        /// <summary>
        /// Called when detection has failed
        /// </summary>
        /// <param name="deviceInfo">For consistency only. Will be null or empty, as the detector
        /// could not determine what was out there</param>
        protected virtual void OnNotDetected(IDeviceInfo deviceInfo)
        {
            if (_terminated) {
                return;
            }

            _terminated = true;
            IConnection conn = Connection;
            if (conn != null) {
                conn.Suspend();
            }

            _detectionCompletedHandlers.Publish(DeviceDetectionResult.NotDetected, deviceInfo);
        }

        /// <summary>
        /// Called when the detected device needs firmware updated
        /// </summary>
        /// <param name="deviceInfo">Details of the specific type of device</param>
        protected virtual void OnNotSupported(IDeviceInfo deviceInfo)
        {
            if (_terminated) {
                return;
            }

            _terminated = true;
            IConnection conn = Connection;
            if (conn != null) {
                conn.Suspend();
            }

            _detectionCompletedHandlers.Publish(DeviceDetectionResult.NotSupported, deviceInfo);
        }

        /// <summary>
        /// Called when the detected device failed the firmware version check
        /// </summary>
        protected virtual void OnFailedFirmwareCheck(IDeviceInfo deviceInfo)
        {
            if (_terminated) {
                return;
            }

            _terminated = true;
            IConnection conn = Connection;
            if (conn != null) {
                conn.Suspend();
            }

            _detectionCompletedHandlers.Publish(DeviceDetectionResult.FailedFirmwareCheck, deviceInfo);
        }

        /// <summary>
        /// Called when the detection operation has failed to complete in a reasonable timeframe
        /// </summary>
        protected virtual void OnAborted(IDeviceInfo deviceInfo)
        {
            if (_terminated) {
                return;
            }

            _terminated = true;
            IConnection conn = Connection;
            if (conn != null) {
                conn.Suspend();
            }

            _detectionCompletedHandlers.Publish(DeviceDetectionResult.Aborted, deviceInfo);
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (disposing) {
                ClearRecognisers();
            }

            base.Dispose(disposing);
        }
        
        private void ClearRecognisers()
        {
            // The field is cleared before the context is stopped, so anything reading Context
            // during teardown sees null.
            if (_context != null) {
                var ctxt = _context;
                _context = null;
                // The attempt timer is stopped first so that it cannot fire into a context that is
                // being torn down.
                ctxt.StopAttemptTimer();
                ctxt.Change(null, null);
                ctxt.Dispose();
            }

            _recognisersList.Clear();
            Recognisers = new ReadOnlyCollection<IDeviceRecogniser>(_recognisersList);
        }
    }
}
