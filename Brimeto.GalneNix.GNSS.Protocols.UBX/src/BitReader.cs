// Stands in for the hidden constant table of this part, which is not in the commit. Nothing is
// decoded: each member hands back a value made from its argument alone (the number itself), so
// what depends on the real values (message ids and command codes, field counts and offsets,
// scale factors, capability flags, ports, text separators) does not give the real results.
internal static class BitReader
{
    public static int bas(int index)
    {
        return index;
    }

    public static double bav(int index)
    {
        return index;
    }

    public static float bau(int index)
    {
        return index;
    }
}
