/*
 * Plain data holders for loaded decoding tables. Dictionaries bundles one CHR/dictionary pair's
 * key tables, control codes and text-grouped index. DictEntry groups entries that share a first
 * decoded value, CharEntry pairs bytes with their text, and ControlCodeEntry gives a control
 * code's text and its argument byte count.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("TestSpiro")]
public class Dictionaries
{
    /// <summary>
    /// Position in DictUnsortByKey that MyDictionary.AddValueToDictionary fills next; it advances
    /// by one per added value.
    /// </summary>
    public int UnsortedIndex { get; set; }
    public int BiggestDictionaryKeyArraySize { get; set; }
    public SortedDictionary<byte[], byte[]> DictSortByKey { get; set; }
    public Dictionary<byte[], byte[]> DictUnsortByKey { get; set; }
    public SortedDictionary<byte[], ControlCodeEntry> DictControlcode { get; set; }
    public SortedDictionary<string, DictEntry> DictSortedByString { get; set; }
}
public class DictEntry
{
    /// <summary>
    /// Longest string length among the entries of this group.
    /// </summary>
    public int MaxNumberOfCharacters { get; set; }
    public Dictionary<byte[], CharEntry> ByKey;
    public Dictionary<string, byte[]> ByString;

    public DictEntry()
    {
        ByKey = new Dictionary<byte[], CharEntry>();
        ByString = new Dictionary<string, byte[]>();
        MaxNumberOfCharacters = 0;
    }
}
public class CharEntry
{
    [System.Diagnostics.DebuggerDisplay("{StringVal}")]
    public byte[] ByteVal { get; set; }
    public string StringVal { get; set; }
    public CharEntry(byte[] ByteVal, string StringVal)
    {
        this.ByteVal = ByteVal;
        this.StringVal = StringVal;
    }
}
public class ControlCodeEntry
{
    public string StringRepresentation { get; set; }
    public int CodeArgumentLength { get; set; }
    public ControlCodeEntry(string StringRepresentation, int CodeArgumentLength)
    {
        this.StringRepresentation = StringRepresentation;
        this.CodeArgumentLength = CodeArgumentLength;
    }
}
