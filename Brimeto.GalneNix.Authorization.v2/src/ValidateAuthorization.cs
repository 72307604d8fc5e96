using System;
using System.IO;
using System.Security.Cryptography;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Crypto;
using Brimeto.GalneNix.Data.XBO;

namespace Brimeto.GalneNix.Authorization.v2
{
    /// <summary>
    /// Class encapsulating the credential data used to authenticate the current operation
    /// </summary>
    public partial class ValidateAuthorization
    {

        /// <summary>
        /// Validate authorization using the provided values
        /// </summary>
        /// <param name="schema"></param>
        /// <param name="productID"></param>
        /// <param name="appID"></param>
        /// <param name="appName"></param>
        /// <param name="authorizationKey"></param>
        /// <param name="validatedValues"></param>
        /// <returns></returns>
        public static bool Validate(XBOSchema schema, Guid productID, Guid appID, string appName, string authorizationKey, out XBODataSet validatedValues)
        {
            MemoryStream ms = null;
            AesCryptoServiceProvider provider = null;
            ICryptoTransform decryptor = null;
            CryptoStream csDecoder = null;

            validatedValues = null;

            try
            {
                // productID is not checked here; an empty one makes CredentialData.Generate return
                // null and verification fails.
                if (schema == null || 
                    appID == Guid.Empty ||
                    String.IsNullOrEmpty(appName) ||
                    authorizationKey == null)
                {
                    return false;
                }

                // Parse the 64Base decoded string into bytes
                var credential = Convert.FromBase64String(authorizationKey);

                ms = new MemoryStream(credential);

                // Read the encrypted aes (asymmetric key) from the principle credential data i.e. AES encrypted key
                // and its IV for decoding the key details
                byte[] encryptedKey, encryptedIV;

                if (!ReadEncryptedKey(ms, out encryptedKey, out encryptedIV))
                {
                    ms = Helpers.Dispose(ms);

                    return false;
                }

                // Decode the AES encryption information providing key and IV for encoding and decoding
                int encryptedDataCount = 0;

                if (!StreamAccessor.Get(ms, out encryptedDataCount))
                {
                    ms = Helpers.Dispose(ms);

                    return false;
                }

                // Setup a decoder utilizing AES
                provider = new AesCryptoServiceProvider();
                provider.KeySize = 128;
                provider.Mode = CipherMode.CBC;
                provider.Padding = PaddingMode.PKCS7;

                decryptor = provider.CreateDecryptor(encryptedKey, encryptedIV);

                csDecoder = new CryptoStream(ms, decryptor, CryptoStreamMode.Read);

                byte[] principleCredientialData = null;

                // Reads exactly encryptedDataCount decrypted bytes; a count larger than the
                // plaintext makes the read fail.
                if (!StreamAccessor.Get(csDecoder, out principleCredientialData, encryptedDataCount))
                {
                    csDecoder = Helpers.Dispose(csDecoder);
                    decryptor = Helpers.Dispose(decryptor);
                    provider = Helpers.Dispose(provider);
                    ms = Helpers.Dispose(ms);

                    return false;
                }

                csDecoder = Helpers.Dispose(csDecoder);
                decryptor = Helpers.Dispose(decryptor);
                provider = Helpers.Dispose(provider);
                ms = Helpers.Dispose(ms);

                // From here on nothing holds crypto objects, so early returns need no disposal.
                MemoryStream principleDataStream = new MemoryStream(principleCredientialData);

                // Read the signed secret key from the principle credential data
                byte[] encryptedSecretKey;

                if (!ReadEncryptedSecretKey(principleDataStream, out encryptedSecretKey))
                {
                    return false;
                }

                // Read the optional encoded values from the decoded data
                byte[] encodedValues;

                if (!ReadEncodedValues(principleDataStream, out encodedValues))
                {
                    return false;
                }

                // Verification runs on the decrypted fields, not on the raw key bytes, so the
                // identity passed in must match what was signed.
                if (!VerifyCredentialData(encryptedSecretKey, productID, appID, appName, encodedValues))
                {
                    return false;
                }

                // If we got here then we the value was properly verified utilizing our public key / private key combination

                validatedValues = DecodeValues(schema, encodedValues);

                // validatedValues stays set even when false is returned here.
                if (AuthorizedAppID(appID))
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Instance<ValidateAuthorization>().Error(ex.Message, ex);

                csDecoder = Helpers.Dispose(csDecoder);
                decryptor = Helpers.Dispose(decryptor);
                provider = Helpers.Dispose(provider);
                ms = Helpers.Dispose(ms);
            }

            return false;
        }

