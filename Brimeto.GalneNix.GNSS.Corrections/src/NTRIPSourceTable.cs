/*
 * Exposes a caller's list of source-table entries as a read-only view, which still reflects later
 * changes to that list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Brimeto.GalneNix.GNSS.Corrections
{
    public class NTRIPSourceTable
    {
        public ReadOnlyCollection<NTRIPSourceTableEntry> Entries { get; private set; }

        public NTRIPSourceTable(List<NTRIPSourceTableEntry> entries)
        {
            Entries = new ReadOnlyCollection<NTRIPSourceTableEntry>(entries);
        }
    }
}
