/*
 * Loads CHR tables, which map byte keys to text, and dictionary tables, which map byte keys to
 * byte values, some of them control codes. Each table is cached by its resolved file path, and
 * GetDictionaryAsString turns byte strings into text by greedy longest-match lookup.
 * LoadTableFiles selects the current CHR/dictionary pair, and every forwarding property and lookup
 * then works on that pair, so it must run first. It also builds DictSortedByString indexes, which
 * group entries by their first decoded value for mapping text back to bytes. AddValueToDictionary
 * fills empty dictionary values one by one in table order, and PrintEntireDictionary dumps the
 * current tables.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

public class MyDictionary
{
    /// <summary>
    /// Tables keyed by (CHR path, dictionary path). The second part is null when no dictionary file
    /// was given, so one CHR file can pair with several dictionaries.
    /// </summary>
    readonly SortedDictionary<(string, string), Dictionaries> Dictionaries;
    /// <summary>
    /// CHR tables keyed by resolved file path, so a file is parsed only once however often
    /// LoadTableFiles selects it.
    /// </summary>
    readonly SortedDictionary<string, CHR> CHRs;

    /// <summary>
    /// Set by LoadTableFiles. The forwarding properties index with these names, so reading them
    /// before a load fails on the missing key.
    /// </summary>
    private string CurrentCHR { get; set; }
    private string CurrentDictionary { get; set; }

    public int BiggestCHRKeyArraySize
    {
        get => CHRs[CurrentCHR].BiggestCHRKeyArraySize;
        private set => CHRs[CurrentCHR].BiggestCHRKeyArraySize = value;
    }
    public int BiggestDictionaryKeyArraySize
    {
        // Returns 0 instead of throwing when the pair is not loaded yet. This happens while
        // LoadTableFiles decodes CHR entries before it has created the pair's entry.
        get
        {
            if (Dictionaries.ContainsKey((CurrentCHR, CurrentDictionary)))
            {
                return Dictionaries[(CurrentCHR, CurrentDictionary)].BiggestDictionaryKeyArraySize;
            }
            return 0;
        }
        private set => Dictionaries[(CurrentCHR, CurrentDictionary)].BiggestDictionaryKeyArraySize = value;
    }
    public SortedDictionary<byte[], ControlCodeEntry> DictControlcode
    {
        get => Dictionaries[(CurrentCHR, CurrentDictionary)].DictControlcode;
        set => Dictionaries[(CurrentCHR, CurrentDictionary)].DictControlcode = value;
    }
    public SortedDictionary<string, DictEntry> DictSortedByString
    {
        get => Dictionaries[(CurrentCHR, CurrentDictionary)].DictSortedByString;
        set => Dictionaries[(CurrentCHR, CurrentDictionary)].DictSortedByString = value;
    }
    public SortedDictionary<byte[], byte[]> DictSortByKey
    {
        get => Dictionaries[(CurrentCHR, CurrentDictionary)].DictSortByKey;
        set => Dictionaries[(CurrentCHR, CurrentDictionary)].DictSortByKey = value;
    }
    public Dictionary<byte[], byte[]> DictUnsortByKey
    {
        get => Dictionaries[(CurrentCHR, CurrentDictionary)].DictUnsortByKey;
        set => Dictionaries[(CurrentCHR, CurrentDictionary)].DictUnsortByKey = value;
    }
    public SortedDictionary<string, DictEntry> CHRSortedByString =>CHRs[CurrentCHR].DictSortedByString;

    public MyDictionary()
    {
        this.Dictionaries = new SortedDictionary<(string, string), Dictionaries>();
        this.CHRs = new SortedDictionary<string, CHR>();
    }

    public bool IsCHRValid(byte[] b)
    {
        return CHRs[CurrentCHR].ByKey.ContainsKey(b);
    }
    /// <summary>
    /// Prefers "&lt;Filename&gt;.tbl", otherwise picks the " - Original.tbl" or " - New.tbl"
    /// variant by ReadOriginal and throws if that is missing too. For example, with Filename
    /// "script", ReadOriginal false and no script.tbl, the result is "script - New.tbl".
    /// </summary>
    public static string GenerateFilename(bool ReadOriginal, string Filename)
    {
        string path;
        if (File.Exists(String.Format("{0}.tbl", Filename)))
        {
            path = String.Format("{0}.tbl", Filename);
        }
        else
        {
            path = String.Format(ReadOriginal ? @"{0} - Original.tbl" : @"{0} - New.tbl", Filename);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("File doesn't exist: " + path);
            }
        }
        return path;
    }
    /// <summary>
    /// A file or pair is parsed and indexed only the first time its path is seen. The grouping loop
    /// over dictionary entries at the end runs on every call, so values added since the last load
    /// get indexed then.
    /// </summary>
    public void LoadTableFiles(bool ReadOriginal, string CHRFile, string DictionaryFile, bool MirrorBlankDictionaryEntries)
    {
        if (String.IsNullOrEmpty(CHRFile))
        {
            throw new ArgumentNullException(nameof(CHR) + " field in settings file cannot be empty.");
        }

        this.CurrentCHR = GenerateFilename(ReadOriginal, CHRFile);
        // With no dictionary file, CurrentDictionary is null and the CHR file is read as the
        // dictionary.
        this.CurrentDictionary = String.IsNullOrEmpty(DictionaryFile) ? null : GenerateFilename(ReadOriginal, DictionaryFile);

        // Load CHR data
        if (!CHRs.ContainsKey(CurrentCHR))
        {
            CHRs.Add(CurrentCHR, new CHR());
            // ReadCHRFile fills the fields of the CHR object just added. The key size must be
            // stored before the decode below, because the decode sizes its lookup window from it.
            ReadCHRFile(CurrentCHR, out CHRs[CurrentCHR].ByKey, out CHRs[CurrentCHR].ByString, out int CHRBiggestKeyLength);
            BiggestCHRKeyArraySize = CHRBiggestKeyLength;
            this.CHRs[CurrentCHR].DictSortedByString = new SortedDictionary<string, DictEntry>();
            // Groups the CHR entries in DictSortedByString. Each key is itself in ByKey and is no
            // longer than the largest CHR key, so the decode matches the whole key and the group
            // name is the entry's own value.
            foreach (KeyValuePair<byte[], string> kv in this.CHRs[CurrentCHR].ByKey)
            {
                if (kv.Value.Length != 0)
                {
                    GetDictionaryAsString(kv.Key, new Enums.DictionaryTables[] { Enums.DictionaryTables.CHR }, out string sResult);
                    if (!CHRs[CurrentCHR].DictSortedByString.ContainsKey(sResult))
                    {
                        CHRs[CurrentCHR].DictSortedByString.Add(sResult, new DictEntry());
                    }
                    if (!CHRs[CurrentCHR].DictSortedByString[sResult].ByKey.ContainsKey(kv.Key))
                    {
                        CHRs[CurrentCHR].DictSortedByString[sResult].ByKey.Add(kv.Key, new CharEntry(kv.Key, kv.Value));
                        if (!ReadOriginal) // The original shouldn't have any duplicate values.
                        {
                            // ByString is filled only for non-original tables, so there two keys
                            // sharing one value are rejected. For original tables ByString of each
                            // group stays empty.
                            if (CHRs[CurrentCHR].DictSortedByString[sResult].ByString.ContainsKey(kv.Value))
                            {
                                throw new Exception("CHR: $" + CurrentCHR + "; CHR key: " +
                                    MyMath.FormatByteInBrackets(kv.Key) +
                                    "; CHR value: " + kv.Value + ": Duplicate value found.");
                            }
                            CHRs[CurrentCHR].DictSortedByString[sResult].ByString.Add(kv.Value, kv.Key);
                        }
                        CHRs[CurrentCHR].DictSortedByString[sResult].MaxNumberOfCharacters = Math.Max(CHRs[CurrentCHR].DictSortedByString[sResult].MaxNumberOfCharacters, kv.Value.Length);
                    }
                    else
                    {
                        throw new Exception("CHR: " + CurrentCHR + "; CHR key: " + MyMath.FormatByteInBrackets(kv.Key) + "; CHR value: '" + kv.Value + "': Duplicate key found.");
                    }
                }
            }
        }

        // Load dictionary data
        if (!Dictionaries.ContainsKey((CurrentCHR, CurrentDictionary)))
        {
            Dictionaries.Add((CurrentCHR, CurrentDictionary), new Dictionaries());
            // DictControlcode must exist before ReadDictionaryFile runs, because that method adds
            // control codes through this property for the current pair.
            this.DictControlcode = new SortedDictionary<byte[], ControlCodeEntry>(new ByteComparer());
            this.DictSortedByString = new SortedDictionary<string, DictEntry>();
            ReadDictionaryFile(string.IsNullOrEmpty(CurrentDictionary) ? CurrentCHR : CurrentDictionary, MirrorBlankDictionaryEntries,
                out Dictionary<byte[], byte[]> DictUnsortByKey, out SortedDictionary<byte[], byte[]> DictSortByKey);
            this.DictUnsortByKey = DictUnsortByKey;
            this.DictSortByKey = DictSortByKey;
        }
        // Indexes each non-empty dictionary value under the first value it decodes to through CHR,
        // or under the control code text when the key is a control code. For example, a value
        // decoding as "T" then "he" goes into group "T" with text "The", and ByString["The"] maps
        // back to its key.
        foreach (KeyValuePair<byte[], byte[]> kv in this.Dictionaries[(CurrentCHR, CurrentDictionary)].DictSortByKey)
        {
            if (kv.Value.Length != 0)
            {
                string sResult = GetDictionaryAsString(kv.Value, new Enums.DictionaryTables[] { Enums.DictionaryTables.CHR }, out string sFirstChar);
                if (DictControlcode.ContainsKey(kv.Key))
                {
                    sFirstChar = DictControlcode[kv.Key].StringRepresentation;
                }
                if (!DictSortedByString.ContainsKey(sFirstChar))
                {
                    DictSortedByString.Add(sFirstChar, new DictEntry());
                }
                if (!DictSortedByString[sFirstChar].ByKey.ContainsKey(kv.Key))
                {
                    DictSortedByString[sFirstChar].ByKey.Add(kv.Key, new CharEntry(kv.Value, sResult));
                    DictSortedByString[sFirstChar].MaxNumberOfCharacters = Math.Max(DictSortedByString[sFirstChar].MaxNumberOfCharacters, sResult.Length);
                    // Two different keys whose values decode to the same text could not be told
                    // apart when mapping text back to bytes, so that throws. The same key seen
                    // again is accepted.
                    if (DictSortedByString[sFirstChar].ByString.ContainsKey(sResult))
                    {
                        byte[] ByteVal = DictSortedByString[sFirstChar].ByString[sResult];
                        if (!ByteVal.SequenceEqual(kv.Key))
                        {
                            throw new Exception("Dictionary already contains an entry of the string value: " + sResult + ";\n"+
                                "Original: " + MyMath.FormatByteInBrackets(ByteVal) + "; Duplicate: " + MyMath.FormatByteInBrackets(kv.Key) + "\n"+
                                "Check your dictionary for duplicate values and your SquishyText files.");
                        }
                    }
                    else
                    {
                        DictSortedByString[sFirstChar].ByString.Add(sResult, kv.Key);
                    }
                }
            }
            // Counted for every key, including those with empty values, so the decode window
            // covers the longest key in the file.
            BiggestDictionaryKeyArraySize = Math.Max(BiggestDictionaryKeyArraySize, kv.Key.Length);
        }
    }

    /// <summary>
    /// Decodes b left to right. At each position it tries the longest byte run first and shrinks it
    /// until a requested table matches; bytes that match nothing are emitted one at a time as
    /// bracketed bytes. FirstCharacter receives the text of the first unit, or "" when that unit
    /// matched nothing.
    /// </summary>
    public string GetDictionaryAsString(byte[] b, Enums.DictionaryTables[] DictionaryInteractionType, out string FirstCharacter)
    {
        FirstCharacter = "";
        bool bFirstIteration = true;
        string sResult = "";
        int i = 0;
        byte[] currByteArray = null;

        // The window is the larger of the two key sizes. For example, with a largest size of 3 and
        // only 2 bytes left at i, the loop below cuts it to 2.
        int LargestByteArrayLength = Math.Max(BiggestDictionaryKeyArraySize, BiggestCHRKeyArraySize);

        while (i < b.Length)
        {
            int nLengthOfByteArray = LargestByteArrayLength;
            while (i + nLengthOfByteArray > b.Length)
            {
                nLengthOfByteArray--;
            }

            Enums.DictionaryTables ResultType = Enums.DictionaryTables.Null;
            string ResultValue = "";
            int ResultArgumentLength = 0;

            // At each length the checks run in a fixed order: control code, dictionary expansion,
            // dictionary key decoded as CHR, then CHR. A break skips the decrement, so the length
            // stays at the matched size; with no match the loop ends at 0.
            for (; ResultType == Enums.DictionaryTables.Null && nLengthOfByteArray > 0; nLengthOfByteArray--)
            {
                currByteArray = new byte[nLengthOfByteArray];
                Array.Copy(b, i, currByteArray, 0, nLengthOfByteArray);

                if (DictionaryInteractionType.Contains(Enums.DictionaryTables.ControlCode) && DictControlcode.ContainsKey(currByteArray))
                {
                    ResultType = Enums.DictionaryTables.ControlCode;
                    ResultValue = DictControlcode[currByteArray].StringRepresentation;
                    ResultArgumentLength = DictControlcode[currByteArray].CodeArgumentLength;
                    break;
                }
                if (DictionaryInteractionType.Contains(Enums.DictionaryTables.Dictionary) && DictSortByKey.ContainsKey(currByteArray) && DictSortByKey[currByteArray].Length != 0)
                {
                    ResultType = Enums.DictionaryTables.Dictionary;
                    // Dictionary values are expanded recursively with the same table set, so a
                    // value containing other dictionary keys expands in full.
                    ResultValue = GetDictionaryAsString(DictSortByKey[currByteArray], DictionaryInteractionType, out _);
                    break;
                }
                // ChrDictionary decodes the dictionary key itself through CHR rather than its
                // value, yet it reports the result as Dictionary.
                if (DictionaryInteractionType.Contains(Enums.DictionaryTables.ChrDictionary) && DictSortByKey.ContainsKey(currByteArray) && DictSortByKey[currByteArray].Length != 0)
                {
                    ResultType = Enums.DictionaryTables.Dictionary;
                    ResultValue = GetDictionaryAsString(currByteArray, new Enums.DictionaryTables[] { Enums.DictionaryTables.CHR }, out _);
                    break;
                }
                if (DictionaryInteractionType.Contains(Enums.DictionaryTables.CHR) && IsCHRValid(currByteArray))
                {
                    ResultType = Enums.DictionaryTables.CHR;
                    ResultValue = GetCHRValue(currByteArray);
                    break;
                }
                // When Null is among the requested tables, the first length that matches nothing
                // throws, so shorter runs are never tried.
                if (DictionaryInteractionType.Contains(Enums.DictionaryTables.Null))
                {
                    throw new Exception();
                }
            }
            if (ResultType != Enums.DictionaryTables.Null)
            {
                if (String.IsNullOrEmpty(ResultValue))
                {
                    throw new Exception("Found control code/dictionary/CHR value cannot be empty.");
                }
                sResult += ResultValue;
            }
            else
            {
                // After a failed search currByteArray is the one-byte run from the last try, so
                // only the byte at i is emitted.
                sResult += MyMath.FormatByteInBrackets(currByteArray[0]);
            }
            // The 0 left by a failed search becomes 1, so the scan always moves forward.
            if (nLengthOfByteArray == 0)
                nLengthOfByteArray = 1;
            i += nLengthOfByteArray;
            if (bFirstIteration)
            {
                bFirstIteration = false;
                FirstCharacter = ResultValue;
            }

            // A control code with CodeArgumentLength n is followed by n bytes read from ROM.DATA
            // at index i, each shown as a bracketed byte and each advancing i. For n = 1 after a
            // 2-byte code at i = 0, i ends at 3.
            while (ResultArgumentLength-- > 0)
            {
                if (ROM.DATA.Length > i)
                {
                    sResult += MyMath.FormatByteInBrackets(ROM.DATA[i++]);
                }
                else
                {
                    throw new Exception("String ends to early. Control code expected an argument.");
                }
            }
        }
        return sResult;
    }

    /// <summary>
    /// Returns the CHR text for an exact key, or the key as bracketed bytes when it is absent.
    /// </summary>
    public string GetCHRValue(byte[] b)
    {
        if (!CHRs[CurrentCHR].ByKey.ContainsKey(b))
        {
            return MyMath.FormatByteInBrackets(b);
        }
        return CHRs[CurrentCHR].ByKey[b];
    }

    /// <summary>
    /// Same lookup as above, with Found telling whether the key was in the table.
    /// </summary>
    public string GetCHRValue(byte[] b, out bool Found)
    {
        Found = true;
        if (!CHRs[CurrentCHR].ByKey.ContainsKey(b))
        {
            Found = false;
            return MyMath.FormatByteInBrackets(b);
        }
        return CHRs[CurrentCHR].ByKey[b];
    }
    /// <summary>
    /// Reverse lookup through the CHR file's ByString. Key is an empty array and the result is
    /// false when Entry is unknown. If several lines share one value, the last of them read decides
    /// the key.
    /// </summary>
    public bool GetCHRByteValue(string Entry, out byte[] Key)
    {
        Key = new byte[0];
        bool b = CHRs[CurrentCHR].ByString.ContainsKey(Entry);
        if (b)
        {
            Key = CHRs[CurrentCHR].ByString[Entry];
        }
        return b;
    }
    /// <summary>
    /// The text before the separator is a hex key and the rest is the value. Lines with an empty
    /// value are dropped without a duplicate check, and BiggestKeyLength ends as the longest key
    /// seen.
    /// </summary>
    private void ReadCHRFile(string CHRPath, out SortedDictionary<byte[], string> CHRByKey, out SortedDictionary<string, byte[]> CHRByValue, out int BiggestKeyLength)
    {
        if (Global.Verbose)
        {
            Console.WriteLine("Reading CHR file: " + CHRPath);
        }
        if (!File.Exists(CHRPath))
        {
            throw new FileNotFoundException("The table file doesn't exist in the path: " + CHRPath + ".");
        }
        CHRByKey = new SortedDictionary<byte[], string>(new ByteComparer());
        CHRByValue = new SortedDictionary<string, byte[]>();
        BiggestKeyLength = 0;
        using (FileStream fs = File.Open(CHRPath, FileMode.Open, FileAccess.Read))
        {
            using (StreamReader s = new StreamReader(fs, System.Text.Encoding.UTF8))
            {
                // Splits on each character of Constants.txt_newline and drops empty pieces, so
                // blank lines never reach the loop.
                string[] lines = s.ReadToEnd().Split(Constants.txt_newline.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in lines)
                {
                    if (Global.Debug)
                    {
                        Console.WriteLine(item);
                    }
                    // A line without the separator, such as a comment, holds no entry.
                    if (!item.Contains(Constants.SEPARATOR))
                    {
                        continue;
                    }
                    byte[] key = GetHexValueFromFileLine(item);
                    string value = GetStringFromFileLine(item);
                    if (value != String.Empty)
                    {
                        if (!CHRByKey.ContainsKey(key))
                        {
                            // Braces and parentheses are rejected because dictionary lines use
                            // them to mark byte values and control codes, and AddSquishyText
                            // splits text on them.
                            if (value.Contains("{") || value.Contains("}") 
                                || value.Contains("(") || value.Contains(")"))
                            {
                                throw new Exception("You cannot use special characters in the CHR file. You used the following special character for the value "
                                    + MyMath.DecToHex(key, Prefix.X) + ": " + value);
                            }
                            CHRByKey[key] = value;
                            CHRByValue[value] = key;
                            BiggestKeyLength = Math.Max(BiggestKeyLength, key.Length);
                        }
                        else
                        {
                            throw new Exception("Duplicate key " + MyMath.FormatByteInBrackets(key) + ".");
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Narrows each char to its low 8 bits and decodes the resulting bytes as UTF-8; chars above
    /// 0xFF lose their high byte.
    /// </summary>
    private static string ProperEncoding(string utf8String)
    {
        byte[] bytes = new byte[utf8String.Length];
        for (int i = 0; i < utf8String.Length; i++)
        {
            bytes[i] = (byte)utf8String[i];
        }
        return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
    }

    /// <summary>
    /// dictUnsortByKey keeps the entries as read and sortedTable holds a ByteComparer-sorted copy.
    /// A duplicate key throws.
    /// </summary>
    private void ReadDictionaryFile(string filename, bool mirrorBlankDictionaryEntries, out Dictionary<byte[], byte[]> dictUnsortByKey, out SortedDictionary<byte[], byte[]> sortedTable)
    {
        if (!File.Exists(filename))
        {
            throw new FileNotFoundException("The table file doesn't exist in the path: " + filename);
        }

        dictUnsortByKey = new Dictionary<byte[], byte[]>(new ByteComparer());
        sortedTable = new SortedDictionary<byte[], byte[]>(new ByteComparer());
        using (StreamReader s = new StreamReader(filename, System.Text.Encoding.UTF8, true))
        {
            string[] lines = s.ReadToEnd().Split(Constants.txt_newline.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in lines)
            {
                if (item.Contains(Constants.SEPARATOR))
                {
                    if (dictUnsortByKey.ContainsKey(GetHexValueFromFileLine(item)))
                    {
                        throw new Exception("Duplicate key found: " + item);
                    }
                    string value = GetStringFromFileLine(item);
                    byte[] key = GetHexValueFromFileLine(item);
                    // A value with both parentheses is a control code. For a value of
                    // "{0102}(wait)<1>", cmd is "(wait)" with 1 argument byte, and stripping the
                    // (..), <..> and braces leaves "0102" to parse as hex.
                    if (value.Contains("(") && value.Contains(")"))
                    {
                        int OpenParen = value.LastIndexOf('(');
                        string cmd = value.Substring(OpenParen, value.LastIndexOf(')') - OpenParen + 1);
                        // A "<n>" on the line gives the number of argument bytes.
                        int CodeArguments;
                        if (item.Contains("<"))
                        {
                            // Only the first "<...>" on the line counts, and text in it that is
                            // not an integer makes int.Parse throw.
                            CodeArguments = int.Parse(item.Split('<', '>')[1]);
                        }
                        else
                        {
                            CodeArguments = 0;
                        }
                        value = Regex.Replace(value, @"(\(.*?\))|(\<.*?\>)|\{|\}", "");
                        DictControlcode.Add(key, new ControlCodeEntry(cmd, CodeArguments));
                        dictUnsortByKey.Add(key, MyMath.HexToBytes(value));
                    }
                    else if (value.Contains("{"))
                    {
                        value = value.Replace("{", "").Replace("}", "");
                        dictUnsortByKey.Add(key, MyMath.HexToBytes(value));
                    }
                    else if (mirrorBlankDictionaryEntries)
                    {
                        // Reached when the value is neither a control code nor braced and
                        // mirroring is on. The key then maps to itself, after an empty key is
                        // replaced by a new one-byte array.
                        if (key.Length == 0)
                        {
                            key = new byte[1];
                        }
                        dictUnsortByKey.Add(key, key);
                    }
                    else
                    {
                        // The empty value is skipped by LoadTableFiles and GetDictionaryAsString
                        // until AddValueToDictionary fills it.
                        dictUnsortByKey.Add(key, new byte[0]);
                    }
                }
            }
        }
        // The sorted copy is built after reading, so both tables hold the same pairs.
        foreach (var kv in dictUnsortByKey)
        {
            sortedTable.Add(kv.Key, kv.Value);
        }
    }

    /// <summary>
    /// Output has three sections: dictionary values decoded through CHR only, control code strings,
    /// and raw CHR pairs. An empty value prints as nothing after its key.
    /// </summary>
    public string PrintEntireDictionary()
    {
        string sResult = "";
        sResult += "\n//Dictionary\n";
        foreach (var kv in DictSortByKey)
        {
            sResult += MyMath.DecToHex(kv.Key, Prefix.X) + ": " + GetDictionaryAsString(DictSortByKey[kv.Key], new Enums.DictionaryTables[] { Enums.DictionaryTables.CHR }, out _) + "\n";
        }

        sResult += "\n//Control codes\n";
        foreach (var kv in DictControlcode)
        {
            sResult += MyMath.DecToHex(kv.Key, Prefix.X) + ": " + kv.Value.StringRepresentation + "\n";
        }

        sResult += "\n//CHR\n";
        foreach (var kv in CHRs[CurrentCHR].ByKey)
        {
            sResult += MyMath.DecToHex(kv.Key, Prefix.X) + ": " + kv.Value + "\n";
        }

        return sResult;
    }

    /// <summary>
    /// Stores the given bytes as the value of the key at position UnsortedIndex of DictUnsortByKey,
    /// in both key tables, then advances the index kept for this CHR/dictionary pair.
    /// DictSortedByString is not updated here; the next LoadTableFiles call indexes the new value.
    /// </summary>
    public void AddValueToDictionary(byte[] addEntryToDictionary)
    {
        if (string.IsNullOrEmpty(CurrentDictionary))
        {
            throw new Exception("A dictionary value cannot be added to a dictionary of an unspecified name.\nSet IsDictionary to false or set DictionaryFile.");
        }

        int nIndexCounter = Dictionaries[(CurrentCHR,CurrentDictionary)].UnsortedIndex;
        // For example, with 3 entries the calls fill positions 0, 1 and 2, and a fourth call
        // throws.
        if (DictUnsortByKey.Count <= nIndexCounter)
        {
            throw new Exception(String.Format("AddValueToDictionary: failed to add dictionary value of the UnsortedIndex of {0} ({1}). ",
                MyMath.DecToHex(nIndexCounter, Prefix.X, 2), nIndexCounter) +
                "Make sure your dictionary file has enough entries to complement the currently read dictionary.");
        }
        KeyValuePair<byte[], byte[]> kv = DictUnsortByKey.ElementAt(nIndexCounter);
        Dictionaries[(CurrentCHR, CurrentDictionary)].DictSortByKey[kv.Key] = addEntryToDictionary;
        Dictionaries[(CurrentCHR, CurrentDictionary)].DictUnsortByKey[kv.Key] = addEntryToDictionary;
        Dictionaries[(CurrentCHR, CurrentDictionary)].UnsortedIndex++;
    }

    /// <summary>
    /// The key is the hex text before the first separator. The separator index is found in the
    /// ProperEncoding form of the line but applied to the line itself.
    /// </summary>
    private static byte[] GetHexValueFromFileLine(string str)
    {
        string encoding = ProperEncoding(str);
        int SeparatorIndex = encoding.IndexOf(Constants.SEPARATOR);
        string hexstr = str.Substring(0, SeparatorIndex);
        return MyMath.HexToBytes(hexstr);
    }
    /// <summary>
    /// Everything after the first separator, including any later separators.
    /// </summary>
    private static string GetStringFromFileLine(string str)
    {
        string encoding = ProperEncoding(str);
        int SeparatorIndex = encoding.IndexOf(Constants.SEPARATOR);
        return str.Substring(SeparatorIndex + Constants.SEPARATOR.Length);
    }
}