        /// <summary>
        /// Read the encrypted key from the stream and decrypt it into the AES key and IV
        /// </summary>
        /// <param name="ms"></param>
        /// <param name="key"></param>
        /// <param name="iv"></param>
        /// <returns></returns>
        private static bool ReadEncryptedKey(MemoryStream ms, out byte[] key, out byte[] iv)
        {
            RSACryptoServiceProvider rsa = null;
            MemoryStream decryptedStream = null;

            key = iv = null;

            try
            {
                ushort encryptedKeyCount = (ushort)0;

                byte[] encryptedKey = null;

                if (!StreamAccessor.Get(ms, out encryptedKeyCount))
                {
                    return false;
                }

                // Read encrypted key
                if (!StreamAccessor.Get(ms, out encryptedKey, encryptedKeyCount))
                {
                    return false;
                }

                // Decrypt the key using the private key
                rsa = new RSACryptoServiceProvider(Constants.RSA_Key_Size);

                byte[] keyBytes = Convert.FromBase64String(KeyMaterial.PrivateKey);
                AsnKeyParser parser = new AsnKeyParser(keyBytes);
                RSAParameters privateKey = parser.ParseRSAPrivateKey();

                rsa.ImportParameters(privateKey);

                // true selects OAEP padding; the key must have been wrapped with OAEP too, or
                // Decrypt throws.
                byte[] decryptedKey = rsa.Decrypt(encryptedKey, true);

                rsa = Helpers.Dispose(rsa);

                decryptedStream = new MemoryStream(decryptedKey);

                byte ivCount = (byte)0;

                if (!StreamAccessor.Get(decryptedStream, out ivCount))
                {
                    decryptedStream = Helpers.Dispose(decryptedStream);

                    return false;
                }

                // Get the "decoded" IV for use in deciding the following encrypted data
                if (!StreamAccessor.Get(decryptedStream, out iv, ivCount))
                {
                    // Clears both outputs so a partial read never leaves a usable IV or key.
                    key = iv = null;
                    decryptedStream = Helpers.Dispose(decryptedStream);

                    return false;
                }

                byte keyCount = (byte)0;

                if (!StreamAccessor.Get(decryptedStream, out keyCount))
                {
                    key = iv = null;
                    decryptedStream = Helpers.Dispose(decryptedStream);

                    return false;
                }

                if (!StreamAccessor.Get(decryptedStream, out key, keyCount))
                {
                    key = iv = null;
                    decryptedStream = Helpers.Dispose(decryptedStream);

                    return false;
                }

                decryptedStream = Helpers.Dispose(decryptedStream);

                return true;
            }
            catch (Exception ex)
            {
                Log.Instance<ValidateAuthorization>().Error(ex.Message, ex);

                decryptedStream = Helpers.Dispose(decryptedStream);
                rsa = Helpers.Dispose(rsa);
            }

            return false;
        }      
        
        /// <summary>
        /// Read an encrypted version of the secret key from the stream
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="encryptedSecretKey"></param>
        /// <returns></returns>
        private static bool ReadEncryptedSecretKey(Stream stream, out byte[] encryptedSecretKey)
        {
            encryptedSecretKey = null;

            ushort encryptedSecretKeyCount = (ushort)0;

            try
            {
                if (!StreamAccessor.Get(stream, out encryptedSecretKeyCount))
                {
                    return false;
                }

                // Read encrypted key
                if (!StreamAccessor.Get(stream, out encryptedSecretKey, encryptedSecretKeyCount))
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Instance<ValidateAuthorization>().Error(ex.Message, ex);
            }

            return false;
        }

