using Brimeto.GalneNix.Core;

namespace Brimeto.GalneNix.GNSS.System.DeviceDetection
{
    /// <summary>
    /// This is the detector's state after not receiving a recognisation
    /// from any of the device recognisers within the state's allocated time.
    /// </summary>
    public class AttemptTimeoutState : DeviceDetectorState
    {
        /// <inheritdoc />
        public override void Change(IDeviceDetectorContext context)
        {
            Log.Instance<AttemptTimeoutState>(this).Debug("DeviceDetector is at state AttemptTimeoutState.");
            // Change context state to NotDetectedState if there are no more attempts.
            if (Param == null)
            {
                Log.Instance<AttemptTimeoutState>(this).Debug("DeviceDetector after AttemptTimeoutState, attempts remaining.");
                // Without state data there are no recognisers to stop and no attempt count, so the
                // run is handed to the unexpected-end state instead.
                context.Change(new UnexpectedEndOfConnectionState(), Param);
                return;
            }
            // Every recogniser is stopped before the count drops, so a new attempt always starts
            // from stopped recognisers.
            foreach (IDeviceRecogniser recogniser in Param.Recognisers)
            {
                Log.Instance<AttemptTimeoutState>(this).Debug("DeviceDetector connection closed for " + recogniser.Description);
                recogniser.OnStop();
            }

            Param.AttemptsRemaining--;
            // Only exactly zero ends the run. For example, starting with 3 attempts, timeouts
            // leave 2, then 1, then 0, and the third timeout reports not detected.
            if (Param.AttemptsRemaining == 0)
            {
                Log.Instance<AttemptTimeoutState>(this).Debug("DeviceDetector after AttemptTimeoutState, attempts remaining.");
                context.Change(new NotDetectedState(), Param);
                return;
            }
            Log.Instance<AttemptTimeoutState>(this).Debug("DeviceDetector after AttemptTimeoutState, attempts remaining.");

            // Attempts remain, so the same state data is passed on and a fresh attempt begins with
            // the same recognisers.
            context.Change(new BeginAttemptState(), Param);
        }
    }
}
