using System.Linq;
using Brimeto.GalneNix.Core;

namespace Brimeto.GalneNix.GNSS.System.DeviceDetection
{
    /// <summary>
    /// State which occurs before starting detection
    /// </summary>
    public class StartDetectionState : DeviceDetectorState
    {
		/// <summary>
        /// Change the state machine context to the BeginAttemptState
        /// </summary>
        /// <param name="context">The State machine context</param>
        public override void Change(IDeviceDetectorContext context)
        {
			Log.Instance<StartDetectionState>(this).Debug("Device Detection has started");
            // A null Param is treated as the connection having gone, since no recognisers or
            // connection are known.
            if (Param == null)
            {
                Log.Instance<StartDetectionState>(this).Debug("Detection param is null, unexpected end of connection assumed");
                context.Change(new UnexpectedEndOfConnectionState(), Param);
                return;
            }
            
            Log.Instance<StartDetectionState>(this).Debug("Listing detection recognisers");
            // Recognisers is read without a null check; a Param with a null list throws here.
            foreach (var recogniser in Param.Recognisers)
            {
                Log.Instance<StartDetectionState>(this).Debug("Device in detection recogniser list: " + recogniser.Description);
            }
            Log.Instance<StartDetectionState>(this).Debug("End List");

            //Should always be first attempt when starting from this state
            context.Change(
                new BeginAttemptState(),
                    Param);
        }
    }
}
