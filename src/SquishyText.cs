/*
 * Loads find/replace pairs from a text file and applies them in order to dialogue text.
 * Parenthesized, square-bracketed and braced segments are left untouched unless regex mode is on.
 * ReadSquishyTextFile must run before AddSquishyText, or the text comes back unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

[assembly: InternalsVisibleTo("TestSpiro")]
public class SquishyText
{
    private string FileName { get; set; }
    private bool UseRegex { get; set; }
    /// <summary>
    /// Pairs in file order. AddSquishyText applies them in this order, each on the result of the
    /// previous one.
    /// </summary>
    private List<SquishyTextEntry> l_SquishyText { get; set; }

    public SquishyText(string FileName, bool UseRegex)
    {
        if (String.IsNullOrEmpty(FileName))
        {
            throw new Exception();
        }
        this.FileName = FileName;
        this.UseRegex = UseRegex;
        this.l_SquishyText = new List<SquishyTextEntry>();
    }

    /// <summary>
    /// Reading stops at the first line without Constants.SEPARATOR, so a blank line ends the list.
    /// Lines starting with "//" are skipped, and only the first two parts of a split line are used.
    /// </summary>
    public void ReadSquishyTextFile()
    {
        using (StreamReader sr = new StreamReader(FileName))
        {
            string line = "";
            while (!sr.EndOfStream && (line = sr.ReadLine()).Contains(Constants.SEPARATOR))
            {
                if (!line.StartsWith("//"))
                {
                    string[] split = line.Split(Constants.SEPARATOR);
                    l_SquishyText.Add(new SquishyTextEntry(split[0], split[1]));
                }
            }
        }
    }
    public string AddSquishyText(string DialogueEntry)
    {
        string output = "";
        if (l_SquishyText.Count != 0)
        {
            // The capture groups make Regex.Split keep bracketed segments as their own pieces. For
            // "Hi (wait) you" the pieces are "Hi ", "(wait)" and " you".
            foreach (string piece in Regex.Split(DialogueEntry, @"(\(.*?\))|(\[.*?\])|({.*?})").Where(s => s != String.Empty).ToArray())
            {
                string tempResult = piece;
                // Without UseRegex, bracketed pieces pass through unchanged; with it, every piece,
                // brackets included, is rewritten.
                if (UseRegex || !Regex.IsMatch(piece, @"(\(.*?\))|(\[.*?\])|({.*?})"))
                {
                    foreach (SquishyTextEntry entry in l_SquishyText)
                    {
                        if (UseRegex)
                        {
                            tempResult = Regex.Replace(tempResult, entry.Find, entry.Replace);
                        }
                        else
                        {
                            tempResult = tempResult.Replace(entry.Find, entry.Replace);
                        }
                    }
                }
                output += tempResult;
            }
        }
        else
        {
            // With no entries loaded, the text is returned as given.
            output = DialogueEntry;
        }
        return output;
    }
}

public struct SquishyTextEntry
{
    public string Find { get; private set; }
    public string Replace { get; private set; }
    public SquishyTextEntry(string Find, string Replace)
    {
        this.Find = Find;
        this.Replace = Replace;
    }
}
