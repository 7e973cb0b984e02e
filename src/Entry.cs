/// <summary>
/// The dump's record of one pointer: where it is, where it points and the length it gives.
/// </summary>
public class Entry
{
    public long MasterPointerLocations { get; set; }
    public long MasterPointerAddresses { get; set; }
    public long MasterLength { get; set; }
}

/// <summary>
/// Names the entry that owns a text that several pointers share.
/// </summary>
public class SamePointerAs
{
    public string IndexTable { get; set; }
    public long PointerTableLocation { get; set; }
    public int EntryNo { get; set; }

    public SamePointerAs(string indexTable, long pointerTableLocation, int entryNo)
    {
        IndexTable = indexTable;
        PointerTableLocation = pointerTableLocation;
        EntryNo = entryNo;
    }

    public bool Equals(string indexTable, long pointerTableLocation, int entryNo)
    {
        return IndexTable == indexTable && PointerTableLocation == pointerTableLocation && EntryNo == entryNo;
    }
}
