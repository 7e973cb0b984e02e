using System.Collections.Generic;

/// <summary>
/// One loaded CHR table; MyDictionary keys these by the resolved table path.
/// </summary>
public class CHR
{
    public SortedDictionary<byte[], string> ByKey;
    public SortedDictionary<string, byte[]> ByString;
    public int BiggestCHRKeyArraySize { get; set; }
    /// <summary>
    /// Keys grouped by their decoded text.
    /// </summary>
    public SortedDictionary<string, DictEntry> DictSortedByString { get; set; }
}
