using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.System.Core;

namespace Brimeto.GalneNix.GNSS.System.DeviceDetection
{
    /// <summary>
    /// This is the detector's state after having the detection process aborted.
    /// </summary>
    public class AbortedState : DeviceDetectorState
    {
        /// <inheritdoc />
        public override void Change(IDeviceDetectorContext context)
        {
            Log.Instance<AbortedState>(this).Debug("DeviceDetector is at state AbortedState.");
            context.StopAttemptTimer();
            // Stays null when the context has no current state data, and the abort is then
            // published with no device info.
            IDeviceInfo deviceInfo = null;

            // This was put after the StopAttemptTimer so that recognizers which have
            // not been run yet are not stopped, otherwise if a recognizer is stopped before it's
            // started, it just logs that it could not stop it. Then when the device detect
            // reruns, it will then stop the recognizer at this point.
            var stateData = context.State?.Param;
            // Reads the context's current state data, not this state's own Param.
            if (null != stateData)
            {
                foreach (IDeviceRecogniser recogniser in stateData.Recognisers)
                {
                    Log.Instance<AbortedState>(this).Debug("DeviceDetector stopped connection with " + recogniser.Description);
                    recogniser.OnStop();
                }
                deviceInfo = stateData.DeviceInfo;
            }

            // Published in every case, even when no device info is known.
            context.PublishAborted(deviceInfo);

            Log.Instance<AbortedState>(this).Debug("DeviceDetector after AbortedState.");
        }
    }
}
