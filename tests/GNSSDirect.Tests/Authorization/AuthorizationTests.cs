/*
 * Checks that the v1 and v2 licence readers refuse keys no signer made, text that is not Base64,
 * and calls with an empty application id, an empty or null client name or a null key. A third test
 * checks that a refused key leaves the static v2 authorization state unauthorized. No test expects
 * a key to be accepted.
 */
using System;
using System.IO;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Authorization;
using Brimeto.GalneNix.Data.XBO;
using Xunit;
using V1 = Brimeto.GalneNix.Authorization.v1;
using V2 = Brimeto.GalneNix.Authorization.v2;

namespace GNSSDirect.Tests.Authorization
{
    // The licence check stays in force: the commit holds no keys and no product configuration,
    // so every key here must be refused.
    public class AuthorizationTests
    {
        /// <summary>
        /// A fixed application id, passed wherever a good one is needed, so that only the argument
        /// under test is wrong.
        /// </summary>
        private static readonly Guid AppID = new Guid("6f1c2a4e-3b5d-4c7e-9a1f-2d3e4f5a6b7c");

        // Well-formed Base64 laid out as the v2 reader expects (counted wrapped key, counted
        // data), with bytes that no signer produced.
        private static string UnsignedKey()
        {
            var bytes = new byte[256];
            // The fixed seed 7 gives the same 256 bytes on every run, so a failing key can be
            // reproduced.
            new Random(7).NextBytes(bytes);
            var s = new MemoryStream();
            // The ushort 128 is written ahead of the 256 bytes, and the Base64 text of the whole
            // stream is the key.
            StreamAccessor.Write(s, (ushort)128);
            StreamAccessor.Write(s, bytes);
            return Convert.ToBase64String(s.ToArray());
        }

        [Fact]
        public void V1KeysThatDoNotValidateAreRefused()
        {
            var config = new V1.ProductConfig();
            V1.ValidateAuthorization.ValidatedInfo info;
            foreach (string key in new[] { UnsignedKey(), "not a key!" })
            {
                // A refused key must also leave the out value null.
                Assert.False(V1.ValidateAuthorization.Validate(config, AppID, "Client", key, out info));
                Assert.Null(info);
            }

            // Each of these calls has one bad argument and good ones otherwise; info is checked
            // only after the last call.
            Assert.False(V1.ValidateAuthorization.Validate(config, Guid.Empty, "Client", UnsignedKey(), out info));
            Assert.False(V1.ValidateAuthorization.Validate(config, AppID, "", UnsignedKey(), out info));
            Assert.False(V1.ValidateAuthorization.Validate(config, AppID, "Client", null, out info));
            Assert.Null(info);
        }

        [Fact]
        public void V2KeysThatDoNotValidateAreRefused()
        {
            var schema = new XBOSchema();
            var productID = new Guid("0a1b2c3d-4e5f-4a6b-8c7d-9e0f1a2b3c4d");
            XBODataSet values;
            // The v2 set adds the empty string to the two keys tried on v1.
            foreach (string key in new[] { UnsignedKey(), "not a key!", "" })
            {
                Assert.False(V2.ValidateAuthorization.Validate(schema, productID, AppID, "Client", key, out values));
                Assert.Null(values);
            }

            // A null schema, an empty application id, a null client name and a null key are each
            // refused on their own.
            Assert.False(V2.ValidateAuthorization.Validate(null, productID, AppID, "Client", UnsignedKey(), out values));
            Assert.False(V2.ValidateAuthorization.Validate(schema, productID, Guid.Empty, "Client", UnsignedKey(), out values));
            Assert.False(V2.ValidateAuthorization.Validate(schema, productID, AppID, null, UnsignedKey(), out values));
            Assert.False(V2.ValidateAuthorization.Validate(schema, productID, AppID, "Client", null, out values));
            Assert.Null(values);
        }

        [Fact]
        public void SetAuthorizationInfoWithARefusedKeyLeavesTheProductUnauthorized()
        {
            // The failure is rethrown by design; the state must stay unauthorized.
            Assert.ThrowsAny<Exception>(() => V2.AuthorizationManager.SetAuthorizationInfo(new AuthorizationInfo(AppID, "Client", UnsignedKey())));
            // AuthorizationManager is used through its type, so its state is static and shared
            // across the test process.
            Assert.False(V2.AuthorizationManager.IsAuthorized);
            Assert.Null(V2.AuthorizationManager.AuthorizedValues);

            // A null info is taken without an exception and still leaves the product unauthorized.
            V2.AuthorizationManager.SetAuthorizationInfo(null);
            Assert.False(V2.AuthorizationManager.IsAuthorized);
        }
    }
}
