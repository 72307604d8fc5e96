using System.Globalization;

// Stands in for the hidden string table of this part, which is not in the commit. Nothing is
// decoded: each call hands back the digits of its argument, so protocol and chipset names, port
// and product names, log texts and messages are not the real ones.
internal static class StringTable
{
    public static string GetString2(int index)
    {
        return index.ToString(CultureInfo.InvariantCulture);
    }
}
