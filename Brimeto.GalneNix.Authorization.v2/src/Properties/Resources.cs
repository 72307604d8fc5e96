using System;

namespace Brimeto.GalneNix.Authorization.v2.Properties
{
    /// <summary>
    /// Resources of the authorization assembly. The product configuration is not part of the
    /// sources and none is made here, so Product_Config_Base64 holds none and validation refuses.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// The product configuration, Base64 encoded (not part of the sources)
        /// </summary>
        public static string Product_Config_Base64
        {
            get { return null; }
        }

        /// <summary>
        /// Message given when the product configuration cannot be read
        /// </summary>
        internal static string Missing_Product_Config
        {
            get { return "The product configuration is missing or cannot be read."; }
        }
    }
}
