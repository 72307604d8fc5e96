/*
 * Describes a GNSS module: a short name, a capabilities string and a read-only list of Resource
 * entries, each with a name, connection kind, location Uri and availability.
 * GNSSModulePropertiesConverter creates one Resource per advertised API and fills it from indexed
 * property keys.
 */
using System;
using System.Collections.ObjectModel;
using Brimeto.GalneNix.Core;

namespace Brimeto.GalneNix.Connections.Empower
{
    public class GNSSModuleProperties
    {
        #region Public Classes
        public class Resource
        {
            /// <summary>
            /// Numeric connection values are cast straight onto this enum, so 0 is Legacy and 1 is
            /// Internal; reordering the members changes how those values are read.
            /// </summary>
            public enum ConnectionType
            {
                Legacy,
                Internal,
            }

            /// <summary>
            /// Parsed numbers are cast directly: 0 means Unavailable and 1 means Available.
            /// </summary>
            public enum AvailabilityType
            { 
                Unavailable,
                Available,
            }

            #region Private Data
            private string name;
            private ConnectionType connection;
            private Uri location;
            private AvailabilityType availability;
            #endregion

            #region Public properties
            public string Name { get { return name; } set { name = value; } }
            public ConnectionType Connection { get { return connection; } set { connection = value; } }
            public Uri Location { get { return location; } set { location = value; } }
            public AvailabilityType Availability { get { return availability; } set { availability = value; } }
            #endregion
        }

        #endregion

        #region Private Data
        private string productShortName;
        private string capabilities;
        private ReadOnlyCollection<Resource> resources;
        #endregion

        #region Public properties
        public string ProductShortName { get { return productShortName; } set { productShortName = value; } }
        public string Capabilities { get { return capabilities; } set { capabilities = value; } }
        public ReadOnlyCollection<Resource> Resources { get { return resources; } set { resources = value; } }
        #endregion
    }
}
