/*
 * Turns either a numeric index or a named key into a port id, with 0 as the fallback.
 */
using Brimeto.GalneNix.GNSS.Core;

internal sealed class VersionSelector
{
    public bool IsNumeric { get; set; }
    public string Key { get; set; }
    public int Index { get; set; }

    public VersionSelector()
    {
        this.IsNumeric = false;
        this.Key = string.Empty;
        this.Index = -1;
    }

    /// <summary>
    /// With IsNumeric set, Index is returned, and the default -1 maps to 0. Otherwise Key is looked
    /// up in ReceiverPortLookup.PortIdsByName, and an empty Key gives 0.
    /// </summary>
    public int Resolve()
    {
        if (IsNumeric) return ResolveIndex();
        return ResolveKey();
    }

    private int ResolveIndex()
    {
        int index = 0;
        if (this.Index != -1)
            index = this.Index;

        return index;
    }

    private int ResolveKey()
    {
        int index = 0;
        if (!string.IsNullOrEmpty(this.Key))
        {
            if (ReceiverPortLookup.PortIdsByName.TryGetValue(this.Key, out index))
            {
                return index;
            }
        }
        return index;
    }
}
