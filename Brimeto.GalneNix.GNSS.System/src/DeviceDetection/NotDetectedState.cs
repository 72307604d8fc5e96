using Brimeto.GalneNix.Core;

namespace Brimeto.GalneNix.GNSS.System.DeviceDetection
{
    /// <summary>
    /// This is the detector's state after having no attempts available and a device has not been detected.
    /// </summary>
    public class NotDetectedState : DeviceDetectorState
    {
        /// <inheritdoc />
        public override void Change(IDeviceDetectorContext context)
        {
            Log.Instance<NotDetectedState>(this).Debug("DeviceDetector is at state NotDetectedState.");
            // A not-detected result still needs device info to publish, so missing data or info
            // goes to the unexpected-end path.
            if (Param == null || Param.DeviceInfo == null)
            {
                Log.Instance<NotDetectedState>(this).Debug("DeviceDetector after NotDetectedState.");
                context.Change(new UnexpectedEndOfConnectionState(), Param);
                return;
            }
            // The timer is stopped first so no further attempt timeout follows the published
            // result.
            context.StopAttemptTimer();
            context.PublishNotDetected(Param.DeviceInfo);

            Log.Instance<NotDetectedState>(this).Debug("DeviceDetector after NotDetectedState.");
        }
    }
}
