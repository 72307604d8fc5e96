/*
 * Carries the state that the detection state machine shares for one run. It holds the owning
 * detector, its work queue, the recognisers snapshot, whether the connection could send data, the
 * recogniser in use, a retry counter and the device details gathered so far. Most values are fixed
 * when the object is built; only AttemptsRemaining and DeviceInfo have public setters.
 */
using System.Collections.ObjectModel;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.System;
using Brimeto.GalneNix.GNSS.System.Core;

namespace Brimeto.GalneNix.GNSS.System.DeviceDetection
{
    public class DeviceDetectorStateData
    {
        private const int INITIAL_ATTEMPTS_COUNT = 3;
        
        private bool _connectionCanSendData;
        private DeviceDetectorBase _detector;
        private WorkQueue _workQueue;
        private ReadOnlyCollection<IDeviceRecogniser> _recognisers;
        private IDeviceRecogniser _currentRecogniser;
        private int _attemptsRemaining;
        private IDeviceInfo _deviceInfo;

        /// <inheritdoc />
        public bool ConnectionCanSendData
        {
            get { return _connectionCanSendData; }
            private set { _connectionCanSendData = value; }
        }

        /// <inheritdoc />
        public DeviceDetectorBase Detector
        {
            get { return _detector; }
            private set { _detector = value; }
        }

        /// <inheritdoc />
        public WorkQueue WorkQueue
        {
            get { return _workQueue; }
            private set { _workQueue = value; }
        }

        /// <inheritdoc />
        public ReadOnlyCollection<IDeviceRecogniser> Recognisers
        {
            get { return _recognisers; }
            private set { _recognisers = value; }
        }

        /// <inheritdoc />
        public IDeviceRecogniser CurrentRecogniser
        {
            get { return _currentRecogniser; }
            private set { _currentRecogniser = value; }
        }

        /// <inheritdoc />
        public int AttemptsRemaining
        {
            get { return _attemptsRemaining; }
            set { _attemptsRemaining = value; }
        }

        /// <inheritdoc />
        public IDeviceInfo DeviceInfo
        {
            get { return _deviceInfo; }
            set { _deviceInfo = value; }
        }

        /// <inheritdoc />
        public DeviceDetectorStateData(DeviceDetectorBase detector, WorkQueue workQueue, ReadOnlyCollection<IDeviceRecogniser> recognisers)
        {
            var conn = detector.Connection;
            if (conn == null)
            {
                // A detector with no connection makes construction throw, so every instance has
                // ConnectionCanSendData read from an actual connection.
                throw new global::System.NullReferenceException();
            }
            // This is read once, here; later changes to the connection's ability to send are not
            // reflected.
            ConnectionCanSendData = conn.CanSendData;
            Detector = detector;
            WorkQueue = workQueue;
            Recognisers = recognisers;
            // Starts as an empty DeviceInfo rather than null, so DeviceInfo can be read before
            // anything has filled it in.
            DeviceInfo = new DeviceInfo();
            // Each new instance starts with three attempts, and the counter is publicly writable
            // from then on.
            AttemptsRemaining = INITIAL_ATTEMPTS_COUNT;
            CurrentRecogniser = null;
        }
    }
}
