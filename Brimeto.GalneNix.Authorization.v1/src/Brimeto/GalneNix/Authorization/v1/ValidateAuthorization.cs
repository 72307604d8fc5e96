using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Brimeto.GalneNix.Core;

namespace Brimeto.GalneNix.Authorization.v1
{
    /// <summary>
    /// Provides decryption and validation functions for the protection system
    /// </summary>
    public class ValidateAuthorization
    {
        private const byte KeyVersion1 = 1;

        private static readonly string[] BlackListedAppIDs = new string[] { };

        /// <summary>Indicates the type of limits on the authorization key data</summary>
        public enum KeyLimits : int
        {
            /// <summary>No limits set, unlocked indefinitely</summary>
            None = 0,
            /// <summary>Demo limited, time count from instantiation</summary>
            Demo = 1,
            /// <summary>Date limited, date defines time range when unlocked</summary>
            Date = 2
        }
        /// <summary>
        /// Contains the decrypted, checked contents of the authorization key
        /// </summary>
        public class ValidatedInfo
        {
            KeyLimits _limits;
            int? _demoMinutes;
            Pair<DateTime, DateTime> _dateLimited;
            Dictionary<byte, string> _featuresByID;
            Dictionary<string, byte> _featuresByName;
            /// <summary>
            /// Initializes a new instance of the <see cref="ValidatedInfo"/> class.
            /// </summary>
            public ValidatedInfo()
            {
                Limits = KeyLimits.None;
                FeaturesByID = new Dictionary<byte, string>();
                FeaturesByName = new Dictionary<string, byte>();
            }
            /// <summary>Indicates the type of limit on the authorization key</summary>
            public KeyLimits Limits { get => _limits; set => _limits = value; }
            /// <summary>Demo time limit, counts from instantiation</summary>
            public int? DemoMinutes { get => _demoMinutes; set => _demoMinutes = value; }
            /// <summary>A pair to indicate valid start and end date for a range-limted authorization key</summary>
            public Pair<DateTime, DateTime> DateLimited { get => _dateLimited; set => _dateLimited = value; }
            /// <summary>
            /// A Dictionary object of the enabled features, keyed by the Feature ID (For API access)
            /// </summary>
            public Dictionary<byte, string> FeaturesByID { get => _featuresByID; private set => _featuresByID = value; }
            /// <summary>
            /// A Dictionary object of the enabled features, keyed by the Feature name (For UI knowledge)
            /// </summary>
            public Dictionary<string, byte> FeaturesByName { get => _featuresByName; private set => _featuresByName = value; }
        }

        private class EmbeddedKeys
        {
            internal static string DsaPublicKey { get { return "<DSA_PUBLIC_KEY_BASE64>"; } }
            internal static string RsaPrivateKey { get { return "<RSA_PRIVATE_KEY_BASE64>"; } }
        }

        /// <summary>
        /// Validates the specified product configuration. Requires the product configuration file in
        /// order to determine what features are included in the keyed authorization data, and the
        /// details of the product, which it compares with the specified product in the authorization key.
        /// </summary>
        /// <param name="productConfig">The product configuration.</param>
        /// <param name="appID">The application (product or module) identifier.</param>
        /// <param name="appName">The application (product or module) name.</param>
        /// <param name="authorizationKey">The authorization key.</param>
        /// <param name="validatedInfo">The validated information.</param>
        /// <returns>True if the keyed authorization is valid, false if invalid, or error.</returns>
        public static bool Validate(ProductConfig productConfig, Guid appID, string appName, string authorizationKey, out ValidatedInfo validatedInfo)
        {
            DSACryptoServiceProvider dsa = null;
            RSACryptoServiceProvider rsa = null;
            try
            {
                if (appID == Guid.Empty) { validatedInfo = null; return false; }
                if (string.IsNullOrEmpty(appName) || (authorizationKey == null)) { validatedInfo = null; return false; }
                dsa = new DSACryptoServiceProvider();
                byte[] publicKeyBytes = Convert.FromBase64String(EmbeddedKeys.DsaPublicKey);
                dsa.ImportParameters(new Core.Crypto.AsnKeyParser(publicKeyBytes).ParseDSAPublicKey());

                rsa = new RSACryptoServiceProvider();
                byte[] privateKeyBytes = Convert.FromBase64String(EmbeddedKeys.RsaPrivateKey);
                rsa.ImportParameters(new Core.Crypto.AsnKeyParser(privateKeyBytes).ParseRSAPrivateKey());

                byte[] encryptedBytes = Convert.FromBase64String(authorizationKey);
                byte[] returnedData = rsa.Decrypt(encryptedBytes, false);

                int pos = 0;
                int ver = ByteAccessor.GetByte(returnedData, ref pos);
                switch (ver)
                {
                    case KeyVersion1:
				        return ValidateV1(returnedData, pos, dsa, productConfig, appID, appName, authorizationKey, out validatedInfo);
                }
            }
            catch (Exception ex) { Log.Instance<ValidateAuthorization>().Error(ex.Message, ex); }
            validatedInfo = null;
            rsa?.Dispose(); rsa = null;
            dsa?.Dispose(); dsa = null;
            return false;
        }

