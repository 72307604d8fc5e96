using System;
using System.Collections.Generic;
using Brimeto.GalneNix.Core.Connections;
using Brimeto.GalneNix.Core.Connections.Schemes;
using Brimeto.GalneNix.Connections.Empower;
using Brimeto.Empower.Manager;
using Brimeto.GalneNix.Connections.Schemes;
using Brimeto.GalneNix.Connections.Network;
using Brimeto.Empower.Common;
using Brimeto.GalneNix.Core;

namespace Brimeto.GalneNix.Connections.Empower
{
    /// <summary>
    /// Opens network connections to the internal positioning service of a module in the handheld's
    /// expansion bays, found by serial number, bay index or first available.
    /// </summary>
    public class ModuleManagerConnectionFactory : IConnectionFactory, IConnectionScheme
    {
	#region Private Data
        private static readonly string[] ismdbaschemes = new[] { "ismdba" };
        private static readonly ConnectionScheme scheme;

        /// <summary>
        /// Only bays whose first USB entry reports this vendor id are treated as positioning
        /// modules.
        /// </summary>
        private static readonly uint syscomVendorId = 1443;
        #endregion

	 #region Public Static Properties
        /// <summary>
        /// Retrieves the ismdba connection scheme.
        /// </summary>
        public static ConnectionScheme Scheme { get { return scheme; } }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleManagerConnectionFactory"/> class.
        /// </summary>
        public ModuleManagerConnectionFactory()
            : base()
        {
        }

        /// <summary>
        /// Initializes the <see cref="ModuleManagerConnectionFactory"/> class.
        /// </summary>
        static ModuleManagerConnectionFactory()
        {
            scheme = new ConnectionScheme(ismdbaschemes);
        }
        #endregion

	#region IConnectionFactory
        #region Public Properties
        /// <summary>
        /// Retrieve an enumerable list of supported connection scheme names.
        /// </summary>
        public IEnumerable<string> SupportedSchemes { get { return scheme.SupportedSchemes; } }

        /// <summary>
        /// Retrieves the default connection scheme.
        /// </summary>
        public string DefaultScheme { get { return scheme.DefaultScheme; } }
        #endregion
	
        #region Public Methods
        /// <summary>
        /// Creates a <see cref="IConnection"/> object that represents the specified <see cref="Uri"/> instance.
        /// </summary>
        /// <param name="connectionUri">The connection <see cref="Uri"/> instance.</param>
        /// <returns>A <see cref="IConnection"/> object that represents the specified <see cref="Uri"/> instance.</returns>
        /// <exception cref="UriFormatException">The <see cref="Uri"/> instance does not define a valid connection string.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="connectionUri"/> is null.</exception>
        public IConnection Create(Uri connectionUri)
        {
           return Create(UriParameters.Parse(connectionUri));
        }

        /// <summary>
        /// Creates a <see cref="IConnection"/> object that represents the specified connection parameters.
        /// </summary>
        /// <param name="uriParameters">The connection parameters.</param>
        /// <returns>A <see cref="IConnection"/> object that represents the specified connection parameters.</returns>
        /// <exception cref="UriFormatException">No module was found for the specified connection parameters.</exception>
        public IConnection Create(IDictionary<string, string> uriParameters)
        {
	    #region Variables
	    // GetConnectionUri throws InvalidOperationException when a named module is missing; only
	    // the no-parameter path reaches the UriFormatException below with a null result.
	    uint moduleBayIndex = 0;
	    string serialNumber = String.Empty;

	    Uri connectionUri = GetConnectionUri(uriParameters, out moduleBayIndex, out serialNumber);
	    #endregion

	    if(connectionUri == null)
		throw new UriFormatException(Application.ExceptionModuleNotFoundText);

	    // Return a NetworkConnection objects;
            return new NetworkConnection(connectionUri, true, WinDeskApplication.EmpowerSchemeName);
        }

	/// <summary>
	/// Convert the specified connectionUri to an identifier
	/// </summary>
	/// <param name="connectionUri"></param>
	/// <returns></returns>
	public Uri ToIdentifier(Uri connectionUri)
	{
	    if (!scheme.IsValid(connectionUri))
		throw new UriFormatException(Application.ExceptionInvalidConnectionUriText);

	    return ToIdentifier(UriParameters.Parse(connectionUri));
	}

