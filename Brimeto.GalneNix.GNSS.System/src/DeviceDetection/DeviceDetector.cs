namespace Brimeto.GalneNix.GNSS.System.DeviceDetection
{
    /// <summary>
    /// Provides a way to detect what type of RTK device is attached to
    /// a particular <see cref="Device.Framework.PortConnection">PortConnection</see>.
    /// </summary>
    /// <remarks>
    /// <para>Typically you will have an instance of
    /// <see cref="Device.Framework.IPortConnectionFactory"/> or
    /// <see cref="Device.Framework.IVirtualPortConnectionFactory"/> in order to
    /// obtain a <see cref="Device.Framework.PortConnection">PortConnection</see></para>
    ///
    /// <para>This <see cref="DeviceDetector"/> class is a finite state machine in that it
    /// will move through a series of states based on the error presented from
    /// the results of each <see cref="IDeviceRecogniser"/> attempting to
    /// recognise the device.
    ///
    /// Each <see cref="IDeviceRecogniser"/> will be given a number of attempts
    /// set by the <see cref="IDeviceRecogniser.MinAttempts"/> property. A failed
    /// attempt is when a <see cref="IFrontlineDevice"/> fails to be recognised in the
    /// time period specified by the <see cref="IDeviceRecogniser.MinAttemptTimeMS"/>
    /// property. The maximum time a <see cref="IDeviceRecogniser"/> will attempt
    /// in total if it doesn't recognise a device is given by
    /// <see cref="IDeviceRecogniser.WorstCaseSearchTimeMS"/>.</para>
    ///
    /// <para>When a <see cref="IFrontlineDevice"/> is successfully recognised the
    /// detection will progress to the <see cref="DetectedState"/>.
    /// </para>
    /// <para>If a <see cref="IDeviceRecogniser"/> has recognised the device but
    /// is not supported then the <see cref="NotSupportedState"/> is
    /// immediately entered.</para>
    /// </remarks>
    public class DeviceDetector : DeviceDetectorBase
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="DeviceDetector"/> class.
        /// </summary>
        public DeviceDetector()
        {
        }

        /// <summary>
        /// OnStart overridden virtual method to perform derived class actions after
        /// the DeviceDetector has been initialised and started
        /// </summary>
        protected override void OnStart()
        {
            // The state machine is started before the base class's start logic runs, so detection
            // is already under way when base.OnStart executes.
            StartStateMachine(new StartDetectionState());
            base.OnStart();
        }
    }
}