        private static bool ValidateV1(byte[] returnedData, int pos, DSACryptoServiceProvider dsa, ProductConfig productConfig, Guid appID, string appName, string authorizationKey, out ValidatedInfo validatedInfo)
        {
            try
            {
                ushort sig_len = ByteAccessor.GetByte(returnedData, ref pos);
                byte[] sig = ByteAccessor.GetBytes(returnedData, ref pos, sig_len);

                // check the crypto
                Guid prodID = (Guid)productConfig.ProductID;
                byte[] hash = HashDataV1(prodID, appName, appID);
                if (!dsa.VerifyData(hash, sig)) { validatedInfo = null; return false; }

                // check the blacklist
                if (IsBlackListed(appID)) { validatedInfo = null; return false; }
                // else read the product configuration details
                // we know we have a set of configuration in the appropriate order
                // first the limits
                validatedInfo = new ValidatedInfo();
                validatedInfo.Limits = (KeyLimits)ByteAccessor.GetByte(returnedData, ref pos);
                switch (validatedInfo.Limits)
                {
                    case KeyLimits.Demo:
                        validatedInfo.DemoMinutes = ByteAccessor.GetInt32(returnedData, ref pos);
                        break;
                    case KeyLimits.Date:
                        validatedInfo.DateLimited = new Pair<DateTime, DateTime>(
                            new DateTime(ByteAccessor.GetInt64(returnedData, ref pos), DateTimeKind.Utc),
                            new DateTime(ByteAccessor.GetInt64(returnedData, ref pos), DateTimeKind.Utc));
                        break;
                    case KeyLimits.None:
                    default:
                        break;
                }

                // then the features
                int featureCount = ByteAccessor.GetByte(returnedData, ref pos);
                for (int i = 0; i < featureCount; i++)
                {
                    byte featureID = ByteAccessor.GetByte(returnedData, ref pos);
                    if (productConfig.FeaturesByID.ContainsKey(featureID))
                    {
                        string featureName = productConfig.FeaturesByID[featureID];
                        validatedInfo.FeaturesByID.Add(featureID, featureName);
                        validatedInfo.FeaturesByName.Add(featureName, featureID);
                    }
                }
                return true;
            }
            catch (Exception ex) { Log.Instance<ValidateAuthorization>().Error(ex.Message, ex); }
            validatedInfo = null;
            return false;
        }

        private static bool IsBlackListed(Guid appID)
        {
            string[] guids = BlackListedAppIDs;

            foreach (string s in guids)
            {
                if (appID.Equals(new Guid(s))) return true;
            }
            return false;
        }

        private static byte[] HashDataV1(Guid prodID, string appName, Guid appID)
        {
            MemoryStream ms = new MemoryStream();

            StreamAccessor.Write(ms, prodID.ToByteArray());
            StreamAccessor.Write(ms, appID.ToByteArray());
            StreamAccessor.WriteTwoByteCount(ms, appName);
            byte[] data = ms.ToArray();
            byte[] ret = new byte[data.Length];
            Array.Copy(data, ret, data.Length);
            data = null;
            ms.Close();
            ms.Dispose();
            ms = null;
            return ret;
        }
    }
}
