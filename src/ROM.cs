using System.Collections.Generic;
using System.IO;

/// <summary>
/// The bytes of every file in the settings' Files, keyed by file id.
/// </summary>
public static class ROM
{
    public static Dictionary<string, byte[]> ALL = new Dictionary<string, byte[]>();
    public static string CURRENT_ROM;
    /// <summary>
    /// The current file's bytes; null when that id has no bytes.
    /// </summary>
    public static byte[] DATA => CURRENT_ROM != null && ALL.TryGetValue(CURRENT_ROM, out byte[] data) ? data : null;

    /// <summary>
    /// A file that does not exist is held as null; its user reports it.
    /// </summary>
    public static void ReadRoms()
    {
        ALL = new Dictionary<string, byte[]>();
        foreach (var file in Setting.settings.Files)
        {
            ALL[file.Key] = File.Exists(file.Value) ? File.ReadAllBytes(file.Value) : null;
        }
    }
}
