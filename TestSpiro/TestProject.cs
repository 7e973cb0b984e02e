using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

// MainManager sets the process's working directory and the settings are static, so tests run one
// at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Small projects for the tests: copies of example/, with their settings, tables and ROM changed.
/// </summary>
internal static class TestProject
{
    public static readonly string Example = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../example"));

    /// <summary>
    /// A copy of example/ in a new temporary folder, its Settings.json changed by edit.
    /// </summary>
    public static string Copy(Action<JObject> edit = null)
    {
        string folder = Directory.CreateTempSubdirectory("spiro").FullName;
        foreach (string file in Directory.GetFiles(Example, "*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(folder, Path.GetRelativePath(Example, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        if (edit != null)
        {
            string path = Path.Combine(folder, "Settings.json");
            JObject settings = JObject.Parse(File.ReadAllText(path));
            edit(settings);
            File.WriteAllText(path, settings.ToString());
        }
        return folder;
    }

    /// <summary>
    /// The example's one table, "Dialogue".
    /// </summary>
    public static JToken Dialogue(JObject settings) => settings["Pointers"]["Read"]["Dialogue"];

    public static ScriptIndexTable ReadScript(string folder)
    {
        return JsonConvert.DeserializeObject<ScriptIndexTable>(File.ReadAllText(Path.Combine(folder, "script", "script.json")));
    }

    /// <summary>
    /// Sets the New text of each entry of the first pointer table, in entry order, and saves the script.
    /// </summary>
    public static void SetNewTexts(string folder, string table, params string[] texts)
    {
        var script = ReadScript(folder);
        var entries = script.IndexTable[table].PointerTable.Values.First().PointerTableEntry;
        for (int i = 0; i < texts.Length; i++)
        {
            entries[i].Text[Enums.ScriptTypes.New] = new() { texts[i] };
        }
        File.WriteAllText(Path.Combine(folder, "script", "script.json"), JsonConvert.SerializeObject(script));
    }
}
