/*
 * Decides which server features an authorization key unlocks, and answers feature queries against
 * the resulting XBODataSet. ValidateAuthorizationInfoV1 or V2 checks a key against a product
 * configuration that is loaded once and cached in a static field. Either one yields a set whose
 * top level holds entries such as "Restricted API Support" and a nested "Receiver" set with the
 * receiver features. The query methods then look up entries by name, mostly inside that nested set
 * through GetReceiverValue. Epoch-demo expiry needs a receiver time supplied first through Update,
 * and Reset clears it again.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Authorization;
using Brimeto.GalneNix.Data.XBO;
namespace Brimeto.GNSSDirect.Server.Authorization
{
    public static class AuthorizationManager
    {
        /// <summary>
        /// Cached configurations, filled by LoadConfigV1 and LoadConfigV2 on the first validation
        /// of each version and then kept.
        /// </summary>
        private static Brimeto.GalneNix.Authorization.v1.ProductConfig m_productConfigV1;
        private static Brimeto.GalneNix.Authorization.v2.ProductConfig m_productConfigV2;
        /// <summary>
        /// Last receiver time in UTC from Update. It is null before the first Update and after
        /// Reset, and while null DemoEpochHasExpired returns false.
        /// </summary>
        private static DateTime? m_timestamp;
        /// <summary>
        /// Checks the top level of the set, not the nested Receiver set. Any entry of that name
        /// counts, whatever bool it holds.
        /// </summary>
        static public bool RestrictedAPIEnabled(XBODataSet authorizedFeatures)
        {
            if (GetValue(authorizedFeatures, "Restricted API Support") == null)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// True when the top-level "Receiver" set exists. ValidateAuthorizationInfoV1 always adds
        /// it, even when empty, so every validated v1 key passes.
        /// </summary>
        static public bool ReceiverEnabled(XBODataSet authorizedFeatures)
        {
            if (GetValue(authorizedFeatures, "Receiver") == null)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// A demo is duration-based or epoch-based, marked by a "Duration" or "Epoch" entry under
        /// Multi-Hz Positions Support, and either entry is enough.
        /// </summary>
        static public bool DemoEnabled(XBODataSet authorizedFeatures)
        {
            if (!IsDemoDuration(authorizedFeatures) && !IsDemoEpoch(authorizedFeatures))
            {
                return false;
            }
            return true;
        }
        static public bool IsDemoEpoch(XBODataSet authorizedFeatures)
        {
            IXBODataValue val = GetReceiverValue(authorizedFeatures, "Multi-Hz Positions Support");
            if (val == null || val.Values == null)
            {
                return false;
            }
            return val.Values.ValueByName("Epoch") != null;
        }
        static public bool IsDemoDuration(XBODataSet authorizedFeatures)
        {
            IXBODataValue val = GetReceiverValue(authorizedFeatures, "Multi-Hz Positions Support");
            if (val == null || val.Values == null)
            {
                return false;
            }
            return val.Values.ValueByName("Duration") != null;
        }
        /// <summary>
        /// The duration is read as a byte, so a stored duration gives 0 to 255. A result of -1
        /// means there is no Multi-Hz entry, or one without nested values.
        /// </summary>
        static public int DemoDurationMinutes(XBODataSet authorizedFeatures)
        {
            IXBODataValue val = GetReceiverValue(authorizedFeatures, "Multi-Hz Positions Support");
            if (val == null || val.Values == null)
            {
                return -1;
            }
            return val.Values.ValueByName("Duration").ToSpecifcValue<byte>();
        }
        /// <summary>
        /// Like Multi-Hz positions, high accuracy is a feature of the nested "Receiver" set.
        /// </summary>
        static public bool HighAccuracyEnabled(XBODataSet authorizedFeatures)
        {
            if (GetReceiverValue(authorizedFeatures, "High Accuracy Support") == null)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// True once the receiver time last given to Update is past the "Timestamp" of the epoch
        /// demo (both UTC). Before any receiver time is known the demo has not expired.
        /// </summary>
        static public bool DemoEpochHasExpired(XBODataSet authorizedFeatures)
        {
            IXBODataValue val = GetReceiverValue(authorizedFeatures, "Multi-Hz Positions Support");
            if (val == null || val.Values == null)
            {
                return false;
            }
            // Follows Receiver, then Multi-Hz Positions Support, then Epoch, then Timestamp, and a
            // missing level at any step means not expired.
            IXBODataValue epoch = GetValue(val.Values, "Epoch");
            if (epoch == null || epoch.Values == null)
            {
                return false;
            }
            IXBODataValue timestamp = epoch.Values.ValueByName("Timestamp");
            if (timestamp == null || m_timestamp == null)
            {
                return false;
            }
            // The comparison is strict, so a receiver time equal to the timestamp has not yet
            // expired.
            return m_timestamp.Value > timestamp.ToSpecifcValue<DateTime>();
        }
        static public bool MultiHzPositionsEnabled(XBODataSet authorizedFeatures)
        {
            if (GetReceiverValue(authorizedFeatures, "Multi-Hz Positions Support") == null)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Maps a v1 key's feature names, compared case-insensitively, onto the layout that v2
        /// produces, so the query methods serve both versions. If validation fails or throws, it
        /// returns false and leaves authorizedFeatures null; exceptions are logged, not rethrown.
        /// </summary>
        public static bool ValidateAuthorizationInfoV1(IAuthorizationInfo authInfo, out XBODataSet authorizedFeatures)
        {
            authorizedFeatures = null;
            try
            {
                LoadConfigV1();
                Brimeto.GalneNix.Authorization.v1.ValidateAuthorization.ValidatedInfo validatedInfo = null;
                if (Brimeto.GalneNix.Authorization.v1.ValidateAuthorization.Validate(m_productConfigV1, authInfo.AppID, authInfo.AppName, authInfo.AuthorizationKey, out validatedInfo))
                {
                    authorizedFeatures = new XBODataSet();
                    XBODataSet xBODataSet = new XBODataSet();
                    // "receiver" grants top-level Restricted API Support, the other two names go
                    // into the nested Receiver set, and unknown names are ignored. For example,
                    // {"MultiHz Positions", "Receiver"} gives Restricted API Support plus
                    // Receiver{Multi-Hz Positions Support}. That Multi-Hz entry is a plain bool
                    // with no nested values, so it never counts as a demo.
                    foreach (KeyValuePair<byte, string> featuresById in validatedInfo.FeaturesByID)
                    {
                        switch (featuresById.Value.ToLowerInvariant())
                        {
                            case "residual positions":
                                xBODataSet.Add(new XBODataValue<bool>(XBODataSet.ValueType.BoolValue, "Residual Positions Support", valueObject: true));
                                break;
                            case "multihz positions":
                                xBODataSet.Add(new XBODataValue<bool>(XBODataSet.ValueType.BoolValue, "Multi-Hz Positions Support", valueObject: true));
                                break;
                            case "receiver":
                                authorizedFeatures.Add(new XBODataValue<bool>(XBODataSet.ValueType.BoolValue, "Restricted API Support", valueObject: true));
                                break;
                        }
                    }
                    authorizedFeatures.Add(new XBODataValue("Receiver", xBODataSet));
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Instance<IAuthorizationInfo>().Error(ex.Message, ex);
            }
            return false;
        }
        /// <summary>
        /// Validates against the cached v2 schema and ID, then checks the shape of the demo entries
        /// before handing the set out. Exceptions are logged and give false.
        /// </summary>
        public static bool ValidateAuthorizationInfoV2(IAuthorizationInfo authInfo, out XBODataSet authorizedFeatures)
        {
            authorizedFeatures = null;
            try
            {
                LoadConfigV2();
                XBODataSet validatedFeatures = null;
                if (!Brimeto.GalneNix.Authorization.v2.ValidateAuthorization.Validate(m_productConfigV2.Schema, m_productConfigV2.ID, authInfo.AppID, authInfo.AppName, authInfo.AuthorizationKey, out validatedFeatures))
                {
                    return false;
                }
                IXBODataValue val = GetReceiverValue(validatedFeatures, "Multi-Hz Positions Support");
                if (val != null && val.Values != null)
                {
                    IXBODataValue val2 = GetValue(val.Values, "Duration");
                    IXBODataValue val3 = GetValue(val.Values, "Epoch");
                    // If Duration and Epoch are both absent or both present, the method returns
                    // true at once and skips the Residual Positions check below.
                    if (val2 == null && val3 == null)
                    {
                        return true;
                    }
                    if (val2 != null && val3 != null)
                    {
                        return true;
                    }
                    // With only Epoch present, its nested set must hold a Timestamp, so an empty
                    // set or one with only Throttle/Delay rejects the key. For example,
                    // Epoch{Timestamp} moves on to the next check, and a Duration alone does too.
                    if (val3 != null && val3.Values != null)
                    {
                        IXBODataValue val4 = val3.Values.ValueByName("Throttle/Delay [ms]");
                        IXBODataValue val5 = val3.Values.ValueByName("Timestamp");
                        if (val4 == null && val5 == null)
                        {
                            return false;
                        }
                        if (val4 != null && val5 == null)
                        {
                            return false;
                        }
                    }
                }
                // An Epoch under Residual Positions needs at least one of Throttle/Delay and
                // Timestamp, and here Timestamp alone is not required.
                val = GetReceiverValue(validatedFeatures, "Residual Positions Support");
                if (val != null && val.Values != null)
                {
                    IXBODataValue val6 = GetValue(val.Values, "Epoch");
                    if (val6 != null && val6.Values != null)
                    {
                        IXBODataValue val7 = val6.Values.ValueByName("Throttle/Delay [ms]");
                        IXBODataValue val8 = val6.Values.ValueByName("Timestamp");
                        if (val7 == null && val8 == null)
                        {
                            return false;
                        }
                    }
                }
                authorizedFeatures = validatedFeatures;
                return true;
            }
            catch (Exception ex)
            {
                Log.Instance<IAuthorizationInfo>().Error(ex.Message, ex);
            }
            return false;
        }
        /// <summary>
        /// Converts to UTC so the comparison in DemoEpochHasExpired is made in UTC. ToUniversalTime
        /// treats a DateTime of unspecified kind as local time.
        /// </summary>
        static public void Update(DateTime now)
        {
            m_timestamp = new DateTime?(now.ToUniversalTime());
        }
        static public void Reset()
        {
            m_timestamp = null;
        }
        /// <summary>
        /// Reads the v1 configuration from an inline UTF-8 string rather than a file. Any failure
        /// is logged and rethrown, which makes ValidateAuthorizationInfoV1 return false, and the
        /// cache stays null so the next call tries again.
        /// </summary>
        static private void LoadConfigV1()
        {
            if (m_productConfigV1 != null)
            {
                return;
            }
            try
            {
                var stream = new MemoryStream(Encoding.UTF8.GetBytes("Residual Positions Support Multi-Hz Positions Support Receiver "));
                Brimeto.GalneNix.Authorization.v1.ProductConfig config;
                if (new Brimeto.GalneNix.Authorization.v1.ProductConfigReader(stream).Read(out config))
                {
                    m_productConfigV1 = config;
                }
                else
                {
                    throw new InvalidOperationException("Failed to read Product Configuration file.");
                }
            }
            catch (Exception ex)
            {
                Log.Instance<IAuthorizationInfo>().Error(ex.Message, ex);
                throw;
            }
        }
        /// <summary>
        /// Caches, logs, rethrows and retries the same way as LoadConfigV1.
        /// </summary>
        static private void LoadConfigV2()
        {
            if (m_productConfigV2 != null)
            {
                return;
            }
            try
            {
                Brimeto.GalneNix.Authorization.v2.ProductConfig config;
                // The product configuration is kept in the v2 authorization assembly's resources.
                if (Brimeto.GalneNix.Authorization.v2.ProductConfigReader.Read(Brimeto.GalneNix.Authorization.v2.Properties.Resources.Product_Config_Base64, out config))
                {
                    m_productConfigV2 = config;
                }
                else
                {
                    throw new InvalidOperationException("Failed to read Product Configuration file.");
                }
            }
            catch (Exception ex)
            {
                Log.Instance<IAuthorizationInfo>().Error(ex.Message, ex);
                throw;
            }
        }
        static private IXBODataValue GetValue(XBODataSet dataSet, string name) => dataSet.ValueByName(name);
        /// <summary>
        /// Looks up the top-level "Receiver" entry, then the given name inside its nested set, and
        /// returns null if either level is absent.
        /// </summary>
        static private IXBODataValue GetReceiverValue(XBODataSet dataSet, string name)
        {
            IXBODataValue val = dataSet.ValueByName("Receiver");
            if (val == null)
            {
                return null;
            }
            XBODataSet values = val.Values;
            if (values == null)
            {
                return null;
            }
            return values.ValueByName(name);
        }
    }
}
