/*
 * Loads the JSON settings into the static settings field and rejects any version other than 2. It
 * then normalizes pointer definitions: each entry's file name is pushed down into its formats, and
 * write pointers start from the read ones. Finally it rejects writeable ranges that overlap on the
 * same file.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using static Constants;
using static Enums;

[assembly: InternalsVisibleTo("TestSpiro")]
public static class Setting
{
    /// <summary>
    /// Null until ReadSettingsFile has run.
    /// </summary>
    public static Root settings;
    public static void ReadSettingsFile(string settingsFilePath)
    {
        settings = JsonConvert.DeserializeObject<Root>(File.ReadAllText(settingsFilePath));
        if (settings.SpiroVersion != 2)
        {
            throw new Exception();
        }

        ProcessFileMarkers(settings.Pointers.Read, out Dictionary<string, PointerReadWrite> ReadCollection);
        ProcessFileMarkers(settings.Pointers.Write, out Dictionary<string, PointerReadWrite> WriteCollection);
        settings.Pointers.Read = ReadCollection;
        // Write starts as a copy of the processed Read entries. Write entries then replace those
        // of the same name or are added, so a pointer named only under Read is also written.
        settings.Pointers.Write = new Dictionary<string, PointerReadWrite>(ReadCollection);
        foreach (KeyValuePair<string, PointerReadWrite> kv in WriteCollection)
        {
            if (settings.Pointers.Write.ContainsKey(kv.Key))
            {
                settings.Pointers.Write[kv.Key] = kv.Value;
            }
            else
            {
                settings.Pointers.Write.Add(kv.Key, kv.Value);
            }
        }

        // Ensure the space given to write a story line doesn't interfere with another's space.
        foreach (var FirstWR in settings.Write.WriteableRange)
        {
            foreach (var SecondWR in settings.Write.WriteableRange)
            {
                // Every ordered pair of distinct ranges on the same file is checked as half-open
                // [start, start+size). For A at 100 size 50 and B at 140 size 20, B starts inside
                // A and this throws; B at 150 only touches A's end and passes.
                if (FirstWR.Key != SecondWR.Key && FirstWR.Value.File == SecondWR.Value.File)
                {
                    long nFirstWRStart = FirstWR.Value.StartAddress;
                    long nSecondWRStart = SecondWR.Value.StartAddress;
                    long nFirstWREnd = FirstWR.Value.StartAddress + FirstWR.Value.Size;
                    long nSecondWREnd = SecondWR.Value.StartAddress + SecondWR.Value.Size;
                    
                    if ((nSecondWRStart >= nFirstWRStart && nSecondWRStart < nFirstWREnd)
                        || (nSecondWREnd > nFirstWRStart && nSecondWREnd < nFirstWREnd))
                    {
                        throw new Exception(FirstWR.Key + " within the range of " + SecondWR.Key);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Moves an entry's File down to each of its PointerFormat items and its RenderFormat, then
    /// clears the entry's own File. Entries whose File is "" are added as given, and a null input
    /// gives an empty result.
    /// </summary>
    public static void ProcessFileMarkers(Dictionary<string, PointerReadWrite> pw, out Dictionary<string, PointerReadWrite> coll)
    {
        if (pw == null)
        {
            coll = new Dictionary<string, PointerReadWrite>();
            return;
        }
        coll = new Dictionary<string, PointerReadWrite>();
        foreach (var val in pw)
        {
            if (val.Value.File != "")
            {
                PointerReadWrite updater = val.Value.Clone();
                foreach (PointerFormat pointerFormat in updater.PointerFormat)
                {
                    pointerFormat.File = updater.File;
                }
                updater.RenderFormat.File = updater.File;
                updater.File = "";
                coll.Add(val.Key, updater);
            }
            else
            {
                coll.Add(val.Key, val.Value);
            }
        }
    }
}
