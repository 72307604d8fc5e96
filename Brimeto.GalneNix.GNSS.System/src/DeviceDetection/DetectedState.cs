/*
 * Handles arrival at the detected state. When the shared parameter carries device information, it
 * stops the attempt timer and publishes the detection. Otherwise it passes the same parameter on
 * to the unexpected-end-of-connection state.
 */
using Brimeto.GalneNix.Core;

namespace Brimeto.GalneNix.GNSS.System.DeviceDetection
{
    /// <summary>
    /// This is the detector's state after detecting one of its supported devices.
    /// </summary>
    public class DetectedState : DeviceDetectorState
    {
        /// <inheritdoc />
        public override void Change(IDeviceDetectorContext context)
        {
            Log.Instance<DetectedState>(this).Debug("DeviceDetector is at state DetectedState.");
            // Publishing needs the device information, so both Param and its DeviceInfo must be
            // present.
            if (Param == null || Param.DeviceInfo == null)
            {
                Log.Instance<DetectedState>(this).Debug("DeviceDetector after DetectedState.");
                context.Change(new UnexpectedEndOfConnectionState(), Param);
                return;
            }
            // Unlike the failed-firmware and not-supported states, this state does not stop the
            // recognisers.
            context.StopAttemptTimer();
            context.PublishDetected(Param.DeviceInfo);

            Log.Instance<DetectedState>(this).Debug("DeviceDetector after DetectedState.");
        }
    }
}
