/*
 * Converts between game ROM text and an editable JSON script. DumpScript follows the pointer
 * tables listed in the settings' Read table, decodes each entry and saves a ScriptIndexTable file.
 * WriteScriptToROM takes that file back, encodes each entry's New text, packs the bytes into the
 * writeable ranges of each WriteRegion, builds matching pointers and writes the changed ROM files.
 * Both methods work through static state: Setting.settings, ROM.CURRENT_ROM with ROM.DATA and
 * ROM.ALL, and the Global.Verbose and Global.Debug flags. The constructor must run first, because
 * every relative path depends on the working directory it sets. A SamePointerAs link recorded
 * while dumping makes writing reuse another entry's bytes and pointer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

public class MainManager
{
    /// <summary>
    /// Relative path, so it resolves against the working directory that the constructor sets.
    /// </summary>
    private readonly string settingsFilePath = "Settings.json";

    /// <summary>
    /// Sets the process-wide current directory to the project folder before reading settings, so
    /// "Settings.json" and any relative paths inside the settings resolve there. Both public
    /// methods read the settings file again, so edits made after construction are picked up on each
    /// call.
    /// </summary>
    public MainManager(string projectFolder)
    {
        Directory.SetCurrentDirectory(projectFolder);
        Setting.ReadSettingsFile(settingsFilePath);
    }

    #region Write
    /// <summary>
    /// Runs in three passes. The first builds an empty ScriptDataStruct that mirrors the script's
    /// keys. The second encodes each entry into bytes. The third places those bytes into writeable
    /// ranges and records a pointer for each entry. The ranges are then padded with 0xFF and copied
    /// into the ROM data, and every ROM touched is saved over its file path from
    /// Setting.settings.Files.
    /// </summary>
    public void WriteScriptToROM()
    {
        // Collects the ROM names that received pointer or text bytes. Only these are written back
        // to disk at the end.
        var modifiedRomFiles = new List<string>();
        // Loads the ROMs before any ROM.CURRENT_ROM selection below. Pointer and text bytes are
        // copied into ROM.DATA after a ROM is selected, and the last loop of the method saves
        // ROM.ALL entries by name.
        ROM.ReadRoms();

        //Create pointer bytes
        var pointerManager = new PointerManager();

        var textParsingManager = new TextParsing();

        var scriptDataStructure = new ScriptDataStruct();

        Setting.ReadSettingsFile(settingsFilePath);
        // The script path comes from the settings just re-read, so the JSON loaded is the one
        // named by the current Settings.json.
        var script = JsonConvert.DeserializeObject<ScriptIndexTable>(File.ReadAllText(Setting.settings.Scripts.ScriptPath));

        if (Global.Verbose) {  Console.WriteLine("Compressing text data."); }
        var stopwatch = Stopwatch.StartNew();
        var widthCalc = new WidthCalc();

        // totalBytes sums encoded byte counts. totalChars sums the length of the raw New text.
        // Both are only reported in verbose mode.
        int totalBytes = 0, totalChars = 0;
        string currentCHRFile = "";

        // Validation pass: every index table in the script must have a Write entry, and every
        // entry number must fall inside the declared table size. The skeleton it builds lets the
        // encoding pass look up any entry by (index table, pointer table address, entry number),
        // including entries in other index tables.
        foreach (var indIt in script.IndexTable)

        {
            if (!Setting.settings.Pointers.Write.ContainsKey(indIt.Key))
            {
                throw new KeyNotFoundException("Key doesn't exist in settings file but is referenced in the setting file's Write table: " + indIt.Key);
            }
            scriptDataStructure.IndexTables.Add(indIt.Key, new ScriptDataStruct.IndexTable());
            foreach (var pTable in indIt.Value.PointerTable)
            {
                foreach (var entry in pTable.Value.PointerTableEntry)
                {
                    var entryNo = entry.Key;
                    // Only the first PointerFormat is consulted. With EntryNumber 0x40, keys 0 to
                    // 0x3F are accepted and key 0x40 throws.
                    if (entryNo >= Setting.settings.Pointers.Write[indIt.Key].PointerFormat[0].EntryNumber)
                    {
                        throw new IndexOutOfRangeException(
                            $"Line key {entryNo} out of range. " +
                            $"Must be less than {Setting.settings.Pointers.Write[indIt.Key].PointerFormat[0].EntryNumber}. " +
                            $"Entry owner: {indIt.Key}; Address: {MyMath.DecToHex(pTable.Key, Prefix.X, 2)}");
                    }
                    // Each entry is keyed by the tuple (pointer table address, entry number). The
                    // same tuple is used when pointers are placed later.
                    scriptDataStructure.IndexTables[indIt.Key].Entries.Add((pTable.Key, entry.Key), new ScriptDataStruct.Entry());
                    // Copies the shared-string link now, so the placement pass knows which entries
                    // get no bytes of their own.
                    scriptDataStructure.IndexTables[indIt.Key].Entries[(pTable.Key, entry.Key)].SamePointerAs = entry.Value.SamePointerAs;
                }
            }
        }

        // Encoding pass. It runs once per index table, in the script's order. Font, dictionary and
        // line-width data are loaded per table before that table's entries are encoded.
        foreach (var indIt in script.IndexTable)
        {
            Console.WriteLine($"Encoding indextable: {indIt.Key}");

            var chr = Setting.settings.Pointers.Write[indIt.Key].RenderFormat.CHRFile;
            var dictionary = Setting.settings.Pointers.Write[indIt.Key].RenderFormat.DictionaryFile;
            var pixelsPerLine = Setting.settings.Pointers.Write[indIt.Key].RenderFormat.PixelsPerLine;
            bool isDictionary = Setting.settings.Pointers.Write[indIt.Key].RenderFormat.IsDictionary;
            if (!string.IsNullOrEmpty(chr))
            {
                // currentCHRFile tracks which CHR name was last handled. LoadCHR for the width
                // calculator runs only when that name changes and the table uses automatic line
                // breaks.
                if ($"{chr} - New.tbl" != currentCHRFile)
                {
                    currentCHRFile = chr;
                    if (Setting.settings.Pointers.Write[indIt.Key].RenderFormat.AutoLineBreak != Enums.AutoLineBreak.None)
                    {
                        widthCalc.LoadCHR(chr);
                    }
                }
            }
            // Passes false as the first argument, where DumpScript passes true. The table files
            // are loaded again for every index table, even when they are the same as the previous
            // one.
            textParsingManager.LoadNewTableFiles(false, currentCHRFile, Setting.settings.Pointers.Write[indIt.Key].RenderFormat.DictionaryFile,
                Setting.settings.Pointers.Write[indIt.Key].RenderFormat.MirrorBlankDictionaryEntries, Setting.settings.Pointers.Write[indIt.Key]);
            if (isDictionary)
            {
                // Dictionary tables load a width template here. Their entry widths are added one
                // by one below, instead of having line breaks inserted.
                widthCalc.LoadDictionaryTemplate(dictionary);
            }

            //Go through every pointer table
            foreach (var pointerTable in indIt.Value.PointerTable)
            {

                //Go through every entry
                foreach (var entry in pointerTable.Value.PointerTableEntry)
                {
                    if (Global.Debug)
                    {
                        Console.Out.WriteLine($"Pointer Table: {MyMath.DecToHex(pointerTable.Key, Prefix.X, 2)}; Line number: {entry.Key}; ");
                    }

                    // Copies whatever ScriptData the referenced entry already holds. The
                    // referenced entry therefore has to be encoded earlier in this loop's order.
                    // If it is not, the copy is still null.
                    if (Setting.settings.Misc.MultiplePointersReferencingAString && entry.Value.SamePointerAs != null)
                    {
                        scriptDataStructure.IndexTables[indIt.Key].Entries[(pointerTable.Key, entry.Key)].ScriptData =
                            scriptDataStructure.IndexTables[entry.Value.SamePointerAs.IndexTable].Entries[
                                (entry.Value.SamePointerAs.PointerTableLocation, entry.Value.SamePointerAs.EntryNo)].ScriptData;
                    }
                    else
                    {
                        // Encodes the first string of the New script type. The Original text
                        // stored in the JSON is not used when writing.
                        var textToEncode = entry.Value.Text[Enums.ScriptTypes.New][0];

                        //Add SquishyText here to the new script only if the key exists
                        if (!string.IsNullOrEmpty(Setting.settings.Pointers.Write[indIt.Key].RenderFormat.SquishyTextFile))
                        {
                            // Each entry builds and reads the squishy-text table afresh from
                            // "<name> - New.tbl". DumpScript uses "<name> - Original.tbl" for the
                            // reverse step.
                            var squishyText = new SquishyText($"{Setting.settings.Pointers.Write[indIt.Key].RenderFormat.SquishyTextFile} - New.tbl",
                                Setting.settings.Pointers.Write[indIt.Key].RenderFormat.SquishyTextFileUseregex);
                            squishyText.ReadSquishyTextFile();
                            // Squishy-text substitution happens before line breaking, so widths
                            // are measured on the substituted text.
                            textToEncode = squishyText.AddSquishyText(textToEncode);

                        }

                        // The AutoLineBreak mode picks the width routine. Three modes share
                        // TokimekiMihoTransAddLineBreaks and differ only in the two boolean flags
                        // passed. An unknown mode throws.
                        if (!isDictionary)
                        {
                            switch (Setting.settings.Pointers.Write[indIt.Key].RenderFormat.AutoLineBreak)
                            {
                                case Enums.AutoLineBreak.None:
                                    break;
                                case Enums.AutoLineBreak.MetalSladerGlory:
                                    textToEncode = widthCalc.MetalSladerTransAddLineBreaks(entry.Key, textToEncode, pixelsPerLine, textParsingManager.Chara, false);
                                    break;
                                case Enums.AutoLineBreak.TokimekiMiho:
                                    textToEncode = widthCalc.TokimekiMihoTransAddLineBreaks(entry.Key, textToEncode, pixelsPerLine, textParsingManager.Chara, true, true);
                                    break;
                                case Enums.AutoLineBreak.TokimekiMihoMessage:
                                    textToEncode = widthCalc.TokimekiMihoTransAddLineBreaks(entry.Key, textToEncode, pixelsPerLine, textParsingManager.Chara, false, false);
                                    break;
                                case Enums.AutoLineBreak.MoonPrincess:
                                    textToEncode = widthCalc.TokimekiMihoTransAddLineBreaks(entry.Key, textToEncode, pixelsPerLine, textParsingManager.Chara, true, false);
                                    break;
                                default:
                                    throw new Exception($"Auto line break. Invalid id: {Setting.settings.Pointers.Write[indIt.Key].RenderFormat.AutoLineBreak}");
                            }
                        }


                        List<byte> scriptHex;
                        // Dictionary, NoDictionaryMetalSladerNameCard and
                        // KaettekitaMarioBrothersNagatanienWorldIntermission all go through the
                        // same dictionary encoder. Only MarioPicrossSNES and TensaiBakabon have
                        // their own. Any other render type throws.
                        switch (Setting.settings.Pointers.Write[indIt.Key].RenderFormat.RenderType)
                        {
                            case Enums.RenderType.Dictionary:
                            case Enums.RenderType.NoDictionaryMetalSladerNameCard:
                            case Enums.RenderType.KaettekitaMarioBrothersNagatanienWorldIntermission:
                                scriptHex = textParsingManager.ConvertScriptToHexWithDictionary(textToEncode, entry.Key, Setting.settings.Pointers.Write[indIt.Key], pointerTable.Key);
                                break;
                            case Enums.RenderType.MarioPicrossSNES:
                                scriptHex = textParsingManager.ConvertScriptToHexMarioPicrossSNES(textToEncode, entry.Key, Setting.settings.Pointers.Write[indIt.Key], pointerTable.Key);
                                break;
                            case Enums.RenderType.TensaiBakabon:
                                scriptHex = textParsingManager.ConvertScriptToHexTensaiBakabon(textToEncode, entry.Key, Setting.settings.Pointers.Write[indIt.Key], pointerTable.Key);
                                break;
                            default:
                                throw new Exception($"Invalid render type: {Setting.settings.Pointers.Write[indIt.Key].RenderFormat.RenderType}");
                        }

                        // Stores the bytes that the placement pass will copy into a writeable
                        // range.
                        scriptDataStructure.IndexTables[indIt.Key].Entries[(pointerTable.Key, entry.Key)].ScriptData = scriptHex.ToArray();
                        

             

                        // For dictionary tables with automatic line breaks, the width is computed
                        // from the untouched New text, not from textToEncode after squishy-text
                        // substitution.
                        if (isDictionary && Setting.settings.Pointers.Write[indIt.Key].RenderFormat.AutoLineBreak != Enums.AutoLineBreak.None)
                        {
                            widthCalc.AddDictionaryEntryLength(entry.Value.Text[Enums.ScriptTypes.New][0], textParsingManager.Chara);

                        }

                        totalBytes += scriptHex.Count;
                        totalChars += entry.Value.Text[Enums.ScriptTypes.New][0].Length;
                        if (isDictionary)
                        {
                            // Each encoded entry is added to the text parser's dictionary right
                            // after encoding, in encoding order.
                            textParsingManager.AddValueToDictionary(scriptHex.ToArray());
                        }
                    }
                }
            }
        }

        stopwatch.Stop();
        if (Global.Verbose)
        {
            // Integer division, so the time shows in whole seconds with the remainder dropped. For
            // example, 1999 ms prints as 1.
            Console.WriteLine($"Compressed text to bytes in: {stopwatch.ElapsedMilliseconds / 1000} second(s).");
            Console.WriteLine("Compressed script size: " + MyMath.DecToHex(totalBytes, Prefix.X, 2) + " bytes.");
            Console.WriteLine("Uncompressed script size: " + MyMath.DecToHex(totalChars, Prefix.X, 2) + " characters.");

        }


        // For each Write key and each pointer table address, this holds an object array with
        // EntryNumber slots. A slot holds either a finished pointer byte array or a long address
        // that is turned into bytes later. Slots left null are rejected when pointers are written.
        var pointerArrangedData =
            new Dictionary<string, Dictionary<long, object[]>>(); //Address is 4 bytes, but we need to use a int instead of a byte[] for metal slader. We'll create a byte[] later.
        // Holds one growing byte list per writeable range name. Bytes are appended in placement
        // order. The list's length is both the next free offset inside the range and the amount of
        // space already used.
        var entryArrangedData = new Dictionary<string, List<byte>>();
        foreach (var name in Setting.settings.Pointers.Write.Keys)
        {
            //Set pointers to byte[] null. This will later be assigned a value.
            pointerArrangedData.Add(name, new Dictionary<long, object[]>());
            foreach (var pointerTableLocation in Setting.settings.Pointers.Write[name].PointerFormat[0].Address)
            {
                pointerArrangedData[name].Add(pointerTableLocation, new object[Setting.settings.Pointers.Write[name].PointerFormat[0].EntryNumber]);
            }
        }

        foreach (var name in Setting.settings.Write.WriteableRange.Keys)
        {
            entryArrangedData.Add(name, new List<byte>());
        }

        if (Global.Verbose)
        {
            Console.WriteLine("Creating addresses and arranged data.");
        }
        stopwatch = Stopwatch.StartNew();
        // Placement pass. Each WriteRegion lists entry owners and an ordered set of writeable
        // ranges. Every owner's lines are placed into the first range with room. Afterwards the
        // region's pointers are written into ROM.DATA.
        foreach (var writeRegion in Setting.settings.Write.WriteRegion)
        {
            // dataType is overwritten by each line placed with its own bytes. The pointer-writing
            // loop after placement uses the last value for every entry owner of this region.
            var dataType = Enums.E_DataType.NoDataTpye; //Will be set to an integer for metal slader only. Do not remove.

            // In simple mode the range index only moves forward. It is shared by all owners of the
            // region, so a later owner starts in the range where the previous one stopped.
            int writeableAddressRangeIndex = 0;

            foreach (var entryOwner in writeRegion.EntryOwners)
            {
                if (!Setting.settings.Pointers.Write.ContainsKey(entryOwner))
                {
                    throw new Exception("Invalid WriteRegion entry owner: " + entryOwner);
                }

                //lineKvpStack represents each entry in decending order by their length.
                Stack<KeyValuePair<(long pointerTableOffset, int pointerTableEntry), byte[]>> lineKvpStack = new Stack<KeyValuePair<(long pointerTableOffset, int pointerTableEntry), byte[]>>();
                bool storeOutOfOrderToSaveSpace = Setting.settings.Pointers.Write[entryOwner].PointerFormat[0].StoreOutOfOrderToSaveSpace;

                if (!scriptDataStructure.IndexTables.ContainsKey(entryOwner))
                {
                    throw new Exception("The translated script doesn't contain the entry owner \"" + entryOwner + "\"");
                }

                Console.WriteLine("Writing entry owner: " + entryOwner + ".");
                // Space-saving mode orders lines by byte length, and each line searches the ranges
                // from the first one again. A short line can then fill a gap left in an earlier
                // range.
                if (storeOutOfOrderToSaveSpace)
                {
                    if (Global.Debug)
                    {
                        Console.WriteLine("Space saving mode activated.");
                        Console.WriteLine("Lines will be written out of order from biggest to smallest.");
                    }
                    //In order of entry size(big->small). Multiple entries can have the same lenth
                    SortedList<int, KeyValuePair<(long pointerTableOffset, int pointerTableEntry), byte[]>> sameSizeLines =
                        new SortedList<int, KeyValuePair<(long pointerTableOffset, int pointerTableEntry), byte[]>>(new DuplicateKeyComparer<int>());

                    foreach (var entry in scriptDataStructure.IndexTables[entryOwner].Entries)
                    {
                        // The DuplicateKeyComparer lets several entries of equal length sit under
                        // the same key in the SortedList. A plain SortedList would reject the
                        // second one.
                        sameSizeLines.Add(entry.Value.ScriptData.Length, new KeyValuePair<(long pointerTableOffset, int pointerTableEntry), byte[]>((entry.Key.Item1, (int)entry.Key.Item2),
                            entry.Value.ScriptData));
                    }

                    // Pushing walks the list in the comparer's order, so the stack pops the
                    // last-sorted entry first.
                    foreach (var entries in sameSizeLines)
                    {
                        lineKvpStack.Push(entries.Value);
                    }
                }
                else //Simple mode. Everything is written in order.
                {
                    // Reversing before pushing makes the pops follow the Entries collection's own
                    // enumeration order.
                    var entriesInReverse = scriptDataStructure.IndexTables[entryOwner].Entries.ToList();
                    entriesInReverse.Reverse();
                    foreach (var entry in entriesInReverse)
                    {
                        lineKvpStack.Push(new KeyValuePair<(long pointerTableOffset, int pointerTableEntry), byte[]>((entry.Key.Item1, (int)entry.Key.Item2), entry.Value.ScriptData));
                    }
                }

                while (lineKvpStack.Count != 0)
                {
                    var currentLine = lineKvpStack.Pop();
                    var pointerTableOffset = currentLine.Key.Item1;
                    var entryNo = currentLine.Key.Item2;

                    //Because of how these pointers are generated, it's more efficient to check here than later
                    if (entryNo >= pointerArrangedData[entryOwner][pointerTableOffset].Length)
                    {
                        throw new IndexOutOfRangeException(
                            $"Line key {entryNo} out of range. " +
                            $"Must be less than {pointerArrangedData[entryOwner][pointerTableOffset].Length}. " +
                            $"Entry owner: {entryOwner}; Address: {MyMath.DecToHex(pointerTableOffset, Prefix.X, 2)}");
                    }

                    if (Global.Debug)
                    {
                        Console.WriteLine($"Pointer Address: {MyMath.DecToHex(pointerTableOffset, Prefix.X, 2)}; Line number: {entryNo}; ");
                    }

                    var scriptData = currentLine.Value;

                    //Because of how these pointers are generated, it's more efficient to write below after this space-saving test. 
                    if (storeOutOfOrderToSaveSpace)
                    {
                        // Resetting to the first range for each line is what allows earlier ranges
                        // to be refilled in space-saving mode.
                        writeableAddressRangeIndex = 0;
                    }

                    int scriptLength;
                    string writeableRange;
                    int entryDataCountForCurrentFile;
                    long available;
                    while (true)
                    {
                        // A null ScriptData counts as zero bytes when measuring free space.
                        scriptLength = scriptData == null
                            ? 0
                            : scriptData.Length;
                        writeableRange = writeRegion.WriteableAddressRanges[writeableAddressRangeIndex];
                        if (!entryArrangedData.ContainsKey(writeableRange))
                        {
                            throw new Exception("Invalid WriteableAddressRange: " + writeableRange);
                        }

                        entryDataCountForCurrentFile = entryArrangedData[writeableRange].Count;
                        // The free space is the range size minus the bytes already placed, minus
                        // this line. For example, with a size of 0x100, 0xF0 bytes already placed
                        // and a 0x20-byte line, the result is -0x10, so the loop moves to the next
                        // range.
                        long freeSpaceInCurrentFile = Setting.settings.Write.WriteableRange[writeRegion.WriteableAddressRanges[writeableAddressRangeIndex]].Size -
                                                      scriptLength - entryDataCountForCurrentFile;

                        if (freeSpaceInCurrentFile >= 0)
                        {
                            break;
                        }

                        if ((!storeOutOfOrderToSaveSpace && Global.Verbose) || (storeOutOfOrderToSaveSpace && Global.Debug))
                        {
                            Console.WriteLine($"Writable region name: {writeableAddressRangeIndex}");
                            Console.WriteLine("Free space in region: " + MyMath.DecToHex(freeSpaceInCurrentFile + scriptLength, Prefix.X, 2));
                        }

                        //Move to the next region
                        if (++writeableAddressRangeIndex >= writeRegion.WriteableAddressRanges.Length)
                        {
                            //We've overflown
                            available = Setting.settings.Write.WriteableRange[writeRegion.WriteableAddressRanges[writeableAddressRangeIndex - 1]].Size -
                                        entryArrangedData[writeRegion.WriteableAddressRanges[writeableAddressRangeIndex - 1]].Count;

                            // The +1 counts the current line, which was already popped off the
                            // stack.
                            var linesLeft = lineKvpStack.Count + 1;
                            long lengthOfUninserted = 0;
                            lengthOfUninserted += currentLine.Value.Length;
                            while (lineKvpStack.Count != 0)
                            {
                                lengthOfUninserted += lineKvpStack.Pop().Value.Length;
                            }
                            throw new Exception($"Not enough space.\n" +
                                                $"Entry owner name:        {entryOwner}\n" +
                                                $"Line number:             {entryNo}/{scriptDataStructure.IndexTables[entryOwner].Entries.Count - 1}\n" +
                                                $"Lines left:              {linesLeft}\n" +
                                                $"Write subregion Size:    0x{Setting.settings.Write.WriteableRange[writeRegion.WriteableAddressRanges[writeableAddressRangeIndex - 1]].Size:X4} bytes\n" +
                                                $"Size of uninserted data: 0x{lengthOfUninserted:X4} bytes\n" +
                                                $"Free space in region:    0x{available:X4} bytes\n" +
                                                $"Space overflow:          0x{lengthOfUninserted - available:X4} bytes\n");
                        }

                        // When the logging flag for this mode is off, the loop retries the next
                        // range silently. Otherwise it prints the new range index first.
                        if (storeOutOfOrderToSaveSpace && !Global.Debug || !storeOutOfOrderToSaveSpace && !Global.Verbose)
                        {
                            continue;
                        }
                        Console.WriteLine($"Write region: {writeableAddressRangeIndex}");
                    }

                    long pcAddress;
                    // Only entries without SamePointerAs get their own bytes in a range. Shared
                    // entries reuse the pointer of the entry they name.
                    if (scriptDataStructure.IndexTables[entryOwner].Entries[(pointerTableOffset, entryNo)].SamePointerAs == null) //Don't write the same thing twice. We'll just point to the old one
                    {
                        // The PC address is the range's start address plus the bytes already
                        // placed in it. For example, StartAddress 0x70000 with 0x120 bytes placed
                        // gives 0x70120.
                        pcAddress = entryArrangedData[writeableRange].Count + Setting.settings.Write.WriteableRange[writeableRange].StartAddress;

                        byte[] pointerHex = null;
                        bool isValid = true;
                        long snesAddress;
                        // Converts the PC offset into the address form the game uses. isValid
                        // starts true, so the None case never fails the check that follows.
                        switch (Setting.settings.Pointers.Write[entryOwner].PointerFormat[0].AddressConversion)
                        {
                            case Enums.AddressConversion.None:
                                snesAddress = pcAddress;
                                break;
                            case Enums.AddressConversion.LoROM1:
                                snesAddress = AddressLoROM1.PcToSnes((int)pcAddress, out isValid);
                                break;
                            case Enums.AddressConversion.LoROM2:
                                snesAddress = AddressLoROM2.PcToSnes((int)pcAddress, out isValid);
                                break;
                            case Enums.AddressConversion.HiROM:
                                snesAddress = AddressHiRom.PcToSnes((int)pcAddress, out isValid);
                                break;
                            case Enums.AddressConversion.ExLoROM:
                                snesAddress = AddressExLoROM.PcToSnes((int)pcAddress, out isValid);
                                break;
                            case Enums.AddressConversion.ExHiROM:
                                snesAddress = AddressExHiROM.PcToSnes((int)pcAddress, out isValid);
                                break;
                            default:
                                throw new Exception();
                        }
                        if (!isValid)
                        {
                            throw new Exception($"Address conversion failed. Not a valid PC address: 0x{pcAddress:X8}");
                        }

                        // PcDifference is subtracted after conversion here. DumpScript adds it
                        // before converting back, so each direction undoes the other.
                        var pcDifference = Setting.settings.Pointers.Write[entryOwner].PointerFormat[0].PcDifference;
                        if (snesAddress - pcDifference < 0)
                        {
                            throw new Exception($"Address negative after subtraction. {snesAddress} - {pcDifference} = {snesAddress + pcDifference}");
                        }

                        snesAddress -= pcDifference;

                        // LittleEndian, Custom and MoonPrincessTrans produce finished bytes right
                        // away. The Metal Slader types produce a long address, with or without the
                        // data length depending on the NoLength variants, which is turned into
                        // bytes later. None records no pointer, and the bytes are still appended.
                        switch (Setting.settings.Pointers.Write[entryOwner].PointerFormat[0].PointerType)
                        {
                            case Enums.PointerType.LittleEndian:
                                pointerHex = pointerManager.CreatePointerLittleEndian(snesAddress, Setting.settings.Pointers.Write[entryOwner].PointerFormat[0].PointerLength);
                                dataType = Enums.E_DataType.ByteArray;
                                break;
                            case Enums.PointerType.ThreeByteMetalSladerDXPrimary:
                            case Enums.PointerType.ThreeByteMetalSladerDXPrimaryNoLength:
                                //Because this string is compressed, we will first assign an integer and then later when the order is correct, it'll be converted to a byte[]
                                int snesLength = Setting.settings.Pointers.Write[entryOwner].PointerFormat[0].PointerType == Enums.PointerType.ThreeByteMetalSladerDXPrimaryNoLength
                                    ? 0
                                    : scriptData.Length;
                                snesAddress = pointerManager.CreateAddressMetalSladerSNES(snesAddress, snesLength);
                                dataType = Enums.E_DataType.IntAddress;
                                break;
                            case Enums.PointerType.ThreeByteMetalSladerNESPrimary:
                            case Enums.PointerType.ThreeByteMetalSladerNESPrimaryNoLength:
                            case Enums.PointerType.ThreeByteMetalSladerNESTransPrimaryNoLength:
                                {
                                    var isTrans = Setting.settings.Pointers.Write[entryOwner].PointerFormat[0].PointerType == Enums.PointerType.ThreeByteMetalSladerNESTransPrimaryNoLength;
                                    int nesLength = Setting.settings.Pointers.Write[entryOwner].PointerFormat[0].PointerType == Enums.PointerType.ThreeByteMetalSladerNESPrimaryNoLength || isTrans
                                        ? 0
                                        : scriptData.Length;
                                    snesAddress = pointerManager.CreateAddressMetalSladerNES(snesAddress, nesLength, isTrans);
                                    dataType = Enums.E_DataType.IntAddress;
                                }
                                break;
                            case Enums.PointerType.None:
                                dataType = Enums.E_DataType.NoDataTpye;
                                break;
                            case Enums.PointerType.Custom:
                                pointerHex = pointerManager.CreateAddressCustomFormat(snesAddress, Setting.settings.Pointers.Write[entryOwner].PointerFormat[0].CustomPointerFormat);
                                dataType = Enums.E_DataType.ByteArray;
                                break;
                            case Enums.PointerType.MoonPrincessTrans:
                                pointerHex = pointerManager.CreateAddressMoonPrincessTrans(snesAddress);
                                dataType = Enums.E_DataType.ByteArray;
                                break;
                            case Enums.PointerType.BigEndian:
                            default:
                                throw new Exception();

                        }

                        // Each case stores its pointer form and then jumps to NoDataTpye, which
                        // appends the line's bytes to the chosen range. Data placement is
                        // therefore the same for every pointer kind.
                        switch (dataType)
                        {
                            case Enums.E_DataType.IntAddress:
                                pointerArrangedData[entryOwner][pointerTableOffset][entryNo] = snesAddress;
                                goto case Enums.E_DataType.NoDataTpye;
                            case Enums.E_DataType.ByteArray:
                                pointerArrangedData[entryOwner][pointerTableOffset][entryNo] = pointerHex;
                                goto case Enums.E_DataType.NoDataTpye;
                            case Enums.E_DataType.NoDataTpye:
                                entryArrangedData[writeableRange] = entryArrangedData[writeableRange].Concat(scriptData).ToList();
                                break;
                            default:
                                throw new Exception($"No pointer data type. Pointer type: {Setting.settings.Pointers.Write[entryOwner].PointerFormat[0].PointerType}.");
                        }

                    }
                    else //Quick reassignment. Same entry but under different pointer
                    {
                        // The named entry's pointer slot must already be filled. This means it has
                        // been placed earlier in this run; otherwise the copied slot is null and
                        // the check below throws.
                        var samePointerAs = scriptDataStructure.IndexTables[entryOwner].Entries[(pointerTableOffset, entryNo)].SamePointerAs;
                        pointerArrangedData[entryOwner][pointerTableOffset][entryNo] = pointerArrangedData[samePointerAs.IndexTable][samePointerAs.PointerTableLocation][samePointerAs.EntryNo];
                        var pointer = pointerArrangedData[entryOwner][pointerTableOffset][entryNo];
                        if (pointer == null)
                        {
                            throw new Exception("Pointer bytes cannot be null");
                        }
                    }
                }
            }

            if (writeRegion.EntryOwners.Length == 0)
            {
                throw new Exception("Can't have zero EntryOwners");
            }

            if (writeRegion.WriteableAddressRanges.Length == 0)
            {
                throw new Exception("Can't have zero WriteableAddressRanges");
            }

            // Pointer-writing pass for the region. Pointer i of a table is written at table
            // address + i × (PointerLength + BytesBetween). For example, table 0x1000, length 2
            // and BytesBetween 1 put pointer 3 at 0x1009.
            foreach (var entryOwner in writeRegion.EntryOwners)
            {

                foreach (var pointerTableLocation in Setting.settings.Pointers.Write[entryOwner].PointerFormat[0].Address)
                {
                    var pointerLength = Setting.settings.Pointers.Write[entryOwner].PointerFormat[0].PointerLength;
                    var pointers = pointerArrangedData[entryOwner][pointerTableLocation];
                    // Depending on the Misc flag, the target ROM is either the one named in the
                    // pointer format or the file of the region's first writeable range.
                    if (Setting.settings.Misc.GetFileToWritePointerFromPointersField)
                    {
                        ROM.CURRENT_ROM = Setting.settings.Pointers.Write[entryOwner].PointerFormat[0].File;
                    }
                    else
                    {
                        ROM.CURRENT_ROM = Setting.settings.Write.WriteableRange[writeRegion.WriteableAddressRanges[0]].File;
                    }

                    if (!modifiedRomFiles.Contains(ROM.CURRENT_ROM))
                    {
                        modifiedRomFiles.Add(ROM.CURRENT_ROM);
                    }

                    // ROM.DATA is null when the selected name has no loaded data. The message
                    // shows the file path configured for that name.
                    if (ROM.DATA == null)
                    {
                        throw new NullReferenceException("Current rom doesn't exist: id: " + ROM.CURRENT_ROM + "; Filepath: " + Setting.settings.Files[ROM.CURRENT_ROM]);
                    }

                    var bytesBetween = Setting.settings.Pointers.Write[entryOwner].PointerFormat[0].BytesBetween;
                    switch (dataType)
                    {
                        // Tables whose pointer type is None get no pointer bytes written.
                        case Enums.E_DataType.NoDataTpye:
                            continue; //Do nothing. No Pointer
                        case Enums.E_DataType.IntAddress:
                            // Every slot must be filled. A null slot means that entry number never
                            // appeared in the script.
                            for (int i = 0; i < pointers.Length; i++)
                            {
                                if (pointers[i] == null)
                                {
                                    throw new Exception($"Entry #{i} doesn't exist in settings file.");
                                }
                                // BitConverter gives little-endian bytes on a little-endian
                                // machine, and reversing them makes the order big-endian. The last
                                // PointerLength bytes are then kept. For example, 0x00C28010 with
                                // length 3 becomes C2 80 10.
                                var modifiedPtrBytes = BitConverter.GetBytes(Convert.ToUInt32(pointers[i])).Reverse().ToArray();
                                var newPtrBytesNoEmpty = new byte[Setting.settings.Pointers.Write[entryOwner].PointerFormat[0].PointerLength];
                                Array.Copy(modifiedPtrBytes, modifiedPtrBytes.Length - newPtrBytesNoEmpty.Length, newPtrBytesNoEmpty, 0, newPtrBytesNoEmpty.Length);
                                Array.Copy(newPtrBytesNoEmpty, 0, ROM.DATA, pointerTableLocation + pointerLength * i + i * bytesBetween,
                                    pointerLength);
                            }

                            continue;
                        // Finished pointer arrays fall through to the copy loop below.
                        case Enums.E_DataType.ByteArray:
                            break;
                        default:
                            continue;
                    }

                    for (int i = 0; i < pointers.Length; i++)
                    {
                        // Each pointer array must hold at least PointerLength bytes, because
                        // exactly that many are copied. An empty array is rejected.
                        var pointerBytes = (byte[])pointers[i];
                        if (pointerBytes == null)
                        {
                            throw new Exception($"Pointer is null. Index {i}");
                        }
                        if (pointerBytes.Length == 0)
                        {
                            throw new Exception("Pointer array cannot be empty");
                        }

                        var dataOffset = pointerTableLocation + pointerLength * i + i * bytesBetween;
                        if (dataOffset > ROM.DATA.Length)
                        {
                            throw new Exception("Pointer location out of bounds for file, \"" + Setting.settings.Files[ROM.CURRENT_ROM] + "\". Pointer location: " +
                                MyMath.DecToHex(dataOffset, Prefix.X, 2) + "; File size: " + MyMath.DecToHex(ROM.DATA.Length, Prefix.X, 2));
                        }

                        Array.Copy(pointerBytes, 0, ROM.DATA, dataOffset, pointerLength);
                    }
                }

            }
        }
        stopwatch.Stop();

        if (Global.Verbose)
        {
            Console.WriteLine($"Created addresses and arranged data in: {stopwatch.ElapsedMilliseconds / 1000} second(s).");
        }

        //Fills the unused space of each writeable range with 0xFF.
        int freeSpaceLeft = 0;
        int wastedSpace = 0;
        foreach (var v in Setting.settings.Write.WriteableRange)
        {
            var bytesPlaced = entryArrangedData[v.Key].Count;
            while (Setting.settings.Write.WriteableRange[v.Key].Size > entryArrangedData[v.Key].Count)
            {
                entryArrangedData[v.Key].Add(0xFF);
                freeSpaceLeft++;
                if (bytesPlaced != 0)
                {
                    wastedSpace++;
                }
            }

            // Every writeable range's ROM is marked as modified, even when nothing was placed in
            // it, because the 0xFF padding is still copied over it.
            ROM.CURRENT_ROM = Setting.settings.Write.WriteableRange[v.Key].File;
            if (!modifiedRomFiles.Contains(ROM.CURRENT_ROM))
            {
                modifiedRomFiles.Add(ROM.CURRENT_ROM);
            }
            // After padding, each list must be exactly the range size before it is copied.
            if (Setting.settings.Write.WriteableRange[v.Key].Size != entryArrangedData[v.Key].Count)
            {
                throw new Exception();
            }

            // The range must lie fully inside the ROM data. The second check covers ranges that
            // start inside the data but run past its end.
            if (ROM.DATA.Length < Setting.settings.Write.WriteableRange[v.Key].StartAddress)
            {
                throw new Exception($"ROM address to write to, 0x{Setting.settings.Write.WriteableRange[v.Key].StartAddress:X2}, is out of bounds.");
            }

            if (ROM.DATA.Length < Setting.settings.Write.WriteableRange[v.Key].StartAddress + Setting.settings.Write.WriteableRange[v.Key].Size)
            {
                throw new Exception("Write size too big for ROM: ROM: " + ROM.CURRENT_ROM +
                    "; ROM Length: " + MyMath.DecToHex(ROM.DATA.Length, Prefix.X, 2) +
                    "; StartAddress: " + MyMath.DecToHex(Setting.settings.Write.WriteableRange[v.Key].StartAddress, Prefix.X, 2) +
                    "; Size: " + MyMath.DecToHex(Setting.settings.Write.WriteableRange[v.Key].Size, Prefix.X, 2));
            }

            // Copies the whole padded range, so any bytes previously there are replaced by new
            // text or by 0xFF.
            Array.Copy(entryArrangedData[v.Key].ToArray(), 0, ROM.DATA, Setting.settings.Write.WriteableRange[v.Key].StartAddress,
                                    Setting.settings.Write.WriteableRange[v.Key].Size);
        }

        // Saves each touched ROM over the file path configured for its name.
        foreach (var romName in modifiedRomFiles)
        {
            File.WriteAllBytes(Setting.settings.Files[romName], ROM.ALL[romName]);
        }
        if (Global.Verbose)
        {
            Console.WriteLine("Free space:   " + MyMath.DecToHex(freeSpaceLeft, Prefix.X, 2));
            Console.WriteLine("Wasted space: " + MyMath.DecToHex(wastedSpace, Prefix.X, 2));
        }
    }

    #endregion

    #region Dump

    /// <summary>
    /// Runs in two passes. The first resolves every entry of every Read table into a pointer
    /// location, a text address and a length, and records which entry reached each ROM address
    /// first. The second decodes the text at each address, builds a ScriptIndexTable and saves it
    /// as indented JSON. ROMs are saved as .blanked copies when that setting is on.
    /// </summary>
    public void DumpScript()
    {
        // ROMs land in this list only when BlankOutTextDataAfterRead is set. Each listed ROM is
        // written to a separate .blanked file at the end.
        var modifiedRomFiles = new List<string>();
        ROM.ReadRoms();


        Setting.ReadSettingsFile(settingsFilePath);
        var pointerManager = new PointerManager();

        //Creates a dictionary sorted by table name. Each value contains a SortedDictionary, consisting of PointerTable Locations and the entry numbers.
        var masterPointers = new SortedDictionary<string, SortedDictionary<(long pointerTableOffset, int entryNo), Entry>>();

        // Maps a (text ROM file, PC address) pair to the first entry that resolved to it. Later
        // entries that reach the same address are recognised as duplicates through this map.
        var samePointerAs = new SortedDictionary<(string rom, long pcAddress), SamePointerAs>();

        if (Global.Verbose) { Console.Out.WriteLine("Getting pointers."); }

        foreach (var v in Setting.settings.Pointers.Read)
        {
            if (Global.Verbose) { Console.Out.WriteLine("Reading pointers for " + v.Key); }
            ROM.CURRENT_ROM = v.Value.PointerFormat[0].File;
            if (!modifiedRomFiles.Contains(ROM.CURRENT_ROM) && Setting.settings.Misc.BlankOutTextDataAfterRead)
            {
                modifiedRomFiles.Add(ROM.CURRENT_ROM);
            }

            if (ROM.DATA == null)
            {
                throw new Exception("Having trouble reading file: " + Setting.settings.Files[ROM.CURRENT_ROM]);
            }
            // When a custom format array is present, the pointer type must be Custom exactly when
            // the array is non-empty. For example, Custom with an empty array throws, and
            // LittleEndian with a non-empty array also throws.
            if (v.Value.PointerFormat[0].CustomPointerFormat != null &&
                (v.Value.PointerFormat[0].PointerType == Enums.PointerType.Custom ^ v.Value.PointerFormat[0].CustomPointerFormat.Length != 0))
            {
                throw new Exception("PointerType and SpecialPointerFormat both must be filled out for a custom pointer to be read.");
            }

            masterPointers.Add(v.Key, new SortedDictionary<(long pointerTableOffset, int entryNo), Entry>());

            //Repeat the reading below for this number of pointers.
            foreach (var pointerTableLocation in v.Value.PointerFormat[0].Address.OrderBy(i => i))
            {
                for (int entryNo = 0; entryNo < v.Value.PointerFormat[0].EntryNumber; entryNo++)
                {
                    if (masterPointers[v.Key].ContainsKey((pointerTableLocation, entryNo)))
                    {
                        throw new Exception(
                            $"A text entry with the following information already exists: pointerTableLocation: {MyMath.DecToHex(pointerTableLocation, Prefix.X, 2)}, entryNo: {entryNo}");
                    }

                    //Add a new "first class" entry in masterPointers
                    masterPointers[v.Key].Add((pointerTableLocation, entryNo), new Entry());

                    //Read pointer type
                    var pointerType = v.Value.PointerFormat[0].PointerType;
                    var pointerGrouping = v.Value.PointerFormat[0].PointerGrouping;

                    var pointerLength = v.Value.PointerFormat[0].PointerLength;

                    long masterPointerAddresses = -1, masterPointerLocations = -1;
                    // The length starts as the configured FixedSize. Only the Metal Slader pointer
                    // readers replace it with a length decoded from the pointer bytes.
                    long length = v.Value.RenderFormat.FixedSize;
                    bool isFirstPointerInGroup = true; //Multiple pointers can reference the same exact entry in the rom. We do not want to output duplicates so we should keep track of this.

                    //Calculates the location of the master pointer based on the pointer grouping method.
                    switch (pointerGrouping)
                    {
                        // Normal grouping gives each entry its own pointer at table address +
                        // entryNo × (PointerLength + BytesBetween).
                        case Enums.PointerGrouping.Normal:
                            if (pointerType == Enums.PointerType.None)
                            {
                                throw new Exception("Can't have the normal pointer grouping when there isn't a pointer.");
                            }

                            masterPointerLocations = (pointerTableLocation + entryNo * pointerLength +
                                                      entryNo * v.Value.PointerFormat[0].BytesBetween);
                            break;
                        // In both Single groupings all entries share the one pointer at the table
                        // address. Only entry 0 counts as the first of its group.
                        case Enums.PointerGrouping.SingleEntryFixedSize:
                        case Enums.PointerGrouping.Single:
                            if (entryNo > 0)
                            {
                                isFirstPointerInGroup = false;
                            }

                            masterPointerLocations = pointerTableLocation;
                            break;
                        default:
                            throw new Exception($"Invalid pointer grouping vakue: {pointerGrouping}");
                    }

                    if (masterPointerLocations > ROM.DATA.Length)
                    {
                        throw new Exception("Pointer Location out of bounds: Region " + v.Key + "; ROM: " + ROM.CURRENT_ROM + "; ROM Length: 0x" +
                                            MyMath.DecToHex(ROM.DATA.Length, Prefix.None, 2) + "; PointerTableLocation: 0x" +
                                            MyMath.DecToHex(pointerTableLocation, Prefix.None, 2) + "; PointerLocation: 0x" +
                                            MyMath.DecToHex(masterPointerLocations, Prefix.None, 2));
                    }
                    masterPointers[v.Key][(pointerTableLocation, entryNo)].MasterPointerLocations = masterPointerLocations;

                    if (pointerLength < 0)
                    {
                        throw new Exception("Cannot have a pointer lenth less than zero.");
                    }
                    // A zero PointerLength leaves the array empty and skips the copy, which is the
                    // case when there are no pointer bytes to read.
                    var pointerBytes = new byte[pointerLength];
                    if (pointerBytes.Length != 0)
                    {
                        Array.Copy(ROM.DATA, (int)masterPointerLocations, pointerBytes, 0, pointerBytes.Length);
                    }

                    if (Global.Debug)
                    {
                        Console.WriteLine($"Reading address: {MyMath.DecToHex(masterPointerLocations, Prefix.X, 2)}; Name: {v.Key};Index: {entryNo:0000};");
                    }
                    bool hasNoPointer = false; //Is true when a pointer isn't read
                    switch (pointerType)
                    {
                        case Enums.PointerType.LittleEndian:
                            pointerManager.ReadLittleEndian(pointerBytes, out masterPointerAddresses);
                            break;
                        case Enums.PointerType.ThreeByteMetalSladerDXPrimary:
                        case Enums.PointerType.ThreeByteMetalSladerDXPrimaryNoLength:
                            pointerManager.GetAddressMetalSladerSNES(pointerBytes, out masterPointerAddresses, out length);
                            break;
                        case Enums.PointerType.ThreeByteMetalSladerNESPrimary:
                        case Enums.PointerType.ThreeByteMetalSladerNESPrimaryNoLength:
                            pointerManager.GetAddressMetalSladerNES(pointerBytes,
                                out masterPointerAddresses, out length, false);
                            break;
                        case Enums.PointerType.ThreeByteMetalSladerNESTransPrimaryNoLength:
                            pointerManager.GetAddressMetalSladerNES(pointerBytes,
                                out masterPointerAddresses, out length, true);
                            break;
                        case Enums.PointerType.BigEndian:
                            pointerManager.ReadBigEndian(pointerBytes, out masterPointerAddresses);
                            break;
                        case Enums.PointerType.None:
                            hasNoPointer = true;
                            // With no pointer, the table address itself is taken as the text
                            // address, and the conversions below are skipped.
                            masterPointerAddresses = pointerTableLocation;
                            break;
                        case Enums.PointerType.Custom:
                            string[] format = v.Value.PointerFormat[0].CustomPointerFormat;
                            if (format == null)
                            {
                                throw new Exception("customPointerFormat is null");
                            }

                            if (format.Length != pointerLength)
                            {
                                throw new Exception($"customPointerFormat.Length and pointerLength must be the same: {format.Length} != {pointerLength}");
                            }
                            pointerManager.GetAddressCustomFormat(pointerBytes, format, out masterPointerAddresses);
                            break;
                        default:
                            throw new Exception($"Invalid pointertype number: {pointerType}");
                    }
                    // SingleEntryFixedSize steps each entry by the fixed length from the shared
                    // pointer before PcDifference and address conversion. For example, a base of
                    // 0x8000, FixedSize 0x10 and entry 3 give 0x8030.
                    switch (pointerGrouping)
                    {
                        case Enums.PointerGrouping.Normal:
                            break;
                        case Enums.PointerGrouping.SingleEntryFixedSize:
                            masterPointerAddresses += entryNo * length;
                            break;
                        case Enums.PointerGrouping.Single:
                            break;
                        default:
                            throw new Exception($"Invalid pointer grouping vakue: {pointerGrouping}");
                    }

                    if (!hasNoPointer)
                    {
                        var pcDifference = v.Value.PointerFormat[0].PcDifference;
                        if (masterPointerAddresses + pcDifference < 0)
                        {
                            throw new Exception("Address negative after subtraction. " + MyMath.DecToHex(masterPointerAddresses, Prefix.X, 2) + " - " +
                                                MyMath.DecToHex(Math.Abs(pcDifference), Prefix.X, 2) + " = -" +
                                                MyMath.DecToHex(Math.Abs(masterPointerAddresses + pcDifference), Prefix.X, 2));
                        }

                        // PcDifference is added before the game-to-PC conversion. WriteScriptToROM
                        // subtracts it after converting the other way.
                        masterPointerAddresses += pcDifference;

                        bool isValid = true;
                        switch (v.Value.PointerFormat[0].AddressConversion)
                        {
                            case Enums.AddressConversion.None:
                                break;
                            case Enums.AddressConversion.LoROM1:
                                masterPointerAddresses = AddressLoROM1.SnesToPc((int)masterPointerAddresses, out isValid);
                                break;
                            case Enums.AddressConversion.LoROM2:
                                masterPointerAddresses = AddressLoROM2.SnesToPc((int)masterPointerAddresses, out isValid);
                                break;
                            case Enums.AddressConversion.HiROM:
                                masterPointerAddresses = AddressHiRom.SnesToPc((int)masterPointerAddresses, out isValid);
                                break;
                            case Enums.AddressConversion.ExLoROM:
                                masterPointerAddresses = AddressExLoROM.SnesToPc((int)masterPointerAddresses, out isValid);
                                break;
                            case Enums.AddressConversion.ExHiROM:
                                masterPointerAddresses = AddressExHiROM.SnesToPc((int)masterPointerAddresses, out isValid);
                                break;
                            default:
                                throw new Exception($"Invalid address conversion: {v.Value.PointerFormat[0].AddressConversion}");
                        }

                        if (!isValid)
                        {
                            throw new Exception("Address conversion failed.");
                        }

                        // The text is read from the RenderFormat's ROM file, which can differ from
                        // the ROM holding the pointer table.
                        if (!ROM.ALL.ContainsKey(v.Value.RenderFormat.File))
                        {
                            throw new KeyNotFoundException($"The following key from \"{v.Key}\"'s RenderFormat does not exist in Files: " + v.Value.RenderFormat.File);
                        }

                        if (masterPointerAddresses > ROM.ALL[v.Value.RenderFormat.File].Length)
                        {
                            throw new IndexOutOfRangeException(
                                $"Pointer bigger than ROM size. Key: {v.Key}; EntryNo: {entryNo}; Pointer Table Location: {MyMath.DecToHex(pointerTableLocation, Prefix.X, 2)}; PointerAddress: {MyMath.DecToHex(masterPointerAddresses, Prefix.None, 2)}");
                        }
                    }

                    if (Global.Debug)
                    {
                        Console.WriteLine($"Bytes: {MyMath.FormatByteInBrackets(pointerBytes)}; Pointer Address: 0x{masterPointerAddresses:X8}; Length: 0x{length:X3}");
                    }

                    masterPointers[v.Key][(pointerTableLocation, entryNo)].MasterPointerAddresses = masterPointerAddresses;
                    masterPointers[v.Key][(pointerTableLocation, entryNo)].MasterLength = length;

                    //Save pointer to table if it's the first one
                    if (isFirstPointerInGroup)
                    {
                        string textFile = v.Value.RenderFormat.File;
                        // The first entry to reach an address owns it. Later entries leave the map
                        // unchanged.
                        if (!samePointerAs.ContainsKey((textFile, masterPointerAddresses)))
                        {
                            samePointerAs.Add((textFile, masterPointerAddresses), new SamePointerAs(v.Key, pointerTableLocation, entryNo));
                        }
                    }
                    masterPointers[v.Key][(pointerTableLocation, entryNo)].MasterLength = length;
                }
            }
        }


        // The existing script file is removed before reading starts.
        File.Delete(Setting.settings.Scripts.ScriptPath);

        var textParsingManager = new TextParsing();
        var indexTable = new ScriptIndexTable();

        if (Global.Verbose) { Console.Out.WriteLine("Reading data"); }
        var stopwatch = Stopwatch.StartNew();
        foreach (var kvp in Setting.settings.Pointers.Read)
        {

            // Passes true as the first argument, where WriteScriptToROM passes false.
            textParsingManager.LoadNewTableFiles(true, kvp.Value.RenderFormat.CHRFile, kvp.Value.RenderFormat.DictionaryFile,
                kvp.Value.RenderFormat.MirrorBlankDictionaryEntries, kvp.Value);

            indexTable.IndexTable.Add(kvp.Key, new ScriptIndexTable.Entry());

            if (Global.Verbose) { Console.Out.WriteLine("Getting data for: " + kvp.Key); }
            foreach (var kvp2 in masterPointers[kvp.Key])
            {
                Enums.PointerGrouping pointerGrouping = kvp.Value.PointerFormat[0].PointerGrouping;
                var entryWithinIndex = kvp2.Key.Item2;
                List<byte> dialogueBytes;
                List<byte> dialogueBytesForDictionary = new List<byte>();
                string value = "";
                if (Global.Debug) { Console.Out.WriteLine("Index table: " + kvp.Key + "; PointerTable:" + MyMath.DecToHex(kvp2.Key.Item1, Prefix.X, 2) + ";"); }

                if (!indexTable.IndexTable[kvp.Key].PointerTable.ContainsKey(kvp2.Key.Item1))
                {
                    indexTable.IndexTable[kvp.Key].PointerTable.Add(kvp2.Key.Item1, new ScriptIndexTable.PointerTable());
                }
                // Text is decoded from the RenderFormat file, so ROM.DATA is switched to it for
                // each entry.
                ROM.CURRENT_ROM = kvp.Value.RenderFormat.File; //lets the text parser methods to use the 'ROM.DATA' variable

                // HasLengthVar reads MasterLength bytes and produces no text, so value stays empty
                // until the render step below. The other reader types decode text directly.
                switch (kvp.Value.RenderFormat.DialogueReadType)
                {
                    case Enums.DialogueReadType.HasDelimiter:
                        value = textParsingManager.ReadByteStreamWithPointer(kvp2.Value.MasterPointerAddresses, kvp.Key, kvp.Value, out dialogueBytes, out dialogueBytesForDictionary, ROM.DATA);
                        break;
                    case Enums.DialogueReadType.HasLengthVar:
                        dialogueBytesForDictionary = dialogueBytes = textParsingManager.ReadByteStreamWithPointerInSize(masterPointers[kvp.Key][kvp2.Key], ROM.DATA);
                        break;
                    case Enums.DialogueReadType.MarioPicrossSNES:
                        value = textParsingManager.ReadByteMarioPicrossSNES(kvp2.Value.MasterPointerAddresses, kvp.Key, kvp.Value, out dialogueBytes, out dialogueBytesForDictionary);
                        break;
                    case Enums.DialogueReadType.TensaiBakabon:
                        value = textParsingManager.ReadByteTensaiBakabon(kvp2.Value.MasterPointerAddresses, kvp.Key, kvp.Value, out dialogueBytes, out dialogueBytesForDictionary);
                        break;
                    default:
                        throw new Exception();
                }

                bool isFirstPointerInGroup = true;
                bool specialPointerDetection = false; //Determines if the pointers are being read only as cetrain types
                if (pointerGrouping == Enums.PointerGrouping.Single || pointerGrouping == Enums.PointerGrouping.SingleEntryFixedSize)
                {
                    specialPointerDetection = true;

                    if (entryWithinIndex > 0)
                    {
                        isFirstPointerInGroup = false;
                    }
                }
                else if (pointerGrouping != Enums.PointerGrouping.Normal)
                {
                    throw new Exception($"Invalid pointer grouping vakue: {pointerGrouping}");
                }

                //Increment to next location (dialogue end + 1)
                if (specialPointerDetection && pointerGrouping == Enums.PointerGrouping.Single && masterPointers.ContainsKey(kvp.Key) && masterPointers[kvp.Key].ContainsKey((kvp2.Key.Item1, entryWithinIndex)))
                {
                    // For the Single grouping, the next entry's start is overwritten with this
                    // entry's start plus the bytes just read; SingleEntryFixedSize entries keep
                    // their step of FixedSize. This relies on the sorted keys visiting entries in
                    // ascending order.
                    var t = (kvp2.Key.Item1, entryWithinIndex + 1);
                    if (masterPointers[kvp.Key].ContainsKey(t))
                    {
                        masterPointers[kvp.Key][t].MasterPointerAddresses = kvp2.Value.MasterPointerAddresses + dialogueBytes.Count;
                    }
                }

                if (Global.Debug)
                {
                    Console.Out.WriteLine("Primary: " + MyMath.DecToHex(masterPointers[kvp.Key][(kvp2.Key.Item1, entryWithinIndex)].MasterPointerAddresses, Prefix.X, 2) + ":");
                    Console.Out.WriteLine(MyMath.FormatBytesInBrackets(dialogueBytes.ToArray()));
                }

                // For dictionary tables, each entry's bytes are added to the parser's dictionary
                // as it is read. Later entries can then be decoded against the earlier ones.
                if (kvp.Value.RenderFormat.IsDictionary)
                {
                    textParsingManager.AddValueToDictionary(dialogueBytesForDictionary.ToArray());
                }

                switch (kvp.Value.RenderFormat.RenderType)
                {
                    case Enums.RenderType.Dictionary:
                        // When the reader produced no text, the dictionary decoder runs again over
                        // just this entry's bytes, as a standalone buffer starting at offset 0.
                        if (string.IsNullOrEmpty(value))
                        {
                            value = textParsingManager.ReadByteStreamWithPointer(0, kvp.Key, kvp.Value, out _, out _, dialogueBytes.ToArray(), false, dialogueBytes.Count);
                        }
                        break;
                    case Enums.RenderType.NoDictionaryMetalSladerNameCard:
                        value = textParsingManager.BytesToStringMetalSladerNameCards(dialogueBytes.ToArray(), kvp.Key, kvp.Value);
                        break;
                    case Enums.RenderType.KaettekitaMarioBrothersNagatanienWorldIntermission:
                        value = textParsingManager.BytesToStringKaettekitaMarioBrothers(dialogueBytes, kvp.Key, kvp.Value);
                        break;
                    // MarioPicrossSNES and TensaiBakabon already got their text from the reader
                    // above.
                    case Enums.RenderType.MarioPicrossSNES:
                        break;
                    case Enums.RenderType.TensaiBakabon:
                        break;
                    default:
                        throw new Exception($"Invalid render type: {kvp.Value.RenderFormat.RenderType}");
                }

                if (Global.Debug)
                {
                    Console.WriteLine("Decompressed Line: " + value);
                }

                if (!string.IsNullOrEmpty(kvp.Value.RenderFormat.SquishyTextFile))
                {
                    var squishyText = new SquishyText(string.Format("{0} - Original.tbl", kvp.Value.RenderFormat.SquishyTextFile),
                        kvp.Value.RenderFormat.SquishyTextFileUseregex);
                    squishyText.ReadSquishyTextFile();
                    value = squishyText.AddSquishyText(value);
                }


                var masterPointerLocation = masterPointers[kvp.Key][(kvp2.Key.Item1, entryWithinIndex)].MasterPointerLocations;
                var masterPointerAddress = masterPointers[kvp.Key][(kvp2.Key.Item1, entryWithinIndex)].MasterPointerAddresses;

                SamePointerAs entryOwnerOfPrimaryPointer = null;

                // Only the first entry of a group looks itself up in the shared-address map. Its
                // key was registered during the pointer pass, so the lookup always finds it.
                if (isFirstPointerInGroup)
                {
                    entryOwnerOfPrimaryPointer = samePointerAs[(kvp.Value.RenderFormat.File, masterPointerAddress)];
                }
                // An entry that reaches a string already owned by another entry gets a null text,
                // and keeps a link to the owner. WriteScriptToROM later copies the owner's bytes
                // and pointer through that link. Otherwise the link is cleared, so the JSON stores
                // null.
                if (Setting.settings.Misc.MultiplePointersReferencingAString && entryOwnerOfPrimaryPointer != null
                    && !entryOwnerOfPrimaryPointer.Equals(kvp.Key, kvp2.Key.Item1, entryWithinIndex))
                {
                    value = null;
                }
                else
                {
                    entryOwnerOfPrimaryPointer = null;
                }

                var texts = new Dictionary<Enums.ScriptTypes, List<string>>();

                if (Setting.settings.Scripts.Original)
                {
                    texts.Add(Enums.ScriptTypes.Original, new List<string> { value });
                }

                if (Setting.settings.Scripts.New)
                {
                    // Writable columns start as empty strings for translators. Shared entries get
                    // null instead, matching their null Original text.
                    texts.Add(Enums.ScriptTypes.New, new List<string> { value == null ? null : "" });

                }

                if (Setting.settings.Scripts.Comment)
                {
                    texts.Add(Enums.ScriptTypes.Comment, new List<string> { value == null ? null : "" });
                }

                if (Setting.settings.Scripts.Proof)
                {
                    texts.Add(Enums.ScriptTypes.Proof, new List<string> { value == null ? null : "" });
                }

                if (Setting.settings.Scripts.Bytes)
                {
                    // The raw bytes are always recorded, even for shared entries whose text was
                    // set to null.
                    texts.Add(Enums.ScriptTypes.Bytes, new List<string> { MyMath.FormatBytesInBrackets(dialogueBytes.ToArray()) });
                }

                if (Setting.settings.Scripts.Menu)
                {
                    texts.Add(Enums.ScriptTypes.Menu, new List<string> { "" });
                }

                // Stores the pointer location, text address and byte length as hex strings next to
                // the texts, keyed by entry number within its pointer table.
                indexTable.IndexTable[kvp.Key].PointerTable[kvp2.Key.Item1].PointerTableEntry.Add(
                        kvp2.Key.Item2, new ScriptIndexTable.PointerTableEntry
                        {
                            PointerLocation = MyMath.DecToHex(masterPointerLocation, Prefix.X, 2),
                            TextLocation = MyMath.DecToHex(masterPointerAddress, Prefix.X, 2),
                            ByteLength = MyMath.DecToHex(dialogueBytes.Count, Prefix.X, 2),
                            Text = texts,
                            SamePointerAs = entryOwnerOfPrimaryPointer
                        }
                   );
            }
            // After a dictionary table's entries are all read, the table files are loaded once
            // more with the same arguments.
            if (kvp.Value.RenderFormat.IsDictionary)
            {
                textParsingManager.LoadNewTableFiles(true, kvp.Value.RenderFormat.CHRFile, kvp.Value.RenderFormat.DictionaryFile,
                    kvp.Value.RenderFormat.MirrorBlankDictionaryEntries, kvp.Value);
            }
        }


        stopwatch.Stop();
        if (Global.Verbose)
        {
            Console.WriteLine($"Dumped script text in: {stopwatch.ElapsedMilliseconds / 1000} second(s).");
        }

        if (!Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(Setting.settings.Scripts.ScriptPath))))
        {
            throw new Exception("Path for script doesn't exist: " + Path.GetDirectoryName(Path.GetFullPath(Setting.settings.Scripts.ScriptPath)));
        }

        File.WriteAllText(Setting.settings.Scripts.ScriptPath, JsonConvert.SerializeObject(indexTable, Formatting.Indented));


        foreach (var romName in modifiedRomFiles)
        {
            // Appends ".blanked" to the existing extension. For example, "game.sfc" is written as
            // "game.sfc.blanked", so the original ROM file is left untouched.
            File.WriteAllBytes(Path.ChangeExtension(Setting.settings.Files[romName], Path.GetExtension(Setting.settings.Files[romName]) + ".blanked"),
                ROM.ALL[romName]);
        }

    }
    #endregion




}
