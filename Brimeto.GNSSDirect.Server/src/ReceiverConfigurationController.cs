/*
 * Decides whether a client's request to change the receiver configuration may proceed. It
 * remembers the client and configuration from the last successful validation. RequestIsValid
 * compares each request with that configuration and with the client's enabled features, and
 * reports failures through ValidationComplete. RequestComplete later clears the client but keeps
 * the configuration for the next comparison.
 */
using System;
using Brimeto.GNSSDirect.Server;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.Core;
using Brimeto.GalneNix.GNSS.Core.Data;
using Brimeto.GalneNix.GNSS.Corrections;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.SendData;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Settings;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData.Types;

namespace Brimeto.GNSSDirect.Server
{
    internal class ReceiverConfigurationController : ReceiverController<IReceiverConfiguration>
    {
        #region Fields

        private IGNSSEngineClient _currentClient = null;
        private IReceiverConfiguration _currentReceiverConfiguration = null;

        #endregion

        #region Overridden methods

        protected override void ValidationComplete(ReceiverChangeRequest<IReceiverConfiguration> changeRequest, bool success, string validationMessage)
        {
            Log.Instance(this).Trace("ValidationComplete");

            if (success)
            {
                // RequestIsValid compares against these two fields, and they change only on a
                // successful validation.
                _currentClient = changeRequest.client;
                _currentReceiverConfiguration = changeRequest.Target;
            }

            base.ValidationComplete(changeRequest, success, validationMessage);
        }

        protected override void RequestComplete(IGNSSEngineClient client, ReceiverChangeRequest<IReceiverConfiguration> changeRequest)
        {
            Log.Instance(this).Trace("RequestComplete");

            base.RequestComplete(client, changeRequest);

            // Only the client that owns the accepted change clears it, and the stored
            // configuration is kept.
            if (_currentClient == client)
            {
                _currentClient = null;
            }
        }

        /// <summary>
        /// Each rejection path calls ValidationComplete with false and then returns true without
        /// consulting the base class.
        /// </summary>
        protected override bool RequestIsValid(ReceiverChangeRequest<IReceiverConfiguration> changeRequest)
        {
            Log.Instance(this).Trace("ReceiverConfigurationController.RequestIsValid");

            // The same configuration object coming from a different client passes at once,
            // skipping the rate and high-accuracy checks.
            if (changeRequest.Target == _currentReceiverConfiguration && changeRequest.client != _currentClient)
            {
                return true;
            }

            var differences = ReceiverConfiguration.Differences(changeRequest.Target, _currentReceiverConfiguration);

            // The position rate is checked only when the receiver settings differ. 10 Hz and 20 Hz
            // need multi-Hz positions enabled for the client, and other rates pass.
            if ((differences & ReceiverConfigurationDifference.ReceiverSettings) == ReceiverConfigurationDifference.ReceiverSettings)
            {
                switch (changeRequest.Target.ReceiverSettings.PositionFrequency)
                {
                    case PositionFrequencyType.Hz_10:
                    case PositionFrequencyType.Hz_20:
                        if (!changeRequest.client.MultiHzPositionsEnabled) {
                            ValidationComplete(changeRequest, false, Constants.ERROR_MULTI_HZ_FREQUENCY);
                            return true;
                        }

                        break;
                }
            }

            if (HasMount(changeRequest.Target.RealtimeSettings) &&
                !changeRequest.client.HighAccuracyEnabled
            )
            {
                ValidationComplete(changeRequest, false, Constants.ERROR_HIGH_ACCURACY);

                return true;
            }

            // A further request from the client that already holds the current configuration is
            // refused without a message until RequestComplete clears that client.
            if (changeRequest.client == _currentClient)
            {
                ValidationComplete(changeRequest, false);

                return true;
            }

            return base.RequestIsValid(changeRequest);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns true when the RTC source is not Internet, when the Internet settings are null,
        /// or when their server is RTCM. For an Internet source with any other server, a flag is
        /// set, and the result is then true only if OmniSTAR settings exist with service
        /// SolutionOFF. For example, an Internet NTRIP source with no OmniSTAR settings gives
        /// false, while a Satellite source gives true.
        /// </summary>
        private bool HasMount(IRealtimeSettings realtimeSettings)
        {
            var isRTCFromAnInternetSource = realtimeSettings.RTCSettings.Source == RTCSourceType.Internet;
            var checkForBTMount = false;
            var checkForSerialMount = false;

            if (isRTCFromAnInternetSource)
            {
                var internetSettings = realtimeSettings.InternetSettings;

                if (internetSettings != null)
                {
                    switch (realtimeSettings.InternetSettings.Server)
                    {
                        case InternetServerType.RTCM: {
                                break;
                            }

                        default: {
                                // Any non-RTCM server whose settings are not NTRIP version 2.0
                                // sets the other flag, including settings that are not NTRIP at
                                // all. Either flag has the same effect below.
                                if ((internetSettings as INTRIPSettings)?.Version == TRIPVersionType.Version_2_0)
                                {
                                    checkForSerialMount = true;
                                }

                                else
                                {
                                    checkForBTMount = true;
                                }

                                break;
                            }
                    }
                }
            }

            var hasNoInternetMount = (checkForBTMount == true) || (checkForSerialMount == true);
            var hasNoOmnistarMount = (realtimeSettings.RTCSettings.Source == RTCSourceType.Satellite) && (realtimeSettings.OmniSTARSettings != null) && (realtimeSettings.OmniSTARSettings.Service == OmniSTARServiceType.SolutionOFF) ? false : true;
            var hasNoRTCMount = ((isRTCFromAnInternetSource == true) || (realtimeSettings.RTCSettings.Source == RTCSourceType.Satellite)) &&
                    ((realtimeSettings.OmniSTARSettings != null) && (realtimeSettings.OmniSTARSettings.Service == OmniSTARServiceType.SolutionOFF) || (realtimeSettings.InternetSettings != null) && (realtimeSettings.InternetSettings.Server == InternetServerType.RTCM))
                    ? false : true;

            return (hasNoInternetMount == false) || (hasNoOmnistarMount == false) || (hasNoRTCMount == false);
        }

        #endregion
    }
}
