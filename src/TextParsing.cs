using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

/// <summary>
/// Decodes ROM bytes into script text and encodes script text back into bytes, with the tables
/// held in Chara. Text notation: a CHR value stands for its key bytes, "(name)" is a control code,
/// "{XX}" is raw bytes, and a dictionary entry reads as the text of its expansion.
/// </summary>
public class TextParsing
{
    public MyDictionary Chara { get; private set; }

    /// <summary>
    /// With Misc.BlankOutTextDataAfterRead, each ROM's bytes as they were before any text was
    /// blanked out, so that a shared pointer still reads its text. Keyed by the ROM's array.
    /// </summary>
    private readonly Dictionary<byte[], byte[]> unblankedData = new Dictionary<byte[], byte[]>(ReferenceEqualityComparer.Instance);

    private static readonly Enums.DictionaryTables[] CHROnly = { Enums.DictionaryTables.CHR };

    public TextParsing()
    {
        Chara = new MyDictionary();
    }

    public void LoadNewTableFiles(bool readOriginal, string chrFile, string dictionaryFile, bool mirrorBlankDictionaryEntries, PointerReadWrite pointer)
    {
        Chara.LoadTableFiles(readOriginal, chrFile, dictionaryFile, mirrorBlankDictionaryEntries);
    }

    public void AddValueToDictionary(byte[] bytes)
    {
        Chara.AddValueToDictionary(bytes);
    }

    #region Reading
    /// <summary>
    /// Decodes from address until a delimiter (when stopAtDelimiter is set) or for length bytes
    /// (when length is not negative). Example: with CHR 00=A, 01=B, FF=[STOP], a dictionary entry
    /// 80={0001} and F1=(SPEED)&lt;1&gt;, the bytes 80 F1 03 01 FF read as "AB(SPEED){03}B[STOP]".
    /// </summary>
    public string ReadByteStreamWithPointer(long address, string name, PointerReadWrite pointer, out List<byte> dialogueBytes, out List<byte> dialogueBytesForDictionary,
        byte[] data, bool stopAtDelimiter = true, int length = -1)
    {
        byte[] source = Unblanked(data);
        dialogueBytes = new List<byte>();
        dialogueBytesForDictionary = new List<byte>();
        string text = "";
        long i = address;
        while (length < 0 || i < address + length)
        {
            long start = i;
            if (i >= source.Length)
            {
                throw new Exception($"Table: {name}; the text at {MyMath.DecToHex(address, Prefix.X, 2)} runs past the end of the data.");
            }
            string unit = DecodeUnit(source, i, pointer.RenderFormat.DictionaryInteractions, out int size, out int argumentLength);
            i += size;
            text += unit;
            // Control code arguments are shown as raw bytes.
            for (int j = 0; j < argumentLength && i < source.Length; j++)
            {
                text += MyMath.FormatByteInBrackets(source[i++]);
            }
            if (i - start < size + argumentLength)
            {
                throw new Exception($"Table: {name}; the control code at {MyMath.DecToHex(start, Prefix.X, 2)} runs past the end of the data.");
            }

            byte[] unitBytes = source[(int)start..(int)i];
            dialogueBytes.AddRange(unitBytes);
            if (stopAtDelimiter && pointer.RenderFormat.Delimiter.Contains(unit))
            {
                break;
            }
            dialogueBytesForDictionary.AddRange(unitBytes);
        }
        if (Global.Debug)
        {
            Console.WriteLine($"End of entry: {name}; {MyMath.DecToHex(address, Prefix.X, 2)} to {MyMath.DecToHex(i, Prefix.X, 2)}");
        }
        BlankOut(data, address, dialogueBytes.Count);
        return text;
    }

