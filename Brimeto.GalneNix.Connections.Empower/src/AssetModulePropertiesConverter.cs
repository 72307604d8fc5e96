/*
 * Turns an asset module's raw key/value properties into an AssetModuleProperties in one pass over
 * the dictionary. Keys are lowercased before matching, so key case does not matter. The short name
 * is copied across directly. The serial ID and every other key are collected as port/value pairs,
 * keyed by the lowercased key, and then exposed as a read-only Resources list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brimeto.GalneNix.Core;

namespace Brimeto.GalneNix.Connections.Empower
{
    public class AssetModulePropertiesConverter
    {
	/// <summary>
	/// Converts an enumeration of moduleProperties into a more structured representation.
	/// </summary>
	/// <param name="moduleProperties"></param>
	/// <returns></returns>
        public static AssetModuleProperties Convert(Dictionary<string, string> moduleProperties)
	{
	    AssetModuleProperties properties = new AssetModuleProperties();
	    Dictionary<string, Pair<AssetModuleProperties.PortType, string>> resources = null;

	    foreach(var prop in moduleProperties)
	    {
		switch(prop.Key.ToLower())
		{
		    case "productshortname" :
			if(properties != null)
			    properties.ProductShortName = prop.Value;
			break;
		    case "productserialid" :
			if(properties != null)
			{
                            if(resources == null)
                                resources = new Dictionary<string, Pair<AssetModuleProperties.PortType, string>>();

                            // The serial ID becomes a Barcode resource; if several keys lowercase
                            // to the same string, the first one enumerated wins.
                            if(!resources.ContainsKey(prop.Key.ToLowerInvariant()))
                                resources.Add(prop.Key.ToLowerInvariant(), new Pair<AssetModuleProperties.PortType, string>(AssetModuleProperties.PortType.Barcode, prop.Value));
			}
			break;
		    default :
			// Resources
			if(properties != null)
			{
			    if(resources == null)
				resources = new Dictionary<string, Pair<AssetModuleProperties.PortType, string>>();

			    // For example, key "Port1" with value "x" becomes an RFID pair stored under
			    // "port1".
			    if(!resources.ContainsKey(prop.Key.ToLowerInvariant()))
				resources.Add(prop.Key.ToLowerInvariant(), new Pair<AssetModuleProperties.PortType, string>(AssetModuleProperties.PortType.RFID, prop.Value));
			}
		    break;
		}
	    }

	    if(properties != null)
	    {
		if(resources == null)
		    resources = new Dictionary<string, Pair<AssetModuleProperties.PortType, string>>();

		// Resources is set even when no resource keys were seen, which gives an empty list rather
		// than null.
		properties.Resources = new ReadOnlyCollection<Pair<AssetModuleProperties.PortType, string>>(resources.Values.Where(p => p != null).ToList());
	    }

            return properties;
        }
    }
}
