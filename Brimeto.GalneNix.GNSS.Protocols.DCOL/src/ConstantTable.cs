// Stands in for the hidden constant table of this part, which is not in the commit. Nothing is
// decoded: each member hands back a value made from its argument alone (the number itself), so
// what depends on the real values (reply and record IDs, command codes, outgoing frame bytes,
// stage counts and timeouts, scale factors, port tables) does not give the real results.
internal static class ConstantTable
{
    public static int Get(int index)
    {
        return index;
    }

    public static double GetDouble(int index)
    {
        return index;
    }

    public static double GetFactor(int index)
    {
        return index;
    }
}