    /// <summary>
    /// The entry's MasterLength bytes at its MasterPointerAddresses.
    /// </summary>
    public List<byte> ReadByteStreamWithPointerInSize(Entry entry, byte[] data)
    {
        byte[] source = Unblanked(data);
        if (entry.MasterPointerAddresses + entry.MasterLength > source.Length)
        {
            throw new Exception($"The entry at {MyMath.DecToHex(entry.MasterPointerAddresses, Prefix.X, 2)} of length {MyMath.DecToHex(entry.MasterLength, Prefix.X, 2)} runs past the end of the data.");
        }
        var bytes = source[(int)entry.MasterPointerAddresses..(int)(entry.MasterPointerAddresses + entry.MasterLength)].ToList();
        BlankOut(data, entry.MasterPointerAddresses, bytes.Count);
        return bytes;
    }

    /// <summary>
    /// The longest byte run at i that a table knows: control codes first, then the listed tables
    /// in the order Dictionary, ChrDictionary, CHR. A byte that no table knows is "{XX}".
    /// </summary>
    private string DecodeUnit(byte[] source, long i, Enums.DictionaryTables[] interactions, out int size, out int argumentLength)
    {
        argumentLength = 0;
        int longest = Math.Max(Chara.BiggestDictionaryKeyArraySize, Chara.BiggestCHRKeyArraySize);
        for (size = (int)Math.Min(longest, source.Length - i); size > 0; size--)
        {
            byte[] key = new byte[size];
            Array.Copy(source, i, key, 0, size);
            if (Chara.DictControlcode.TryGetValue(key, out ControlCodeEntry code))
            {
                argumentLength = code.CodeArgumentLength;
                return code.StringRepresentation;
            }
            bool inDictionary = Chara.DictSortByKey.TryGetValue(key, out byte[] expansion) && expansion.Length != 0;
            if (inDictionary && interactions.Contains(Enums.DictionaryTables.Dictionary))
            {
                return Chara.GetDictionaryAsString(expansion, interactions, out _);
            }
            if (inDictionary && interactions.Contains(Enums.DictionaryTables.ChrDictionary))
            {
                return Chara.GetDictionaryAsString(key, CHROnly, out _);
            }
            if (interactions.Contains(Enums.DictionaryTables.CHR) && Chara.IsCHRValid(key))
            {
                return Chara.GetCHRValue(key);
            }
        }
        size = 1;
        return MyMath.FormatByteInBrackets(source[i]);
    }

    /// <summary>
    /// The bytes to read from. Once text of a ROM is blanked out, reads of that ROM go to its
    /// copy from before the blanking.
    /// </summary>
    private byte[] Unblanked(byte[] data)
    {
        if (!ROM.ALL.ContainsValue(data) || !Setting.settings.Misc.BlankOutTextDataAfterRead)
        {
            return data;
        }
        if (!unblankedData.ContainsKey(data))
        {
            unblankedData.Add(data, (byte[])data.Clone());
        }
        return unblankedData[data];
    }

    /// <summary>
    /// Overwrites text read from a ROM with Misc.BlankOutByte, so the freed space shows.
    /// </summary>
    private static void BlankOut(byte[] data, long address, int count)
    {
        if (ROM.ALL.ContainsValue(data) && Setting.settings.Misc.BlankOutTextDataAfterRead)
        {
            Array.Fill(data, Setting.settings.Misc.BlankOutByte, (int)address, count);
        }
    }
    #endregion

