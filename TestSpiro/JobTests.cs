/*
 * Runs MainManager's dump and write jobs end to end on a fresh copy of the example project for
 * each test. It then checks the dumped script.json, the bytes of rom_new.bin, and the settings
 * that the constructor loads into the static Setting.settings. DumpScript has to run first so that
 * script.json exists for TestProject.SetNewTexts to edit, and WriteScriptToROM then encodes those
 * New texts. Settings variants are made by editing the copied Settings.json before MainManager is
 * built, because building it is where the settings are read and checked.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// The two jobs, dump and write, on a copy of example/ as the start runs them.
/// </summary>
public class JobTests
{
    [Fact]
    public void DumpGivesTheTextOfEachEntry()
    {
        string folder = TestProject.Copy();
        new MainManager(folder).DumpScript();

        // Entries are keyed first by table name, then by the pointer table's address 0x10, then by
        // entry number.
        var entries = TestProject.ReadScript(folder).IndexTable["Dialogue"].PointerTable[0x10].PointerTableEntry;
        Assert.Equal(new[]
        {
            "Hello, traveler!(WAIT)[LINE]The road is long.[END]",
            "Take the key to the (COLOR){02}gate(COLOR){00}.[END]",
            "Is this the end?[END]",
            "Good night.[END]",
        }, entries.Values.Select(e => e.Text[Enums.ScriptTypes.Original][0]));
        // Locations and lengths are hex strings: the second text starts at 0x44 and spans 0x1A
        // bytes, so the next text begins at 0x44 + 0x1A = 0x5E.
        Assert.Equal("0x44", entries[1].TextLocation);
        Assert.Equal("0x1A", entries[1].ByteLength);
    }

    [Fact]
    public void WritePutsNewTextsAndPointersIntoTheNewRom()
    {
        string folder = TestProject.Copy();
        new MainManager(folder).DumpScript();
        TestProject.SetNewTexts(folder, "Dialogue", "Hi there!(WAIT)[END]", "Go.(COLOR){01}[END]", "A[END]", "B[END]");
        new MainManager(folder).WriteScriptToROM();

        byte[] rom = File.ReadAllBytes(Path.Combine(folder, "rom_new.bin"));
        // "the" is the dictionary entry 80.
        Assert.Equal(new byte[] { 0x08, 0x23, 0x00, 0x80, 0x2C, 0x1F, 0x35, 0xF0, 0xFF, 0x07, 0x29, 0x37, 0xF1, 0x01, 0xFF, 0x01, 0xFF, 0x02, 0xFF, 0xFF },
            rom.Skip(0x20).Take(20));
        // These are four little-endian pointers, and each new text starts where the previous
        // FF-terminated one ended: 0x20 + 9 = 0x29, 0x29 + 6 = 0x2F, 0x2F + 2 = 0x31.
        Assert.Equal(new byte[] { 0x20, 0x00, 0x29, 0x00, 0x2F, 0x00, 0x31, 0x00 }, rom.Skip(0x10).Take(8));
        // The write leaves the copied rom.bin identical to the example's and puts its output in
        // rom_new.bin.
        Assert.Equal(File.ReadAllBytes(Path.Combine(folder, "rom.bin")), File.ReadAllBytes(Path.Combine(TestProject.Example, "rom.bin")));
    }

    // A Write entry that reads with the dictionary but writes with the CHR table alone: "the" is
    // written as its three letters, not as the dictionary entry 80.
    [Fact]
    public void WriteEncodesWithTheWriteEntry()
    {
        string folder = TestProject.Copy(s =>
        {
            var write = TestProject.Dialogue(s).DeepClone();
            write["RenderFormat"]["DictionaryInteractions"] = new JArray("CHR");
            s["Pointers"]["Write"]["Dialogue"] = write;
        });
        new MainManager(folder).DumpScript();
        TestProject.SetNewTexts(folder, "Dialogue", "the[END]", "A[END]", "B[END]", "C[END]");
        new MainManager(folder).WriteScriptToROM();

        Assert.Equal(new byte[] { 0x2E, 0x22, 0x1F, 0xFF }, File.ReadAllBytes(Path.Combine(folder, "rom_new.bin")).Skip(0x20).Take(4));
    }

    [Fact]
    public void DumpWritesAScriptNamedWithoutAFolder()
    {
        string folder = TestProject.Copy(s => s["Scripts"]["ScriptPath"] = "script.json");
        new MainManager(folder).DumpScript();
        Assert.Contains("Good night.[END]", File.ReadAllText(Path.Combine(folder, "script.json")));
    }
}

/// <summary>
/// The rules of Setting.ReadSettingsFile.
/// </summary>
public class SettingTests
{
    [Fact]
    public void OverlappingWriteRangesThrow()
    {
        // The added range covers 0xF8 to 0x107, and building MainManager is expected to reject its
        // overlap with the configured ranges.
        string folder = TestProject.Copy(s => s["Write"]["WriteableRange"]["More"] = JObject.FromObject(new { File = "New", StartAddress = 0xF8, Size = 0x10 }));
        var e = Assert.Throws<Exception>(() => new MainManager(folder));
        Assert.Contains("within the range of", e.Message);
    }

    [Fact]
    public void WriteEntryReplacesTheReadEntryOfTheSameName()
    {
        string folder = TestProject.Copy(s =>
        {
            var write = TestProject.Dialogue(s).DeepClone();
            write["File"] = "New";
            write["PointerFormat"][0]["EntryNumber"] = 2;
            s["Pointers"]["Write"]["Dialogue"] = write;
        });
        new MainManager(folder);

        // The Read entry keeps its EntryNumber of 4 while the Write entry of the same name
        // replaces it. The single File field set on the Write entry is carried into both its
        // PointerFormat and its RenderFormat.
        Assert.Equal(4, Setting.settings.Pointers.Read["Dialogue"].PointerFormat[0].EntryNumber);
        Assert.Equal(2, Setting.settings.Pointers.Write["Dialogue"].PointerFormat[0].EntryNumber);
        Assert.Equal("New", Setting.settings.Pointers.Write["Dialogue"].PointerFormat[0].File);
        Assert.Equal("New", Setting.settings.Pointers.Write["Dialogue"].RenderFormat.File);
    }

    [Fact]
    public void WithoutWritePointersWriteTakesTheReadOnes()
    {
        string folder = TestProject.Copy(s => ((JObject)s["Pointers"]).Remove("Write"));
        new MainManager(folder);
        Assert.Equal("Original", Setting.settings.Pointers.Write["Dialogue"].PointerFormat[0].File);
    }

    [Fact]
    public void AnotherSpiroVersionThrows()
    {
        string folder = TestProject.Copy(s => s["SpiroVersion"] = 1);
        Assert.Throws<Exception>(() => new MainManager(folder));
    }
}
