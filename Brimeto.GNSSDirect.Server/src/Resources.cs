namespace Brimeto.GNSSDirect.Server
{
    /// <summary>
    /// Resource strings of the server: exception messages and the policy log texts.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Message of the UriFormatException thrown for a missing connection URI.
        /// </summary>
        internal static string ErrorInvalidUriFormat
        {
            get { return "The connection URI is null or not in a valid format."; }
        }

        /// <summary>
        /// Message given when a receiver wrapper refuses a client.
        /// </summary>
        internal static string ErrorRegisteringReceiverClient
        {
            get { return "The client could not be registered with the receiver."; }
        }

        internal static string ReleasingHoldFormat
        {
            get { return "Releasing hold on {0} for client {1}."; }
        }

        internal static string InvalidReleaseRequest
        {
            get { return "Release of {0} for client {1} ignored; the held request is {2}."; }
        }

        internal static string NoHeldRequestToReleaseForClientFormat
        {
            get { return "No held request to release for client {0}."; }
        }

        internal static string RequestForUser
        {
            get { return "Looking up request {0} for the user."; }
        }

        internal static string RequestPresentedToUser
        {
            get { return "Request presented to the user after {0} ms, requested by {1}."; }
        }

        internal static string CheckIsHeldRequest
        {
            get { return "Checking whether the request is the one waiting for the user."; }
        }

        internal static string ResolvingRequest
        {
            get { return "Resolving request."; }
        }

        internal static string ResolvingRequestFormat
        {
            get { return "{0} request from {1}: {2} ({3})."; }
        }

        internal static string SeedPolicyFormat
        {
            get { return "Seeding the policy with the initial request."; }
        }

        internal static string Type3PolicyReasonForInitiallyAllowingSeedRequestFormat
        {
            get { return "initial request of the first client"; }
        }

        internal static string AllowRequestingApplicationsReceiverChangeRequest
        {
            get { return "Allowing the requesting application's receiver change request."; }
        }

        internal static string AllowingRequestFromSourceOtherThanTargetWindow
        {
            get { return "Allow for {0} ignored; it is not the request waiting for the user."; }
        }

        internal static string Type3PolicyAllow
        {
            get { return "answered by the user"; }
        }

        internal static string CallingDenyRequest
        {
            get { return "Denying request."; }
        }

        internal static string PolicyDenyingRequestFormat
        {
            get { return "Deny for {0} ignored; it is not the request waiting for the user."; }
        }

        internal static string ProcessingRequest
        {
            get { return "Processing request."; }
        }

        internal static string CurrentHolderIsGone
        {
            get { return "the request waiting for the user expired"; }
        }

        internal static string RequesterLetGo
        {
            get { return "the requester sent a new request"; }
        }

        internal static string NewRequestResolution
        {
            get { return "the requester already had a request waiting"; }
        }

        internal static string TheMostRecentRequesterWins
        {
            get { return "another request is waiting for the user"; }
        }

        internal static string Type3PolicyChangeAlreadyHeld
        {
            get { return "a change is already held"; }
        }

        internal static string ProcessingRequestFromApplication
        {
            get { return "Processing request from {0}, identifier {1}."; }
        }

        internal static string UnconditionallyProcessingRequestAsDefaultImplementation
        {
            get { return "Default policy: every request is processed."; }
        }

        internal static string AddingClientNotification
        {
            get { return "Adding client {0} to the queued request."; }
        }

        internal static string CancelingClient
        {
            get { return "Cancelling requests of client {0}."; }
        }

        internal static string Type3PolicyRequesterWithdrewRequest
        {
            get { return "the requester withdrew its request"; }
        }

        internal static string CheckingIfApplicationsHaveRelinquished
        {
            get { return "Checking whether the holding applications have let go."; }
        }

        internal static string UnreachableCode
        {
            get { return "Value {0} has no wire value; sent as Unknown."; }
        }

        internal static string HoldingClientTimeoutFormat
        {
            get { return "Client {0} did not release its hold in time."; }
        }
    }
}