    #region Encoding
    /// <summary>
    /// "{XX}" gives its bytes, "(name)" the key of that control code, and other text the longest
    /// CHR value or dictionary entry text that matches; on a tie the dictionary entry wins.
    /// </summary>
    public List<byte> ConvertScriptToHexWithDictionary(string text, int entryNo, PointerReadWrite pointer, long pointerTable)
    {
        var dictionaryTexts = new Dictionary<string, byte[]>();
        if (pointer.RenderFormat.DictionaryInteractions.Contains(Enums.DictionaryTables.Dictionary))
        {
            foreach (var group in Chara.DictSortedByString.Values)
            {
                foreach (var kv in group.ByString.Where(kv => !Chara.DictControlcode.ContainsKey(kv.Value)))
                {
                    dictionaryTexts[kv.Key] = kv.Value;
                }
            }
        }
        int longest = Chara.CHRSortedByString.Values.Select(e => e.MaxNumberOfCharacters).Concat(dictionaryTexts.Keys.Select(k => k.Length)).DefaultIfEmpty(0).Max();

        var bytes = new List<byte>();
        int i = 0;
        while (i < text.Length)
        {
            if (text[i] == '{' || text[i] == '(')
            {
                int end = text.IndexOf(text[i] == '{' ? '}' : ')', i);
                string part = end < 0 ? text.Substring(i) : text.Substring(i, end - i + 1);
                if (text[i] == '{' && Regex.IsMatch(part, @"^\{([0-9A-Fa-f]{2})+\}$"))
                {
                    bytes.AddRange(MyMath.HexToBytes(part.Substring(1, part.Length - 2)));
                }
                else if (text[i] == '(' && Chara.DictControlcode.FirstOrDefault(c => c.Value.StringRepresentation == part).Key is byte[] codeKey)
                {
                    bytes.AddRange(codeKey);
                }
                else
                {
                    throw new Exception($"Entry no #{entryNo}; pointer table {MyMath.DecToHex(pointerTable, Prefix.X, 2)}: unknown code \"{part}\".");
                }
                i += part.Length;
                continue;
            }

            int size = Math.Min(longest, text.Length - i);
            byte[] key = null;
            for (; size > 0; size--)
            {
                string part = text.Substring(i, size);
                if (dictionaryTexts.TryGetValue(part, out key) || Chara.GetCHRByteValue(part, out key))
                {
                    break;
                }
            }
            if (size == 0)
            {
                throw new Exception($"Entry no #{entryNo}; pointer table {MyMath.DecToHex(pointerTable, Prefix.X, 2)}: unable to encode the text \"{text.Substring(i)}\".");
            }
            bytes.AddRange(key);
            i += size;
        }
        return bytes;
    }
    #endregion

    #region Game-specific types
    /// <summary>
    /// CHR table alone. An entry starting with 00 is a name card: 00, the name's length n, the
    /// name, then 00 and three bytes of speech settings, e.g. 00 03 10 11 12 00 05 06 07 reads as
    /// "{00}{03}Tad{00}{05}{06}{07}".
    /// </summary>
    public string BytesToStringMetalSladerNameCards(byte[] bytes, string name, PointerReadWrite pointer)
    {
        if (bytes.Length < 2 || bytes[0] != 0)
        {
            return Chara.GetDictionaryAsString(bytes, CHROnly, out _);
        }
        int nameEnd = Math.Min(2 + bytes[1], bytes.Length);
        return MyMath.FormatBytesInBrackets(bytes[..2]) + Chara.GetDictionaryAsString(bytes[2..nameEnd], CHROnly, out _) + MyMath.FormatBytesInBrackets(bytes[nameEnd..]);
    }

    /// <summary>
    /// A two-byte screen position, then the text, e.g. 20 E6 00 01 FF reads as "{20}{E6}AB[STOP]".
    /// </summary>
    public string BytesToStringKaettekitaMarioBrothers(List<byte> bytes, string name, PointerReadWrite pointer)
    {
        return MyMath.FormatBytesInBrackets(bytes.Take(2).ToArray())
            + ReadByteStreamWithPointer(2, name, pointer, out _, out _, bytes.ToArray(), false, Math.Max(bytes.Count - 2, 0));
    }

