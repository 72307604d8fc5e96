/*
 * Holds process-wide authorization state. SetAuthorizationInfo decodes the embedded product config
 * and checks the caller's app ID, name and key through ValidateAuthorization. Only on success does
 * it store both the info and the decoded values. IsAuthorized and AuthorizedValues read this
 * shared static state, so a null or failed call leaves it unauthorized.
 */
using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Authorization;
using Brimeto.GalneNix.Data.XBO;

namespace Brimeto.GalneNix.Authorization.v2
{
    /// <summary>
    /// Class to encapsulate interaction with Authorization information
    /// </summary>
    public static class AuthorizationManager
    {
        private static IAuthorizationInfo m_authorizationInfo;
        private static XBODataSet m_authorizedValues;

        /// <summary>
        /// Boolean to determine if product has been properly authorized
        /// </summary>
        public static bool IsAuthorized
        {
            get { return m_authorizationInfo == null ? false : true; }
        }

        /// <summary>
        /// Returns the data to authorize against
        /// </summary>
        public static XBODataSet AuthorizedValues
        {
            get { return m_authorizedValues; }
            private set { m_authorizedValues = value; }
        }

        /// <summary>
        /// Validate the provided authorization i.e. 4 values as well as set the current state
        /// </summary>
        /// <param name="authorizationInfo"></param>
        public static void SetAuthorizationInfo(IAuthorizationInfo authorizationInfo)
        {
            try
            {
                // Clearing first means a throw or a null argument leaves IsAuthorized false and
                // AuthorizedValues null, instead of keeping an earlier success.
                m_authorizationInfo = null;
                AuthorizedValues = null;

                if (authorizationInfo == null)
                {
                    return;
                }

                ProductConfig productConfig = null;

                if (ProductConfigReader.Read(Properties.Resources.Product_Config_Base64, out productConfig))
                {
                    XBODataSet authorizedValues;

                    if (!ValidateAuthorization.Validate(productConfig.Schema,
                                                        productConfig.ID,
                                                        authorizationInfo.AppID,
                                                        authorizationInfo.AppName,
                                                        authorizationInfo.AuthorizationKey,
                                                        out authorizedValues))
                    {
                        // A failed validation becomes an exception, so callers cannot silently
                        // ignore it as a false return.
                        throw new AuthorizationException();
                    }

                    // Both fields are assigned only after validation passes, values before info.
                    AuthorizedValues = authorizedValues;
                    m_authorizationInfo = authorizationInfo;
                }
                else
                {
                    throw new InvalidOperationException(Properties.Resources.Missing_Product_Config);
                }
            }
            catch (Exception ex)
            {
                // m_authorizationInfo is still null here, since it is assigned only as the final
                // step of a success; the exception is rethrown after logging.
                Log.Instance(m_authorizationInfo).Error(ex.Message, ex);

                throw;
            }
        }
    }
}
