using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Brimeto.GalneNix.Connections.Empower
{
    /// <summary>
    /// Builds GNSSModuleProperties only when productshortname is "tsc3" in any case; otherwise the
    /// result is null.
    /// </summary>
    public class GNSSModulePropertiesConverter
    {
	/// <summary>
	/// Converts an enumeration of moduleProperties into a more structured representation of a GNSS module's apis and services
	/// </summary>
	/// <param name="moduleProperties"></param>
	/// <returns></returns>
        public static GNSSModuleProperties Convert(Dictionary<string, string> moduleProperties)
	{
	    GNSSModuleProperties properties = null;
	    List<GNSSModuleProperties.Resource> resources = null;

            // Stays -1 until gnssapicount parses to a positive value, and keys met before that are
            // ignored.
            int count = -1;
	    int index = -1;

	    foreach(var prop in moduleProperties)
	    {
		// Dictionary order decides the outcome: serial id, services and count are dropped if they
		// come before productshortname.
		switch(prop.Key.ToLower())
		{
		    case "productshortname":
			// This value is used to validate the module is a Tsc3 module
			if(string.Compare(prop.Value.ToLower(), "tsc3") != 0)
			    break;

			properties = new GNSSModuleProperties();
			break;

		    // The serial id is stored in ProductShortName; the short name itself only gates
		    // creation.
		    case "productserialid" :
			if(properties != null)
			    properties.ProductShortName = prop.Value;
			break;

		    case "gnssservices" :
			if(properties != null)
			    properties.Capabilities = prop.Value;
			break;
			
		    case "gnssapicount" :
			if(properties != null)
			{
			    int.TryParse(prop.Value, out count);

			    // One Resource slot is created for each API in the count.
			    if(count > 0)
			    {
				resources = new List<GNSSModuleProperties.Resource>(count);
				for(int i = 0; i < count; i++)
				    resources.Add(new GNSSModuleProperties.Resource());
			    }
			}
			break;
		    default :
			// Services
			if(count >= 1)
			    ParseResourceProperty(prop.Key, prop.Value, ref resources, ref index);
		    break;
		}
	    }

	    if(properties != null)
	    {
		// If no positive count was read, resources is null and an empty collection is used.
		properties.Resources = new ReadOnlyCollection<GNSSModuleProperties.Resource>(resources ?? new List<GNSSModuleProperties.Resource>());
	    }

            return properties;
        }

        /// <summary>
        /// Handles keys of six dot-separated parts, "gnssapi.&lt;n&gt;.x.x.&lt;field&gt;.x", with n
        /// starting at 1; parts 2, 3 and 5 are not checked.
        /// </summary>
        private static void ParseResourceProperty(string key, string value, ref List<GNSSModuleProperties.Resource> resources,  ref int index)
        {
	    string[] serviceNames = key.ToLower().Split(new char[] { '.' });

	    if(serviceNames.Length != 6)
		return;

	    if(string.Compare(serviceNames[0], "GNSSAPI", true) != 0)
		return;

	    // A non-numeric number leaves index at 0 from TryParse, so the key is skipped by the check
	    // below.
	    if(int.TryParse(serviceNames[1], out index))
		index = index - 1;

	    if(index < 0)
		return;

	    GNSSModuleProperties.Resource resource = resources[index];

	    switch(serviceNames[4])
	    {
		case "name":
		    resource.Name = value;
		    break;
		// A numeric value sets the connection type; any other value is a location built with the
		// type already set, so the type key must come first.
		case "connection":
		    // Check for custom defined connection values
		    int ct = -1;
		    if(int.TryParse(value, out ct) && ct > -1)
		    {
			// Values past the enum range are cast without a check and then match no case when the
			// location is built.
			resource.Connection = (GNSSModuleProperties.Resource.ConnectionType)ct;
			break;
		    }

		    switch(resource.Connection)
		    {
			case GNSSModuleProperties.Resource.ConnectionType.Internal :
			    resource.Location = new Uri("gnssapi://internal/" + value);
			    break;
			case GNSSModuleProperties.Resource.ConnectionType.Legacy :
			    resource.Location = new Uri("gnssapi://legacy/" + value);
			    break;
		    }

		    break;
		case "availability":
		    int availability = -1;
		    // Negative or non-numeric values leave Availability as before, Unavailable by default.
		    if(int.TryParse(value, out availability) && availability > -1)
			resource.Availability = (GNSSModuleProperties.Resource.AvailabilityType)availability;
		    break;
	    }
        }
    }
}
