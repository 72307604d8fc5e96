using System;

namespace Brimeto.GalneNix.Authorization.v2
{
    /// <summary>
    /// Constants used when validating the credential data
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// Size in bits of the RSA keys that wrap the AES key and sign the credential data
        /// </summary>
        internal const int RSA_Key_Size = 2048;

        /// <summary>
        /// Warning given when the credential data has no product ID
        /// </summary>
        internal const string CreditialData_Null_ProductID = "Credential data requires a product ID.";

        /// <summary>
        /// Warning given when the credential data has no application ID
        /// </summary>
        internal const string CreditialData_Null_AppID = "Credential data requires an application ID.";

        /// <summary>
        /// Warning given when the credential data has no application name
        /// </summary>
        internal const string CreditialData_Null_AppName = "Credential data requires an application name.";
    }
}
