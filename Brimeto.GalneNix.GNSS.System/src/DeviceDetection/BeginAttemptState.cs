/*
 * Runs one detection attempt. If the shared state data or its detector is missing, it moves the
 * context to the unexpected-end state. If no attempts remain, it moves to the not-detected state.
 * Otherwise it starts every recogniser and, when the connection can send data, arms the context's
 * attempt timer. When that timer expires, the context moves to the attempt-timeout state.
 */
using System.Linq;
using Brimeto.GalneNix.Core;

namespace Brimeto.GalneNix.GNSS.System.DeviceDetection
{
    /// <summary>
    /// State describing an attempt to detect
    /// </summary>
    public class BeginAttemptState : DeviceDetectorState
    {
        /// <summary>
        /// Starts a recognition attempt with each recogniser and the attempt timer
        /// </summary>
        /// <param name="context">The State machine context</param>
        public override void Change(IDeviceDetectorContext context)
        {
            Log.Instance<BeginAttemptState>(this).Debug("Starting Attempt");
            if (Param == null || Param.Detector == null)
            {
                Log.Instance<BeginAttemptState>(this).Debug("Detection param is null, unexpected end of connection assumed");
                // The context runs the next state's Change synchronously, so the return stops this
                // state from carrying on.
                context.Change(new UnexpectedEndOfConnectionState(), Param);
                return;
            }
            if (Param.AttemptsRemaining == 0)
            {
                Log.Instance<BeginAttemptState>(this).Debug("No attempts remaining. Setting state to 'Not Detected'.");
                context.Change(new NotDetectedState(), Param);
                return;
            }
            foreach (var recogniser in Param.Recognisers)
            {
                Log.Instance<BeginAttemptState>(this).Debug("Attempting recognition with: " + recogniser.Description);
                recogniser.OnStart();
            }

            //Don't suspend detection if the connection can't send
            if (Param.Detector.Connection.CanSendData)
            {
                var attempttime = -1;
                if (Param.Detector.Connection.CanSendData)
                {
                    // The longest minimum time wins, so every recogniser gets its full window: for
                    // example, 500 and 2000 give 2000 ms.
                    attempttime = context.State.Param.Recognisers.Max(x => x.MinAttemptTimeMS);
                }
                if (attempttime > -1)
                {
                    context.StartAttemptTimer(attempttime);
                }
            }
            Log.Instance<BeginAttemptState>(this).Debug("Finished Starting Attempt");
        }
    }
}