    /// <summary>
    /// A line count, then that many lines, each ending with a delimiter. The text is the lines
    /// alone.
    /// </summary>
    public string ReadByteTensaiBakabon(long address, string name, PointerReadWrite pointer, out List<byte> dialogueBytes, out List<byte> dialogueBytesForDictionary)
    {
        byte[] data = ROM.DATA;
        int lineCount = Unblanked(data)[address];
        dialogueBytes = new List<byte> { (byte)lineCount };
        string text = "";
        for (int line = 0; line < lineCount; line++)
        {
            text += ReadByteStreamWithPointer(address + dialogueBytes.Count, name, pointer, out List<byte> lineBytes, out _, data);
            dialogueBytes.AddRange(lineBytes);
        }
        BlankOut(data, address, 1);
        dialogueBytesForDictionary = new List<byte>(dialogueBytes);
        return text;
    }

    /// <summary>
    /// Ends the text with the first delimiter when it has none, and puts the number of delimiters
    /// before the encoded text: "AB" with delimiter [LINE]=00 gives 01, then AB and 00.
    /// </summary>
    public List<byte> ConvertScriptToHexTensaiBakabon(string text, int entryNo, PointerReadWrite pointer, long pointerTable)
    {
        string[] delimiters = pointer.RenderFormat.Delimiter;
        if (!delimiters.Any(d => text.EndsWith(d)))
        {
            text += delimiters[0];
        }
        int lineCount = delimiters.Distinct().Sum(d => Regex.Matches(text, Regex.Escape(d)).Count);
        var bytes = ConvertScriptToHexWithDictionary(text, entryNo, pointer, pointerTable);
        bytes.Insert(0, (byte)lineCount);
        return bytes;
    }

    /// <summary>
    /// Blocks of a type byte, a two-byte little-endian length that counts itself and the data,
    /// then the data; type FF ends the entry. Block 04 holds the name, CHR text ending in FF FF.
    /// Every other byte reads as "{XX}".
    /// </summary>
    public string ReadByteMarioPicrossSNES(long address, string name, PointerReadWrite pointer, out List<byte> dialogueBytes, out List<byte> dialogueBytesForDictionary)
    {
        byte[] data = ROM.DATA;
        byte[] source = Unblanked(data);
        string text = "";
        int position = (int)address;
        while (source[position] != 0xFF)
        {
            int blockEnd = position + 1 + (source[position + 1] | source[position + 2] << 8);
            text += MyMath.FormatBytesInBrackets(source[position..(position + 3)]);
            if (source[position] == 0x04)
            {
                text += Chara.GetDictionaryAsString(source[(position + 3)..(blockEnd - 2)], CHROnly, out _);
                position = blockEnd - 2;
            }
            else
            {
                position += 3;
            }
            text += MyMath.FormatBytesInBrackets(source[position..blockEnd]);
            position = blockEnd;
        }
        text += MyMath.FormatByteInBrackets(source[position++]);
        dialogueBytes = source[(int)address..position].ToList();
        dialogueBytesForDictionary = new List<byte>(dialogueBytes);
        BlankOut(data, address, dialogueBytes.Count);
        return text;
    }

    /// <summary>
    /// Encodes the text, then sets block 04's length to what its name takes through FF FF.
    /// </summary>
    public List<byte> ConvertScriptToHexMarioPicrossSNES(string text, int entryNo, PointerReadWrite pointer, long pointerTable)
    {
        var bytes = ConvertScriptToHexWithDictionary(text, entryNo, pointer, pointerTable);
        int position = 0;
        while (position < bytes.Count && bytes[position] != 0xFF)
        {
            int blockLength = bytes[position + 1] | bytes[position + 2] << 8;
            if (bytes[position] == 0x04)
            {
                int nameEnd = position + 3;
                while (nameEnd + 1 < bytes.Count && !(bytes[nameEnd] == 0xFF && bytes[nameEnd + 1] == 0xFF))
                {
                    nameEnd++;
                }
                blockLength = nameEnd + 1 - position;
                bytes[position + 1] = (byte)blockLength;
                bytes[position + 2] = (byte)(blockLength >> 8);
            }
            position += 1 + blockLength;
        }
        return bytes;
    }
    #endregion
}
