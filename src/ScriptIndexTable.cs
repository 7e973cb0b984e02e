using System.Collections.Generic;

/// <summary>
/// The script file: tables by name, their pointer tables by location, and the entries by number.
/// </summary>
public class ScriptIndexTable
{
    public Dictionary<string, Entry> IndexTable { get; set; } = new Dictionary<string, Entry>();

    public class Entry
    {
        public Dictionary<long, PointerTable> PointerTable { get; set; } = new Dictionary<long, PointerTable>();
    }

    public class PointerTable
    {
        public Dictionary<int, PointerTableEntry> PointerTableEntry { get; set; } = new Dictionary<int, PointerTableEntry>();
    }

    public class PointerTableEntry
    {
        public string PointerLocation { get; set; }
        public string TextLocation { get; set; }
        public string ByteLength { get; set; }
        public SamePointerAs SamePointerAs { get; set; }
        public Dictionary<Enums.ScriptTypes, List<string>> Text { get; set; } = new Dictionary<Enums.ScriptTypes, List<string>>();
    }
}
