using System;
using System.Diagnostics;
using System.IO;
using Brimeto.GalneNix.Core;

namespace Brimeto.GalneNix.Authorization.v2
{
    /// <summary>
    /// Credential data methods
    /// </summary>
    public static class CredentialData
    {
        /// <summary>
        /// Generate the credential data
        /// </summary>
        /// <param name="productID">the unique product ID</param>
        /// <param name="appID">the unique app ID</param>
        /// <param name="appName"></param>
        /// <param name="encodedValuesData"></param>
        /// <returns></returns>
        public static byte[] Generate(Guid productID, Guid appID, string appName, byte[] encodedValuesData)
        {
            if (productID == Guid.Empty)
            {
                Debug.WriteLine(Constants.CreditialData_Null_ProductID, "Warning");

                return null;
            }

            if (appID == Guid.Empty)
            {
                Debug.WriteLine(Constants.CreditialData_Null_AppID, "Warning");

                return null;
            }

            if (String.IsNullOrEmpty(appName))
            {
                Debug.WriteLine(Constants.CreditialData_Null_AppName, "Warning");

                return null;
            }

            // Layout is product ID, app ID, length-prefixed name, then the values bytes. It must
            // match the bytes the signer hashed exactly, or verification fails.
            using (var ms = new MemoryStream())
            {
                StreamAccessor.Write(ms, productID);
                StreamAccessor.Write(ms, appID);

                StreamAccessor.WriteOneByteCount(ms, appName);

                // Only write encoded values data if there is at least one value
                if ((encodedValuesData != null) && (encodedValuesData.Length > 0))
                {
                    StreamAccessor.Write(ms, encodedValuesData);
                }

                // Create the return value
                byte[] data = ms.ToArray();
                byte[] returnValue = new byte[data.Length];
                System.Array.Copy(data, returnValue, data.Length);
                data = null;

                return returnValue;
            }
        }
    }
}
