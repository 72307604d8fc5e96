/*
 * Holds an application's ID, name and key in properties that only the class itself can set. The
 * three-argument constructor checks its inputs before storing them. The parameterless one leaves
 * AppID as Guid.Empty and both strings null.
 */
using System;

namespace Brimeto.GalneNix.Core.Authorization
{
    public class AuthorizationInfo : IAuthorizationInfo
    {
        Guid appID;
        string appName;
        string authorizationKey;

        public Guid AppID
        {
            get { return appID; }
            private set { appID = value; }
        }

        public string AppName
        {
            get { return appName; }
            private set { appName = value; }
        }

        public string AuthorizationKey
        {
            get { return authorizationKey; }
            private set { authorizationKey = value; }
        }

        public AuthorizationInfo()
        { }

        public AuthorizationInfo(Guid appID, string appName, string authorizationKey)
        {
            // An empty Guid is rejected with the same ArgumentNullException type as the null
            // strings. Empty strings pass, since only null is checked.
            if (appID == Guid.Empty) throw new ArgumentNullException("appID");
            if (appName == null) throw new ArgumentNullException("appName");
            if (authorizationKey == null) throw new ArgumentNullException("authorizationKey");

            this.AppID = appID;
            this.AppName = appName;
            this.AuthorizationKey = authorizationKey;
        }
    }
}
