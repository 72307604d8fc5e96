/*
 * Holds two static lookups for matching detected device names. One is a sparse array of known
 * names, exposed as Names; the other is an alias dictionary, exposed as Aliases. Both are filled
 * once by the static constructor. TryLookupAlias first looks up the delimited part of the device
 * name directly. Failing that, it uses TryMatchName to find a known name contained anywhere in the
 * device name and looks that name up instead. Both names placed in the array are also alias keys,
 * so this fallback can succeed.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

#region Type

/// <summary>
/// Name and alias tables used to match device names.
/// </summary>
internal static class MessageNameTable
{

    #region Constructors

    static MessageNameTable()
    {
        // Only two slots are filled, so any remaining slots stay null and TryMatchName has to skip
        // them.
        string[] names = new string[ConstantTable.Get(5)];
        names[ConstantTable.Get(1)] = StringTable.GetString2(31809);
        names[ConstantTable.Get(0)] = StringTable.GetString2(31868);
        _names = names;

        // Several keys share the same value, so different raw names resolve to the same alias. A
        // repeated key would make the initializer throw and fail the static constructor.
        _aliasMap = new Dictionary<string, string>
                {
                       { StringTable.GetString2(31867), StringTable.GetString2(31856) },
                       { StringTable.GetString2(31855), StringTable.GetString2(31844) },
                       { StringTable.GetString2(31843), StringTable.GetString2(31768) },
                       { StringTable.GetString2(31756), StringTable.GetString2(31749) },
                       { StringTable.GetString2(31747), StringTable.GetString2(31749) },
                       { StringTable.GetString2(31800), StringTable.GetString2(31793) },
                       { StringTable.GetString2(31787), StringTable.GetString2(31776) },
                       { StringTable.GetString2(32212), StringTable.GetString2(31776) },
                       { StringTable.GetString2(31809), StringTable.GetString2(32205) },
                       { StringTable.GetString2(31868), StringTable.GetString2(32193) },
                };

        // The read-only wrappers share the underlying array and dictionary rather than copying
        // them.
        _keys = new ReadOnlyCollection<string>(_names);
        _dictionary = new ReadOnlyDictionary<string, string>(_aliasMap);
    }

    #endregion Constructors

    /// <summary>
    /// The names.
    /// </summary>
    public static ReadOnlyCollection<string> Names
    {
        get { return _keys; }
    }

    /// <summary>
    /// The aliases.
    /// </summary>
    public static ReadOnlyDictionary<string, string> Aliases
    {
        get { return _dictionary; }
    }

    /// <summary>
    /// Looks up the alias of the part of a device name between the first and the last '%'.
    /// </summary>
    internal static bool TryLookupAlias(string detectedDeviceName, out string result)
    {
        // A null device name throws NullReferenceException at the first IndexOf call.
        result = null;

        int first = detectedDeviceName.IndexOf((char)ConstantTable.Get(37));
        int last = detectedDeviceName.LastIndexOf((char)ConstantTable.Get(37));

        if (first >= 0)
        {
            // The substring starts at the first delimiter's position, so that delimiter is part of
            // the key. Its length comes from the distance to the last delimiter.
            string key = detectedDeviceName.Substring(first, last - first + ConstantTable.Get(0));

            if (_aliasMap.TryGetValue(key, out result))
            {
                return ConstantTable.Get(0) != 0;
            }
        }

        // We try again but we don't make any assumption about where is the initial '%'
        string match = null;
        TryMatchName(detectedDeviceName, out match);

        // The fallback also runs when no delimiter is present. When neither step matches, result
        // stays null and false is returned.
        return match != null && _aliasMap.TryGetValue(match, out result);
    }

    /// <summary>
    /// Finds the first known name contained in a device name.
    /// </summary>
    internal static bool TryMatchName(string detectedDeviceName, out string result)
    {
        result = null;

        string[] names = _names;
        // Entries are scanned in array order, and the first one contained in the device name wins,
        // so order decides between names that both appear.
        for (int index = ConstantTable.Get(1); index < names.Length; index += ConstantTable.Get(0))
        {
            // Null slots are skipped before Contains reads the entry.
            string str = names[index];
            if (str != null && detectedDeviceName.Contains(str))
            {
                result = str;
                return ConstantTable.Get(0) != 0;
            }
        }

        return ConstantTable.Get(1) != 0;
    }

    #region Types

    public static class ModelCodes
    {
        public const string Gsw3Code = "GSW3";
        public const string Gsd4Code = "GSD4";
    }

    public static class MarkerCodes
    {
        public const string Marker8762 = "#8762#";
        public const string Marker8763 = "#8763#";
        public const string Marker8766 = "#8766#";
        public const string Marker9801 = "#9801#";
        public const string Marker9802 = "#9802#";
        public const string Marker9803 = "#9803#";
        public const string Marker9804 = "#9804#";
        public const string Marker9805 = "#9805#";
    }

    #endregion Types

    #region Fields

    private static string[] _names;
    private static Dictionary<string, string> _aliasMap;
    private static ReadOnlyCollection<string> _keys;
    private static ReadOnlyDictionary<string, string> _dictionary;

    #endregion Fields
}
#endregion Type
