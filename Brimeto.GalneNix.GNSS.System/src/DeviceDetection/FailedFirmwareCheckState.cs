/*
 * Ends detection for a device that was found but failed its firmware check. With device
 * information present, it stops the attempt timer, stops each recogniser in Param and publishes
 * the failure with that information. Without Param or its DeviceInfo, it passes Param to the
 * unexpected-end-of-connection state instead.
 */
using Brimeto.GalneNix.Core;

namespace Brimeto.GalneNix.GNSS.System.DeviceDetection
{
    /// <summary>
    /// This is the detector's state after having detecting a device but it failed the firmware check.
    /// </summary>
    public class FailedFirmwareCheckState : DeviceDetectorState
    {
        /// <inheritdoc />
        public override void Change(IDeviceDetectorContext context)
        {
            Log.Instance<FailedFirmwareCheckState>(this).Debug("DeviceDetector is at state FailedFirmwareCheckState.");
            if (Param == null || Param.DeviceInfo == null)
            {
                Log.Instance<FailedFirmwareCheckState>(this).Debug("DeviceDetector after FailedFirmwareCheckState.");
                context.Change(new UnexpectedEndOfConnectionState(), Param);
                return;
            }
            context.StopAttemptTimer();
            foreach (IDeviceRecogniser recogniser in Param.Recognisers)
            {
                Log.Instance<FailedFirmwareCheckState>(this).Debug("DeviceDetector stopped connection with " + recogniser.Description);
                // The recognisers are stopped before publishing, so they are already stopped when
                // the failure is reported.
                recogniser.OnStop();
            }
            context.PublishFailedFirmwareCheck(Param.DeviceInfo);

            Log.Instance<FailedFirmwareCheckState>(this).Debug("DeviceDetector after FailedFirmwareCheckState.");
        }
    }
}
