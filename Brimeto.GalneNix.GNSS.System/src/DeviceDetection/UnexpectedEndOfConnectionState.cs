/*
 * Stops each recogniser held in Param, then moves the detector to the aborted state with that same
 * Param, where the abort is published.
 */
using Brimeto.GalneNix.Core;

namespace Brimeto.GalneNix.GNSS.System.DeviceDetection
{
    /// <summary>
    /// This is the detector's state after experiencing an unexpected end of connection.
    /// </summary>
    public class UnexpectedEndOfConnectionState : DeviceDetectorState
    {
        /// <inheritdoc />
        public override void Change(IDeviceDetectorContext context)
        {
            Log.Instance<UnexpectedEndOfConnectionState>(this).Debug("DeviceDetector is at state UnexpectedEndOfConnectionState.");
            // Other states forward Param here even when it is null. In that case this method stops
            // nothing and makes no state change, so the detector stays in this state.
            if (Param != null)
            {
                foreach (IDeviceRecogniser recogniser in Param.Recognisers)
                {
                    Log.Instance<UnexpectedEndOfConnectionState>(this).Debug("DeviceDetector recogniser stopped for connection close." + recogniser.Description);
                    recogniser.OnStop();
                }
                Log.Instance<UnexpectedEndOfConnectionState>(this).Debug("DeviceDetector Detection aborted due unexpected end of connection.");
                context.Change(new AbortedState(), Param);
            }
        }
    }
}