        /// <summary>
        /// A 32-bit length; zero or negative means no values and leaves encodedValues null, which
        /// still counts as success.
        /// </summary>
        private static bool ReadEncodedValues(Stream stream, out byte[] encodedValues)
        {
            encodedValues = null;

            int encodedDataBufferSize = 0;

            try
            {
                if (!StreamAccessor.Get(stream, out encodedDataBufferSize))
                {
                    return false;
                }

                if ((encodedDataBufferSize > 0) &&
                    !StreamAccessor.Get(stream, out encodedValues, encodedDataBufferSize))
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Instance<ValidateAuthorization>().Error(ex.Message, ex);
            }

            return false;
        }

        /// <summary>
        /// Verify the signed credential data using the public key
        /// </summary>
        /// <param name="encryptedSecretKey"></param>
        /// <param name="productID"></param>
        /// <param name="appID"></param>
        /// <param name="appName"></param>
        /// <param name="encodedValues"></param>
        /// <returns></returns>
        private static bool VerifyCredentialData(byte[] encryptedSecretKey, Guid productID, Guid appID, string appName, byte[] encodedValues)
        {
            RSACryptoServiceProvider rsa = null;

            try
            {
                // Generate the normalized (in terms of order of fields sent in string) byte array containing our
                // principle credential data
                byte[] data = CredentialData.Generate(productID, appID, appName, encodedValues);

                rsa = new RSACryptoServiceProvider(Constants.RSA_Key_Size);

                // Our public key is a DER PEM key, so we need to parse it
                byte[] keyBytes = Convert.FromBase64String(KeyMaterial.PublicKey);
                AsnKeyParser parser = new AsnKeyParser(keyBytes);
                RSAParameters passedKey = parser.ParseRSAPublicKey();

                // Import the RSAParameters
                rsa.ImportParameters(passedKey);

                // A null data array from Generate throws here and is reported as false.
                if (!rsa.VerifyData(data, new SHA512Managed(), encryptedSecretKey))
                {
                    rsa = Helpers.Dispose(rsa);

                    return false;
                }

                rsa = Helpers.Dispose(rsa);

                return true;
            }
            catch (Exception ex)
            {
                Log.Instance<ValidateAuthorization>().Error(ex.Message, ex);

                rsa = Helpers.Dispose(rsa);
            }

            return false;
        }

        /// <summary>
        /// Returns null for no values; malformed bytes throw InvalidDataException, which is logged
        /// and rethrown.
        /// </summary>
        private static XBODataSet DecodeValues(XBOSchema schema, byte[] encodedValues)
        {
            if ((encodedValues == null) ||
                (encodedValues.Length == 0))
            {
                return null;
            }

            XBODataSet values = null;

            try
            {
                using (MemoryStream ms = new MemoryStream(encodedValues))
                {
                    XBODataReader reader = new XBODataReader();

                    if (!reader.Read(ms, schema, out values))
                    {
                        // To give ourselves better error reporting throw our own exception here
                        throw new InvalidDataException();
                    }
                }

                return values;
            }
            catch (Exception ex)
            {
                Log.Instance<ValidateAuthorization>().Error(ex.Message, ex);

                throw;
            }
        }

        /// <summary>
        /// Determine if appID is in the list of app specific appIDs
        /// </summary>
        /// <param name="appID"></param>
        /// <returns></returns>
        private static bool AuthorizedAppID(Guid appID)
        {
            foreach (Guid id in m_authorizedAppIDs)
            {
                if (appID.Equals(id))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Key material used to decrypt and verify the credential data
        /// </summary>
        private class KeyMaterial
        {
            internal static string PublicKey
            {
                get { return "PUBLIC_KEY_PLACEHOLDER"; }
            }

            internal static string PrivateKey
            {
                get { return "PRIVATE_KEY_PLACEHOLDER"; }
            }
        }
    }
}
