using System.Collections.Generic;

public class ScriptDataStruct
{
    /** List of pointers and the script is uses. Includes strings. 
     * Key = Index/OffsetPointer in Dec, Value = string entry in Dictionary (contains displayString, index, and size).
     **/
    public SortedDictionary<string, IndexTable> IndexTables { get; set; }
    /// <summary>
    /// Tables are keyed by name and ordered by string comparison.
    /// </summary>
    public ScriptDataStruct()
    {
        this.IndexTables = new SortedDictionary<string, IndexTable>();
    }

    public class IndexTable
    {
        // (Decimal Address, Decimal Pointing To), Entry
        public SortedDictionary<(long, long), Entry> Entries;
        public IndexTable()
        {
            Entries = new SortedDictionary<(long, long), Entry>();
        }
    }
    public class Entry
    {
        public byte[] ScriptData { get; set; }
        /// <summary>
        /// Length of the shared script data when this entry points to the same data as another.
        /// </summary>
        public int MasterScriptLength { get; set; }
        public SamePointerAs SamePointerAs { get; set; }
        public Entry()
        {
            ScriptData = new byte[0];
        }
    }
}
