// Stands in for the hidden string table of this part, which is not in the commit. Nothing is
// decoded: each call hands back the digits of its argument, so what depends on the real texts
// (the protocol name a recognised device reports, model names, log and error texts) does not give
// the real results.
internal static class ResourceText
{
    public static string bao(int index)
    {
        return index.ToString();
    }
}
