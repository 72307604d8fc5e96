/*
 * Holds an asset module's short name, serial ID and a read-only list of resources, each pairing a
 * PortType with a string value; AssetModulePropertiesConverter fills an instance from a raw
 * key/value dictionary.
 */
using System.Collections.ObjectModel;
using Brimeto.GalneNix.Core;

namespace Brimeto.GalneNix.Connections.Empower
{
    public class AssetModuleProperties
    {
        #region Private Data
        private string productShortName;
        private string productSerialID;
        private ReadOnlyCollection<Pair<PortType, string>> resources;
        #endregion

        #region Public properties
        public string ProductShortName { get { return productShortName; } set { productShortName = value; } }
        public string ProductSerialID { get { return productSerialID; } set { productSerialID = value; } }
        /// <summary>
        /// The converter stores the serial ID here as a Barcode pair and every unrecognised key as
        /// an RFID pair.
        /// </summary>
        public ReadOnlyCollection<Pair<PortType, string>> Resources { get { return resources; } set { resources = value; } }
        #endregion

         #region Public enumeration types
        public enum PortType
        {
            Barcode,
            RFID,
        }
        #endregion
            
    }
}