	/// <summary>
	/// Converts the enumerated dictionary into a connector identifier 
	/// </summary>
	/// <param name="uriParameters"></param>
	/// <returns></returns>
	public Uri ToIdentifier(IDictionary<string, string> uriParameters)
	{
	    #region Variables
	    uint moduleBayIndex = 0;
	    string serialNumber = String.Empty;

	    return GetConnectionUri(uriParameters, out moduleBayIndex, out serialNumber);
	    #endregion
	}

	/// <summary>
	/// Returns the Connection Friendly name. This friendly name ideally support email contact format i.e. "Name <email@domainname.tld>" 
	/// </summary>
	/// <param name="uriParameters"></param>
	/// <returns></returns>
	public string FriendlyName(IDictionary <string, string> uriParameters)
	{
	    #region Variables
	    uint moduleBayIndex = 0;
	    string serialNumber = String.Empty;

	    Uri connectionUri = GetConnectionUri(uriParameters, out moduleBayIndex, out serialNumber);
	    #endregion

	    // Bay index is shown 1-based: bay 0 with serial "A1" gives "<1#A1>". The lookup result is
	    // unused, but it still throws when a named module is missing.
	    return String.Format("<{0}#{1}>", moduleBayIndex + 1, serialNumber);
	}
        #endregion

        #region Private Methods
	/// <summary>
	/// Converts the enumerated dictionary into a connector identifier 
	/// </summary>
	/// <param name="uriParameters"></param>
	/// <returns></returns>
	private Uri GetConnectionUri(IDictionary<string, string> uriParameters, out uint moduleBayIndex, out string serialNumber)
	{
	    #region Variables
	    Uri uri = null;
	    serialNumber = String.Empty;
	    moduleBayIndex = 0;
	    #endregion

	    string path;

	    // Precedence: connection URI (a USB serial number) over bay index over first module found.
	    // Null parameters return null instead of throwing.
	    if(uriParameters != null)
	    {
		if(uriParameters.ContainsKey(WinDeskApplication.EmpowerPropertyModuleConnectionUri))
		{
		    path = uriParameters[WinDeskApplication.EmpowerPropertyModuleConnectionUri];
		    serialNumber = path;
		    uri = FindModuleByNetPath(path, out moduleBayIndex);

		    if(uri == null)
		    {
			throw new InvalidOperationException(Application.ExceptionModuleNotFoundText);
		    }
		}
		else if(uriParameters.ContainsKey(WinDeskApplication.EmpowerPropertyModuleIndex))
		{
		    string value = uriParameters[WinDeskApplication.EmpowerPropertyModuleIndex];

                    if(uint.TryParse(value, out moduleBayIndex))
		    {
			uri = FindModuleByIndex(moduleBayIndex, out serialNumber);

			if(uri == null)
			{
			    throw new InvalidOperationException(Application.ExceptionModuleNotFoundText);
			}
		    }
		    else
		    {
			throw new InvalidOperationException(Application.ExceptionInvalidConnectionUriText);
		    }
		}
		else
		{
		    // Just use the first module found.
		    uri = FindModule(out moduleBayIndex, out serialNumber);

		    if(uri == null)
			throw new InvalidOperationException(Application.ExceptionModuleNotFoundText);
		}
	    }
	    else
	    {
		// Just use the first module found.
		uri = FindModule(out moduleBayIndex, out serialNumber);
	    }

	    return uri;
	}
	
