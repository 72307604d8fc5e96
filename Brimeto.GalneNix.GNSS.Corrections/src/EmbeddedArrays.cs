// Stands in for the hidden constant table of this part, which is not in the commit. Nothing is
// decoded: each member hands back a value made from its argument alone (the number itself), so
// what depends on the real values (idle timeout, status-line separator, fallback status, default
// latitude/longitude of a source-table entry) does not give the real results.
namespace Brimeto.GalneNix.GNSS.Corrections
{
    internal static class EmbeddedArrays
    {
        public static int GetInt(int index)
        {
            return index;
        }

        public static double GetDouble(int index)
        {
            return index;
        }
    }
}
