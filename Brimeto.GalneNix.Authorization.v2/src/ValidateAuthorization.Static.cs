/*
 * Holds the app ID list that AuthorizedAppID scans; empty, so nothing matches.
 */
using System;

namespace Brimeto.GalneNix.Authorization.v2
{
    public partial class ValidateAuthorization
    {
        #region Member Variables

        private static readonly Guid[] m_authorizedAppIDs = new Guid[0];

        #endregion
    }
}
