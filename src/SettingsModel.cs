using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Settings.json, as Setting.ReadSettingsFile reads it. Enum values are given by name.
/// </summary>
public class Root
{
    public int SpiroVersion { get; set; }
    /// <summary>
    /// File id to path.
    /// </summary>
    public Dictionary<string, string> Files { get; set; }
    public Scripts Scripts { get; set; }
    public Misc Misc { get; set; }
    public Pointers Pointers { get; set; }
    public Write Write { get; set; }
}

public class Scripts
{
    public string ScriptPath { get; set; }
    public bool Original { get; set; }
    public bool New { get; set; }
    public bool Comment { get; set; }
    public bool Proof { get; set; }
    public bool Bytes { get; set; }
    public bool Menu { get; set; }
}

public class Misc
{
    public bool BlankOutTextDataAfterRead { get; set; }
    public byte BlankOutByte { get; set; }
    public bool MultiplePointersReferencingAString { get; set; }
    public bool GetFileToWritePointerFromPointersField { get; set; }
}

public class Pointers
{
    public Dictionary<string, PointerReadWrite> Read { get; set; }
    public Dictionary<string, PointerReadWrite> Write { get; set; }
}

public class Write
{
    public Dictionary<string, WriteableRange> WriteableRange { get; set; }
    public WriteRegion[] WriteRegion { get; set; }
}

public class WriteableRange
{
    public string File { get; set; }
    public long StartAddress { get; set; }
    public long Size { get; set; }
}

/// <summary>
/// The tables whose entries share the named writeable ranges, filled in order.
/// </summary>
public class WriteRegion
{
    public string[] EntryOwners { get; set; }
    public string[] WriteableAddressRanges { get; set; }
}

public class PointerReadWrite
{
    /// <summary>
    /// When set, the file of every format and of the render format.
    /// </summary>
    public string File { get; set; } = "";
    /// <summary>
    /// The code uses the first format.
    /// </summary>
    public List<PointerFormat> PointerFormat { get; set; }
    public RenderFormat RenderFormat { get; set; }

    public PointerReadWrite Clone()
    {
        var clone = (PointerReadWrite)MemberwiseClone();
        clone.PointerFormat = PointerFormat.Select(p => (PointerFormat)p.Clone()).ToList();
        clone.RenderFormat = (RenderFormat)RenderFormat.Clone();
        return clone;
    }
}

public class PointerFormat
{
    public string File { get; set; }
    /// <summary>
    /// The locations of the pointer tables.
    /// </summary>
    public long[] Address { get; set; }
    /// <summary>
    /// Added to a pointer's address when reading, taken off when writing.
    /// </summary>
    public long PcDifference { get; set; }
    public Enums.AddressConversion AddressConversion { get; set; }
    public int EntryNumber { get; set; }
    public Enums.PointerType PointerType { get; set; }
    public int PointerLength { get; set; }
    public int BytesBetween { get; set; }
    public string[] CustomPointerFormat { get; set; }
    public bool StoreOutOfOrderToSaveSpace { get; set; }
    public Enums.PointerGrouping PointerGrouping { get; set; }

    public object Clone() => MemberwiseClone();
}

public class RenderFormat
{
    public string File { get; set; }
    public Enums.DialogueReadType DialogueReadType { get; set; }
    /// <summary>
    /// The texts that end an entry.
    /// </summary>
    public string[] Delimiter { get; set; }
    public Enums.RenderType RenderType { get; set; }
    /// <summary>
    /// The tables that decode an entry.
    /// </summary>
    public Enums.DictionaryTables[] DictionaryInteractions { get; set; }
    public bool IsDictionary { get; set; }
    public string CHRFile { get; set; }
    public string DictionaryFile { get; set; }
    public bool MirrorBlankDictionaryEntries { get; set; }
    public string SquishyTextFile { get; set; }
    public bool SquishyTextFileUseregex { get; set; }
    public int PixelsPerLine { get; set; }
    public Enums.AutoLineBreak AutoLineBreak { get; set; }
    public long FixedSize { get; set; }

    public object Clone() => MemberwiseClone();
}