	/// <summary>
	/// Search for a module based on its NetPath and return the Uri of the first instance of a module if foudn. Otherwise, return null.
	/// </summary>
        private Uri FindModuleByNetPath(string netpath, out uint moduleBayIndex)
	{
	    #region Variables
	    moduleBayIndex = 0;
	    #endregion

	    Uri uri = null;

            try
            {
                var manager = ModuleManager.Instance;
                if(manager != null)
                {
		    IModuleStatus module = null;
                    Dictionary<string, string> moduleProperties;

		    // Each bay is looked up in turn and the first serial match wins; the comparison
		    // ignores case.
		    for(uint bayIndex = 0; bayIndex < manager.ModuleBayCount; ++bayIndex)
                    {
                        module = manager.GetModuleStatus(bayIndex);
                        moduleProperties = manager.GetProperties(bayIndex);

			// A bay with no USB details is skipped, as is a module of another vendor.
			if(module.UsbDetails != null && module.UsbDetails.Count > 0)
			{
			    if(module.UsbDetails[0].VendorID == syscomVendorId)
			    {
				// A matching module whose properties give no internal address still ends the
				// search, returning null.
				if(string.Compare(netpath, module.UsbDetails[0].SerialNumber, true) == 0)
				{
				    uri = ParseConnectionUri(moduleProperties);
				    moduleBayIndex = module.ModuleBayIndex;
				    break;
				}
			    }
			}
                    }
                }
            }
            catch(Exception exception)
            {
                Log.Instance(this).Error(exception.Message, exception);
            }

	    return uri;
	}

	/// <summary>
	/// Search for a module based on its module bay index and return the Uri of the module if found. Otherwise, return null.
	/// </summary>
	private Uri FindModuleByIndex(uint moduleBayIndex, out string serialNumber)
	{
	    serialNumber = String.Empty;
	    Uri uri = null;

	    try
	    {
		var manager = ModuleManager.Instance;
		if(manager != null)
		{
		    // An index past the last bay returns null instead of asking the manager.
		    if(moduleBayIndex >= manager.ModuleBayCount)
			return null;
			
		    var module = manager.GetModuleStatus(moduleBayIndex);
		    var moduleProperties = manager.GetProperties(moduleBayIndex);

		    if(module.UsbDetails == null || module.UsbDetails.Count == 0)
			return null;

		    if(module.UsbDetails[0].VendorID != syscomVendorId)
			return null;

		    uri = ParseConnectionUri(moduleProperties);
		    serialNumber = module.UsbDetails[0].SerialNumber;
		}
	    }
	    catch(Exception exception)
	    {
		Log.Instance(this).Error(exception.Message, exception);
	    }

	    return uri;
	}
	
	/// <summary>
	/// Find the first avialable module, and return it's unique Uri, if found. Otherwise, null.
	/// </summary>
	private Uri FindModule(out uint moduleBayIndex, out string serialNumber)
	{
	    #region Variables
	    serialNumber = string.Empty;
	    moduleBayIndex = 0;
	    Uri uri = null;
	    #endregion

	    try
	    {
		var manager = ModuleManager.Instance;
		if(manager != null)
		{
		    IModuleStatus module = null;
		    Dictionary<string, string> moduleProperties = null;
		    
		    for(uint bayIndex = 0; bayIndex < manager.ModuleBayCount; ++bayIndex)
		    {
			module = manager.GetModuleStatus(bayIndex);
			moduleProperties = manager.GetProperties(bayIndex);

			// A matching module whose properties give no address still stops the search, so later
			// bays are not tried.
			if(module.UsbDetails != null && module.UsbDetails.Count != 0)
			{
			    if(module.UsbDetails[0].VendorID == syscomVendorId)
			    {
				uri = ParseConnectionUri(moduleProperties);
				moduleBayIndex = module.ModuleBayIndex;
				serialNumber = module.UsbDetails[0].SerialNumber;
				break;
			    }
			}
		    }
		}
	    }
	    catch(Exception exception)
	    {
		Log.Instance(this).Error(exception.Message, exception);
	    }

	    return uri;
	}

	/// <summary>
	/// Convert the Module moduleProperieties to a more useful object model, then retrieve a unique "internal" Connection Uri object of the Module
	/// </summary>
	/// <param name="moduleProperties"></param>
	/// <returns></returns>
	private Uri ParseConnectionUri(Dictionary<string, string> moduleProperties)
	{
	    var properties = GNSSModulePropertiesConverter.Convert(moduleProperties);

	    if(properties == null)
		return null;

	    Uri uri = null;

	    foreach(var resource in properties.Resources)
	    {
		switch(resource.Connection)
		{
		    case GNSSModuleProperties.Resource.ConnectionType.Internal :
			uri = resource.Location;
			break;
		    case GNSSModuleProperties.Resource.ConnectionType.Legacy :
			// Legacy resources are never used as the connection address.
			continue;
		}
	    }

	    return uri;
	}
	#endregion
        #endregion
    }
}
