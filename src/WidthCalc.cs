/*
 * Measures translated dialogue in pixels and inserts line breaks so each line fits a text box.
 * LoadCHR reads a per-character width table from a "<name> - Length.tbl" file.
 * LoadDictionaryTemplate queues the byte keys of a dictionary template; each later
 * AddDictionaryEntryLength call measures one entry's text and stores that width under the next
 * queued key, building the control-code width table. Two wrapping methods split an entry into
 * word, space and control-code tokens, precompute every token's width, then walk the tokens
 * tracking the width used on the current line. LoadCHR must run before any measuring call, and the
 * control-code table must be filled before the NEWLINE-emitting wrapper meets parenthesised codes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

class WidthCalc
{
    string Filename { get; set; }
    /// <summary>
    /// Byte-array keys need the ByteComparer, because SortedDictionary's default comparer cannot
    /// order byte[] and would throw on the second insert.
    /// </summary>
    SortedDictionary<byte[], int> CHRLengthlookup { get; set; }
    /// <summary>
    /// Filled only by AddDictionaryEntryLength and read by the NEWLINE wrapper to size
    /// parenthesised codes.
    /// </summary>
    SortedDictionary<byte[], int> ControlCodeLengthlookup { get; set; }
    /// <summary>
    /// FIFO of template keys; each AddDictionaryEntryLength call pairs with the next key, so
    /// entries must be measured in template-file order.
    /// </summary>
    Queue<byte[]> DictionaryKeys { get; set; }


    public WidthCalc()
    {
    }

    /// <summary>
    /// Builds the file name by appending " - Length.tbl", e.g. "font" becomes "font - Length.tbl".
    /// Each line is "&lt;hex bytes&gt;&lt;SEPARATOR&gt;&lt;width&gt;"; a repeated key makes Add
    /// throw, and a line without the separator makes Substring throw.
    /// </summary>
    public void LoadCHR(string FilenamePart)
    {
        Filename = FilenamePart + " - Length.tbl";
        // A fresh table per call, so loading a second file replaces the first rather than merging.
        CHRLengthlookup = new SortedDictionary<byte[], int>(new ByteComparer());

        if (!File.Exists(Filename))
        {
            throw new Exception("File doesn't exist: " + Filename);
        }

        using (FileStream Source = File.Open(Filename, FileMode.Open, FileAccess.Read))
        using (StreamReader sr = new StreamReader(Source, Encoding.UTF8))
        {
            // Splitting on every character of txt_newline and dropping empty pieces means blank
            // lines and CR/LF pairs yield no entries.
            string[] split = sr.ReadToEnd().Split(Constants.txt_newline.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            foreach (string entry in split)
            {
                byte[] key = GetHexValueFromFileLine(entry);


                int val = ParseLengthFileLine(entry);
                CHRLengthlookup.Add(key, val);
            }
        }
    }

    /// <summary>
    /// The parameter is replaced by the generated template path; no existence check is made, so a
    /// missing file surfaces as File.Open's exception.
    /// </summary>
    public void LoadDictionaryTemplate(string Filename)
    {
        Filename = MyDictionary.GenerateFilename(false, Filename);


        DictionaryKeys = new Queue<byte[]>();
        // Resetting both the key queue and the control-code table here means earlier measured
        // widths are discarded on reload.
        ControlCodeLengthlookup = new SortedDictionary<byte[], int>(new ByteComparer());

        using (FileStream fileStream = File.Open(Filename, FileMode.Open, FileAccess.Read))
        using (StreamReader sr = new StreamReader(fileStream, Encoding.UTF8))
        {
            string[] split = sr.ReadToEnd().Split(Constants.txt_newline.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            foreach (string entry in split)
            {
                //Comment lines do not have anything to calculate
                if (!entry.StartsWith("//"))
                {
                    // Only the key before the separator is kept; the rest of the line is measured
                    // later through AddDictionaryEntryLength.
                    byte[] key = GetHexValueFromFileLine(entry);
                    DictionaryKeys.Enqueue(key);
                }
            }
        }
    }

    /// <summary>
    /// Wraps an entry with [LINE] markers, counting lines per page. Options come as "\name/" groups
    /// before the text, e.g. "\LineWidth=200/Hello" overrides the width to 200 and leaves "Hello"
    /// to wrap.
    /// </summary>
    public string TokimekiMihoTransAddLineBreaks(int entryNumber, string dialogueEntry, int pixelsPerLine, MyDictionary chara, bool autoEdgeLinebreak, bool adjustForCursor)
    {
        // For "\LineWidth=200/Hello" this gives ["LineWidth=200", "Hello"]; a plain entry gives
        // one piece, so the option loop is skipped.
        string[] split = dialogueEntry.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
        // Removes each lazy backslash-to-slash group, so option text never reaches measurement or
        // output.
        dialogueEntry = Regex.Replace(dialogueEntry, @"\\.*?/", "");
        bool LineBreakSkip = false;
        bool LineWidthAfterwards = false;
        string newScriptEntry = "";
        if (split.Length > 1)
        {
            foreach (string s in split)
            {
                if (s.StartsWith("LineWidth"))
                {
                    string[] seg = s.Split('=');
                    pixelsPerLine = int.Parse(seg[1]);
                }
                else if (s.Equals("LineBreakSkip"))
                {
                    // LineBreakSkip returns the stripped text unwrapped, and break stops any later
                    // options from being read.
                    newScriptEntry = dialogueEntry;
                    LineBreakSkip = true;
                    break;
                }
                else if (s.Equals("LineAfterwards"))
                {
                    LineWidthAfterwards = true;
                    break;
                }
            }
        }

        if (!LineBreakSkip)
        {
            // Split keeps the captured delimiters as tokens: parenthesised, braced and
            // angle-bracket codes, [LINE], [NEXT], [STOP], and whitespace runs not inside ( ) or [
            // ]. "Hi there[LINE]Bye" becomes "Hi", " ", "there", "[LINE]", "Bye".
            string[] words = new Regex(@"(\(.*?\))|(\s+(?![^\(]*\))(?![^\[]*\]))|({.*?})|(\<.*?\>)|(\[LINE\])|(\[NEXT\])|(\[STOP\])").Split(dialogueEntry).Where(s => s != String.Empty).ToArray();
            // Pixel width per token, indexed in step with words.
            int[] ValuesLength = new int[words.Length];

            for (int i = 0; i < words.Length; i++)
            {
                string word = words[i];

                //Control codes
                if (word[0] == '(' || word[0] == '<' || word[0] == '{')
                {
                    if (word[0] == '(')
                    {
                        ValuesLength[i] = 0;
                    }
                    else if (word[0] == '<')
                    {
                        ValuesLength[i] += 0;
                    }
                    continue;
                }


                // Bracketed names such as "[LINE]" stay one unit and everything else is single
                // characters; every unit must map to bytes through chara and those bytes must be
                // in the width table, otherwise an exception names the entry or the key.
                foreach (string c in new Regex(@"(\[.*?\])|(.)").Split(word).Where(s => s != String.Empty).ToArray())
                {
                    byte[] CHRbytes;
                    if (chara.GetCHRByteValue(c, out CHRbytes))
                    {
                        if (CHRLengthlookup.ContainsKey(CHRbytes))
                        {
                            ValuesLength[i] += CHRLengthlookup[CHRbytes];
                        }
                        else
                        {
                            throw new Exception("Length calc lookup key does not exist: " + MyMath.DecToHex(CHRbytes) + ".");
                        }
                    }
                    else
                    {
                        throw new Exception("Entry no #" + entryNumber + ". Unable to insert the following string: \"" + c + "\".");
                    }
                }
            }


            chara.GetCHRByteValue(" ", out byte[] Space);
            // Throws KeyNotFoundException if the space character's bytes are missing from the
            // width table.
            int SpaceLength = CHRLengthlookup[Space];

            chara.GetCHRByteValue(" ", out byte[] hyphen);
            int HyphenLength = CHRLengthlookup[hyphen];


            // Kept so the cursor narrowing on the fourth line can be undone on the next line.
            int OriginalPixelsPerLine = pixelsPerLine;
            bool NewLine = false;
            int CurrentLength = 0;
            bool NextWord = false;

            // currentLine counts lines of the page from 1 to 4; reaching maxLineNo wraps it back
            // to 1.
            int maxLineNo = 5;
            int currentLine = 1;
            // Appends one [LINE] per line left in the page; with currentLine 2 it adds 3 markers,
            // then restarts the count.
            void PadOutLine()
            {
                int FillUntilLimit = maxLineNo - currentLine;
                for (int j = 0; j < FillUntilLimit; j++)
                {
                    newScriptEntry += "[LINE]";
                }

                currentLine = 1;
            }

            // Going from 3 to 4 with adjustForCursor narrows the line by 8 px, e.g. 200 to 192;
            // going from 4 to 5 wraps to 1 and restores the full width.
            void IncrementCurrentLine()
            {
                currentLine++;
                if (currentLine == maxLineNo)
                {
                    currentLine = 1;
                }

                if (currentLine == 4 & adjustForCursor)
                {
                    pixelsPerLine = OriginalPixelsPerLine - 8;
                }
                else
                {
                    pixelsPerLine = OriginalPixelsPerLine;
                }
                 
            }


            //value for words where autologebreak has to be uniquely handled, typically for something or else when it adds too many linebreaks.
            bool SkipAutoLineBreak = false;
            bool AdditionalLineSpace = false;
            // Matches tokens holding ( ) or { } codes; used to look past zero-width codes when
            // deciding whether a break or a space is still needed.
            Regex EndregexExclude = new Regex(@"(\(.*?\))|({.*?})");
            for (int ptrWords = 0; ptrWords < words.Length; ptrWords++)
            {
                string currWord = words[ptrWords];

                // With the LineAfterwards option, [STOP] first fills the rest of the page with
                // empty lines.
                if (currWord == "[STOP]" & LineWidthAfterwards)
                {
                    PadOutLine();
                }

                if (currWord == "[LINE]")
                {
                    // Set only by an exact-fit break on the token just before; the game has
                    // already wrapped, so the source [LINE] is dropped.
                    if (SkipAutoLineBreak)
                    {
                        SkipAutoLineBreak = false;
                        continue;
                    }
                    else
                    {
                        NewLine = true;
                        NextWord = false;
                    }
                }
                else if (currWord == "[NEXT]")
                    CurrentLength = 0;
                else if (currWord == "(PAGE)")
                {
                    CurrentLength = 0;
                    // Set to 0, not 1, so the next IncrementCurrentLine brings the count to 1.
                    currentLine = 0;
                    pixelsPerLine = OriginalPixelsPerLine;
                }

                SkipAutoLineBreak = false;
                // True when a word ends exactly at the line width and edge breaking is enabled:
                // e.g. width 200, used 190, word 10.
                bool AutoEdgedLinebreak = ((CurrentLength + ValuesLength[ptrWords] == pixelsPerLine) && !AdditionalLineSpace) && autoEdgeLinebreak;

                if (CurrentLength + ValuesLength[ptrWords] > pixelsPerLine | AutoEdgedLinebreak)
                {
                    NewLine = true;
                }

                // When a word wraps after a space token, the space already written is removed and
                // its width given back, so no line ends in a space.
                if (NewLine && !AutoEdgedLinebreak && ptrWords > 0 && words[ptrWords - 1] == " ")
                {
                    newScriptEntry = newScriptEntry.Substring(0, newScriptEntry.Length - 1);
                    CurrentLength -= SpaceLength;
                }


                if (!NewLine & autoEdgeLinebreak && currWord != " " && AutoEdgedLinebreak)
                {
                    NewLine = true;
                }


                if (NewLine)
                {
                    if (!AutoEdgedLinebreak && newScriptEntry.EndsWith(" ") && HyphenLength == 0)
                    {
                        newScriptEntry = newScriptEntry.TrimEnd();
                        CurrentLength -= SpaceLength;
                    }

                    // Scans from the current token over following ( ) or { } codes, stopping at
                    // [LINE]; a break is emitted only if something remains, so no break precedes
                    // only trailing codes.
                    int ptrWords2 = ptrWords - 1;
                    do
                    {
                        ptrWords2++;
                    } while (ptrWords2 < words.Length && (EndregexExclude.Match(words[ptrWords2]).Success && words[ptrWords2] != "[LINE]"));


                    // Exact fit: no marker is written because the game wraps itself; setting -10
                    // for a 10 px word makes the count 0 once the word is added below, and
                    // SkipAutoLineBreak drops a [LINE] that comes right after.
                    if (AutoEdgedLinebreak & autoEdgeLinebreak)
                    {
                        NewLine = false;
                        CurrentLength = -ValuesLength[ptrWords];
                        IncrementCurrentLine();
                        SkipAutoLineBreak = true;
                    }
                    else if (ptrWords2 < words.Length )
                    {
                        if (!AdditionalLineSpace)
                        {
                            // Generated [LINE] markers replace the source ones, which are never
                            // copied through.
                            newScriptEntry += "[LINE]";
                            CurrentLength += HyphenLength;
                            IncrementCurrentLine();
                            //Since it added a line already, we don't really need to add more
                        } else
                        {
                            PadOutLine();
                            

                            AdditionalLineSpace = false;
                        }
                        CurrentLength = 0;
                    }
                    
                    NewLine = false;
                }


                //ignore control codes for [LINE] and [NEXT]
                if (currWord != "[LINE]")
                {
                    //if a word is coming up, then make an extra space
                    if (currWord == " " && ptrWords + 1 < ValuesLength.Length && EndregexExclude.Match(words[ptrWords + 1]).Success)
                    {
                        NextWord = true;

                    }
                    else
                    {
                        // A space at the start of a line (used width 0) is dropped.
                        if (CurrentLength != 0 || currWord != " ")
                        {
                            newScriptEntry += currWord;
                            CurrentLength += ValuesLength[ptrWords];
                        }

                        if (NextWord && ptrWords + 1 < ValuesLength.Length)
                        {
                            if (!EndregexExclude.Match(words[ptrWords + 1]).Success)
                            {
                                newScriptEntry += " ";
                                CurrentLength += SpaceLength;
                                NextWord = false;


                            }
                        }
                    }


                }
            }
        }

        
        // Output holding either angle bracket is rejected, whether it came from the LineBreakSkip
        // path or from wrapping, since angle tokens are copied through unchanged.
        if (newScriptEntry.Contains('<') || newScriptEntry.Contains('>'))
        {
            throw new Exception("Script cannot contain < or > after autolinebreaking. Something's off.");
        }


        return newScriptEntry;


    }

    /// <summary>
    /// Wraps an entry with Constants.NEWLINE, narrowing lines for portraits, waits and end quotes.
    /// Options "LineWidth=", "LineBreakSkip" and "LineWidthPortraitShowing" use the same "\name/"
    /// form as the [LINE] wrapper.
    /// </summary>
    public string MetalSladerTransAddLineBreaks(int EntryNumber, string DialogueEntry, int PixelsPerLine, MyDictionary chara, bool InGameAutoLineBreak = false)
    {
        string[] split = DialogueEntry.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
        DialogueEntry = Regex.Replace(DialogueEntry, @"\\.*?/", "");
        bool LineBreakSkip = false;
        string newScriptEntry = "";
        bool PortraitShowing = false;
        if (split.Length > 1)
        {
            foreach (string s in split)
            {
                if (s.StartsWith("LineWidth="))
                {
                    string[] seg = s.Split('=');
                    PixelsPerLine = int.Parse(seg[1]);
                }
                else if (s.Equals("LineBreakSkip"))
                {
                    newScriptEntry = DialogueEntry;
                    LineBreakSkip = true;
                    break;
                }
                else if (s.Equals("LineWidthPortraitShowing"))
                {
                    PortraitShowing = true;
                    break;
                }
            }
        }

        if (!LineBreakSkip)
        {
            string[] words;
            if (InGameAutoLineBreak)
            {
                // With in-game wrapping, "(End quote)" is not split off; it stays inside the
                // adjacent token and is measured as part of it.
                words = new Regex(@"(\((?!End quote).*?\))|(\s+(?![^\(]*\))(?![^\[]*\]))|({.*?})").Split(DialogueEntry).Where(s => s != String.Empty).ToArray();
            }
            else
            {
                words = new Regex(@"(\(.*?\))|(\s+(?![^\(]*\))(?![^\[]*\]))|({.*?})").Split(DialogueEntry).Where(s => s != String.Empty).ToArray();
            }
            int[] ValuesLength = new int[words.Length];

            for (int i = 0; i < words.Length; i++)
            {
                string word = words[i];

                //Control codes
                if (word[0] == '(')
                {
                    // A parenthesised token must be a known dictionary string; its width is the
                    // measured length stored for the first key of its ByKey entries.
                    if (!chara.DictSortedByString.ContainsKey(word))
                    {
                        throw new Exception("The following is not a valid control code: " + word + ".");
                    }
                    byte[] key = chara.DictSortedByString[word].ByKey.ElementAt(0).Key;
                    if (!ControlCodeLengthlookup.ContainsKey(key))
                    {
                        throw new Exception("The following id not in the control code length lookup: " + MyMath.FormatByteInBrackets(key));
                    }
                    ValuesLength[i] = ControlCodeLengthlookup[key];
                }
                else if (word[0] != '{')
                {
                    // Inside a word, parenthesised codes such as an attached "(End quote)" take
                    // their width from the control-code table; other units take character widths.
                    foreach (string c in new Regex(@"(\(.*?\))|(\[.*?\])|(.)").Split(word).Where(s => s != String.Empty).ToArray())
                    {
                        if (c[0] == '(')
                        {
                            if (!chara.DictSortedByString.ContainsKey(c))
                            {
                                throw new Exception("The following is not a valid control code: " + c + ".");
                            }
                            ValuesLength[i] += ControlCodeLengthlookup[chara.DictSortedByString[c].ByKey.ElementAt(0).Key];
                        }
                        else
                        {
                            byte[] CHRbytes;
                            if (chara.GetCHRByteValue(c, out CHRbytes))
                            {
                                ValuesLength[i] += CHRLengthlookup[CHRbytes];
                            }
                            else
                            {
                                throw new Exception("Entry no #" + EntryNumber + ". Unable to insert the following string: \"" + c + "\".");
                            }
                        }
                    }
                }
            }

            chara.GetCHRByteValue(" ", out byte[] Space);
            int SpaceLength = CHRLengthlookup[Space];
            // Lines used in the current box; it drives the wait lookahead and the end-of-entry
            // reserve.
            int LineCount = 1;

            int OriginalPixelsPerLine = PixelsPerLine;
            bool NewLine = false;
            int CurrentLength = 0;
            bool NextWord = false;
            bool WaitFlag = false;
            bool PortraitDisplay = false;
            bool AdjustForEndquote = false;

            // With a 200 px base: portrait gives 136, a pending wait 192 (portrait takes
            // precedence), and an end quote takes 8 more, e.g. 128 with portrait.
            int GetLengthOfTextbox()
            {
                int length = OriginalPixelsPerLine;
                if (PortraitDisplay)
                {
                    length = OriginalPixelsPerLine - 64;
                }
                else if (WaitFlag)
                {
                    length = OriginalPixelsPerLine - 8;
                }

                if (AdjustForEndquote)
                {
                    length -= 8;
                }
                return length;
            }

            //set when the remaining words reach the end of the entry
            bool EndOfEntry = false;
            // Width from the current token to the end of the entry, computed only when the entry
            // ends within the current run.
            int RemainingLength = 0;
            Regex EndregexExclude;
            if (InGameAutoLineBreak)
            {
                EndregexExclude = new Regex(@"(\((?!End quote).*?\))|({.*?})");
            }
            else
            {
                EndregexExclude = new Regex(@"(\(.*?\))|({.*?})");
            }

            for (int ptrWords = 0; ptrWords < words.Length; ptrWords++)
            {
                // The portrait option narrows the box once, before the first token.
                if (PortraitShowing)
                {
                    PortraitDisplay = true;
                    PixelsPerLine = GetLengthOfTextbox();
                    PortraitShowing = false;
                }

                string currWord = words[ptrWords];

                //the game breaks the line by itself, so leading spaces and newlines are dropped
                if (InGameAutoLineBreak && CurrentLength == 0 && ptrWords != 0 && (currWord == " " || currWord == Constants.NEWLINE))
                {
                    continue;
                }

                EndOfEntry = false;
                RemainingLength = 0;

                // The wait and end-quote narrowing lasts one token; it is cleared here and
                // recomputed unless the lookahead below sets it again.
                if (WaitFlag)
                {
                    WaitFlag = false;
                    PixelsPerLine = GetLengthOfTextbox();
                }

                if (AdjustForEndquote)
                {
                    AdjustForEndquote = false;
                    PixelsPerLine = GetLengthOfTextbox();
                }

                // From the fourth line on, looks past codes that directly follow this token
                // (stopping at ':', NEWLINE or (WAIT)); if a (WAIT) is found, 8 px are kept free.
                if (!WaitFlag && LineCount > 3)
                {
                    int ptrWait = ptrWords;
                    do
                    {
                        ptrWait++;
                    } while (ptrWait < words.Length && EndregexExclude.Match(words[ptrWait]).Success && words[ptrWait] != "(WAIT)" && !words[ptrWait].Contains(":") && words[ptrWait] != Constants.NEWLINE);

                    if (ptrWait < words.Length && words[ptrWait] == "(WAIT)")
                    {
                        WaitFlag = true;
                        PixelsPerLine = GetLengthOfTextbox();
                    }
                }

                if (InGameAutoLineBreak)
                {
                    // An end quote inside or just after this token (past codes, before ':' or
                    // NEWLINE) reserves 8 px; tokens containing a space skip the lookahead.
                    if (currWord.Contains("(End quote)"))
                    {
                        AdjustForEndquote = true;
                        PixelsPerLine = GetLengthOfTextbox();
                    }
                    else if (!currWord.Contains(" "))
                    {
                        int ptrQuote = ptrWords;
                        do
                        {
                            ptrQuote++;
                        } while (ptrQuote < words.Length && EndregexExclude.Match(words[ptrQuote]).Success && !words[ptrQuote].Contains("(End quote)") && !words[ptrQuote].Contains(":") && words[ptrQuote] != Constants.NEWLINE);

                        if (ptrQuote < words.Length && words[ptrQuote].Contains("(End quote)"))
                        {
                            AdjustForEndquote = true;
                            PixelsPerLine = GetLengthOfTextbox();
                        }
                    }
                }

                //Control codes
                if (currWord[0] == '(')
                {
                    // Codes with ':' or an end quote start width counting again and cancel a
                    // pending space.
                    if (currWord.Contains(":") || currWord.Contains("(End quote)"))
                    {
                        CurrentLength = 0;
                        NextWord = false;
                    }

                    if (currWord.Contains("(End quote)"))
                    {
                        LineCount++;
                    }

                    if (currWord == Constants.NEWLINE)
                    {
                        CurrentLength = 0;
                        LineCount++;
                        NextWord = false;
                    }

                    // Portrait on or off changes the box width and starts the line count over at
                    // 1.
                    if (currWord == "(CODE 10 Portrait)")
                    {
                        PortraitDisplay = true;
                        PixelsPerLine = GetLengthOfTextbox();
                        LineCount = 1;
                    }
                    else if (currWord == "(CODE 11)")
                    {
                        PortraitDisplay = false;
                        PixelsPerLine = GetLengthOfTextbox();
                        LineCount = 1;
                    }
                }

                //length of the whole word up to the next space
                if (!NewLine && currWord != " " && currWord[0] != '(' && currWord[0] != '{')
                {
                    // Adds up widths up to the next space, ':' token or NEWLINE. Example: used 180
                    // of 200, "word" 16 and an attached "(X)" 8 make a 24 px run; it exceeds the
                    // token alone and 204 > 200, so the line breaks before the word.
                    int ptrEnd = ptrWords;
                    int WordLength = 0;
                    while (ptrEnd < words.Length && words[ptrEnd] != " " && !words[ptrEnd].Contains(":") && words[ptrEnd] != Constants.NEWLINE)
                    {
                        WordLength += ValuesLength[ptrEnd];
                        ptrEnd++;
                    }

                    // Reaching the end means this run finishes the entry; its width becomes the
                    // remainder for the reserve check.
                    if (ptrEnd == words.Length)
                    {
                        EndOfEntry = true;
                        RemainingLength = WordLength;
                    }

                    if (WordLength > ValuesLength[ptrWords] && CurrentLength + WordLength > PixelsPerLine)
                    {
                        CurrentLength = 0;
                        NewLine = true;
                    }
                }

                if (!NewLine)
                {
                    int ptrNext = ptrWords;
                    // Codes themselves add no remainder; a word adds its width plus the codes
                    // glued to it.
                    if (!EndregexExclude.Match(words[ptrNext]).Success && !EndOfEntry)
                    {
                        RemainingLength += ValuesLength[ptrNext];
                        ptrNext++;
                        while (ptrNext < words.Length && EndregexExclude.Match(words[ptrNext]).Success && words[ptrNext] != " " && words[ptrNext] != Constants.NEWLINE)
                        {
                            RemainingLength += ValuesLength[ptrNext];
                            ptrNext++;
                        }

                        if (ptrNext == words.Length)
                        {
                            EndOfEntry = true;
                        }
                    }

                    bool Overflow = CurrentLength + ValuesLength[ptrWords] > PixelsPerLine;
                    if (Overflow)
                    {
                        NewLine = true;
                    }
                    else if (LineCount >= 3 && !WaitFlag && EndOfEntry && !PortraitDisplay && CurrentLength + RemainingLength > PixelsPerLine - 8)
                    {
                        if (Global.Debug)
                        {
                            Console.WriteLine("Autolinebreak: end of line; Entryno: " + EntryNumber + ".");
                        }
                        NewLine = true;
                    }
                }

                // Before a break, a trailing space is removed only when a NEWLINE follows past
                // codes.
                if (NewLine && newScriptEntry.Length > 0 && newScriptEntry[newScriptEntry.Length - 1] == ' ')
                {
                    int ptrNewline = ptrWords;
                    do
                    {
                        ptrNewline++;
                    } while (ptrNewline < words.Length && EndregexExclude.Match(words[ptrNewline]).Success && words[ptrNewline] != Constants.NEWLINE);

                    if (ptrNewline < words.Length && words[ptrNewline] == Constants.NEWLINE)
                    {
                        newScriptEntry = newScriptEntry.Substring(0, newScriptEntry.Length - 1);
                        CurrentLength -= SpaceLength;
                    }
                }

                if (NewLine)
                {
                    if (newScriptEntry.EndsWith(" "))
                    {
                        newScriptEntry = newScriptEntry.TrimEnd();
                    }

                    // Skips following end-quote code tokens, then writes a NEWLINE unless the
                    // entry is exhausted or the token reached contains ':'.
                    int ptrWords2 = ptrWords - 1;
                    do
                    {
                        ptrWords2++;
                    } while (ptrWords2 < words.Length && EndregexExclude.Match(words[ptrWords2]).Success && !words[ptrWords2].Contains(":") && words[ptrWords2] != Constants.NEWLINE && words[ptrWords2].Contains("(End quote)"));

                    if (ptrWords2 < words.Length && !words[ptrWords2].Contains(":"))
                    {
                        newScriptEntry += Constants.NEWLINE;
                        CurrentLength = 0;
                        LineCount++;
                    }
                    NewLine = false;
                }

                // Exact fit with in-game wrapping: the count is set negative so adding this token
                // leaves 0, and no NEWLINE is written.
                if (InGameAutoLineBreak && CurrentLength + ValuesLength[ptrWords] == PixelsPerLine)
                {
                    CurrentLength = -ValuesLength[ptrWords];
                }

                // Spaces at the start of a line are dropped; a space before a code is deferred
                // until after the code, as in the [LINE] wrapper.
                if (CurrentLength != 0 || currWord != " ")
                {
                    //if a word is coming up, then make an extra space
                    if (currWord == " " && ptrWords + 1 < ValuesLength.Length && EndregexExclude.Match(words[ptrWords + 1]).Success)
                    {
                        NextWord = true;
                    }
                    else
                    {
                        newScriptEntry += currWord;
                        CurrentLength += ValuesLength[ptrWords];

                        if (NextWord && ptrWords + 1 < ValuesLength.Length && !EndregexExclude.Match(words[ptrWords + 1]).Success)
                        {
                            newScriptEntry += " ";
                            CurrentLength += SpaceLength;
                            NextWord = false;
                        }

                        // A token carrying an end quote closes the line, so counting restarts
                        // after it.
                        if (currWord.Contains("(End quote)"))
                        {
                            CurrentLength = 0;
                            NextWord = false;
                        }
                    }
                }
            }
        }

        return newScriptEntry;
    }

    /// <summary>
    /// Strips braced codes, then measures the text by taking at each position the shortest prefix
    /// chara recognises, e.g. "[A]" tries "[", "[A", "[A]". If no prefix matches, a bare Exception
    /// is thrown.
    /// </summary>
    public void AddDictionaryEntryLength(string Line, MyDictionary Chara)
    {
        int len = 0;
        Line = Regex.Replace(Line, @"{.*?}", "");
        for (int i = 0; i < Line.Length; i++)
        {
            string character;
            int subStrLen = 0;
            byte[] CHRbytes;
            do
            {
                if (++subStrLen > Line.Length - i) throw new Exception();
                character = Line.Substring(i, subStrLen);
            } while (!Chara.GetCHRByteValue(character, out CHRbytes));


            if (!CHRLengthlookup.ContainsKey(CHRbytes))
            {
                throw new Exception("CHR key not in length list: $#" + String.Format("{0:X2}", MyMath.GetValueOfBytes(CHRbytes)) + ". Make sure the value is in the length file.");
            }

            len += CHRLengthlookup[CHRbytes];
            // Skips the rest of a multi-character unit; the loop's own increment covers the final
            // character.
            i += character.Length - 1;
        }
        // Stores the width under the next template key; an empty queue makes Dequeue throw, and a
        // key already measured makes Add throw.
        ControlCodeLengthlookup.Add(DictionaryKeys.Dequeue(), len);
    }


    /// <summary>
    /// Hex text before the first separator, converted to bytes.
    /// </summary>
    byte[] GetHexValueFromFileLine(string Str)
    {
        int indexOfSeparator = Str.IndexOf(Constants.SEPARATOR);
        return MyMath.HexToBytes(Str.Substring(0, indexOfSeparator));

    }

    //the text after the separator
    int ParseLengthFileLine(string str)
    {
        // int.Parse throws FormatException when the width text is not an integer.
        int indexOfSeparator = str.IndexOf(Constants.SEPARATOR);
        return int.Parse(str.Substring(indexOfSeparator + Constants.SEPARATOR.Length));
    }
}
