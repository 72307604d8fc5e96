/*
 * Wraps an application's authorization details as a server request. The copying constructor
 * rejects null and builds a fresh AuthorizationInfo from the given info.
 */
using System;
using Brimeto.GalneNix.Core.Authorization;

namespace Brimeto.GNSSDirect.Server
{
    public class AuthorizationRequest : IServerRequest
    {
        public IAuthorizationInfo AuthorizationInfo { get; private set; }

        public AuthorizationRequest()
        { 
            AuthorizationInfo = new AuthorizationInfo();
        }

        public AuthorizationRequest(IAuthorizationInfo authorizationInfo)
        {
            if (authorizationInfo == null)
                throw new ArgumentNullException("authorizationInfo");
            
            // Only the app ID, name and key are carried over; other members of the given info are
            // not.
            AuthorizationInfo = new AuthorizationInfo(authorizationInfo.AppID, authorizationInfo.AppName, authorizationInfo.AuthorizationKey);            
        }
    }
}
