using System;

namespace Brimeto.GalneNix.Core.Authorization
{
    /// <summary>
    /// Represents the identifiable characteristics of an authorization for a specific application.
    /// </summary>
    public interface IAuthorizationInfo
    {
        /// <summary>
        /// The unique identifier (GUID) of the authorization application.
        /// </summary>
        Guid AppID { get; }
        /// <summary>
        /// The friendly name of the authorization application.
        /// </summary>
        string AppName { get; }
        /// <summary>
        /// The authorization key assigned to the application. 
        /// The key may be based on some factors that are external to this application, to ensure that the authorization program was around the first time this app was installed.
        /// </summary>
        string AuthorizationKey { get; }
    }
}
