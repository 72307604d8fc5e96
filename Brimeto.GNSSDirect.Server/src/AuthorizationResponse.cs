/*
 * Carries the server's outcome for an authorization request, with one of four result values.
 */
namespace Brimeto.GNSSDirect.Server
{
    public class AuthorizationResponse
    {
        public enum ResponseType
        {
            NotAuthorised, Authorised, ClientTooOld, ExceedsErgonomicConnectionLimitFailure
        }

        public ResponseType Response { get; private set; }
        
        /// <summary>
        /// Defaults to Authorised, so a bare response grants access.
        /// </summary>
        public AuthorizationResponse()
        {
            Response = ResponseType.Authorised;
        }

        public AuthorizationResponse(ResponseType response)
        {
            Response = response;
        }
    }
}
