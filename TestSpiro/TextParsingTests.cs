/*
 * Checks TextParsing against tables written into a copied project. It covers decoding a byte
 * stream into table notation, encoding that text back to the same bytes, rejecting text it cannot
 * encode, reading fixed-size records that carry their own length, and blanking out read text after
 * a dump. Building MainManager loads the edited settings into Setting.settings and sets the
 * working directory to the copy, which is why TextParsing can then load the tables by the bare
 * names Font and Dict.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// Decoding entries with the tables, encoding text back, and the blanking out of read text.
/// </summary>
public class TextParsingTests
{
    // The bytes of the example in the tables' notation, then a byte after the delimiter.
    private static readonly byte[] Bytes = { 0x80, 0x0A, 0xF1, 0x03, 0xF0, 0x01, 0xFE, 0x7E, 0xFF, 0x55 };
    private const string Text = "AB (SPEED){03}(WAIT)B[LINE]{7E}[STOP]";

    // CHR 00=A, 01=B, 0A=space, FE=[LINE], FF=[STOP]; F0=(WAIT), F1=(SPEED)<1>, 80={0001}.
    private static PointerReadWrite ExampleTables()
    {
        // [STOP] is made the delimiter so that reading ends at the FF byte, before the trailing
        // 0x55.
        string folder = TestProject.Copy(s => TestProject.Dialogue(s)["RenderFormat"]["Delimiter"] = new JArray("[STOP]"));
        File.WriteAllText(Path.Combine(folder, "Font.tbl"), "00=A\r\n01=B\r\n0A= \r\nFE=[LINE]\r\nFF=[STOP]");
        File.WriteAllText(Path.Combine(folder, "Dict.tbl"), "F0=(WAIT)\r\nF1=(SPEED)<1>\r\n80={0001}");
        new MainManager(folder);
        return Setting.settings.Pointers.Read["Dialogue"];
    }

    /// <summary>
    /// With readOriginal true the tables are loaded for decoding. With false they are loaded for
    /// encoding, where MyDictionaryTests show that a value held by two keys is an error.
    /// </summary>
    private static TextParsing Load(bool readOriginal, PointerReadWrite pointer)
    {
        var tp = new TextParsing();
        tp.LoadNewTableFiles(readOriginal, "Font", "Dict", false, pointer);
        return tp;
    }

    [Fact]
    public void ExampleReadsAndEncodesBack()
    {
        var pointer = ExampleTables();
        string text = Load(true, pointer).ReadByteStreamWithPointer(0, "Dialogue", pointer, out var read, out var forDictionary, Bytes);

        Assert.Equal(Text, text);
        // read holds the bytes up to and including the delimiter, nine of them, while
        // forDictionary stops before the delimiter at eight.
        Assert.Equal(Bytes.Take(9), read);
        Assert.Equal(Bytes.Take(8), forDictionary);
        Assert.Equal(Bytes.Take(9), Load(false, pointer).ConvertScriptToHexWithDictionary(Text, 0, pointer, 0x10));
    }

    [Fact]
    public void UnknownCodeAndUnmatchedTextAreErrorsWhenEncoding()
    {
        var pointer = ExampleTables();
        var tp = Load(false, pointer);

        // The second argument is the entry identifier that the error message is expected to carry,
        // here 42.
        var code = Assert.ThrowsAny<Exception>(() => tp.ConvertScriptToHexWithDictionary("A(FOO)B", 42, pointer, 0x10));
        Assert.Contains("42", code.Message);
        Assert.Contains("(FOO)", code.Message);
        var text = Assert.ThrowsAny<Exception>(() => tp.ConvertScriptToHexWithDictionary("ABxyz", 42, pointer, 0x10));
        Assert.Contains("42", text.Message);
        Assert.Contains("xyz", text.Message);
    }

    // Records of three bytes from 0x20; a delimiter inside a record does not end it.
    [Fact]
    public void LengthVarEntryIsItsLengthParsedWhole()
    {
        string folder = TestProject.Copy(s =>
        {
            TestProject.Dialogue(s)["PointerFormat"][0]["PointerGrouping"] = "SingleEntryFixedSize";
            TestProject.Dialogue(s)["PointerFormat"][0]["EntryNumber"] = 2;
            TestProject.Dialogue(s)["RenderFormat"]["DialogueReadType"] = "HasLengthVar";
            TestProject.Dialogue(s)["RenderFormat"]["FixedSize"] = 3;
        });
        byte[] rom = File.ReadAllBytes(Path.Combine(folder, "rom.bin"));
        // The six bytes fill the two three-byte records at 0x20 and 0x23, replacing what the
        // example had there.
        new byte[] { 0x01, 0xFF, 0x80, 0xF1, 0x02, 0x02 }.CopyTo(rom, 0x20);
        File.WriteAllBytes(Path.Combine(folder, "rom.bin"), rom);
        new MainManager(folder).DumpScript();

        var entries = TestProject.ReadScript(folder).IndexTable["Dialogue"].PointerTable[0x10].PointerTableEntry;
        Assert.Equal(new[] { "0x20 A[END]the {01}{FF}{80}", "0x23 (COLOR){02}B {F1}{02}{02}" },
            entries.Values.Select(e => $"{e.TextLocation} {e.Text[Enums.ScriptTypes.Original][0]} {e.Text[Enums.ScriptTypes.Bytes][0]}"));
        // Reading a three-byte entry at 0xFE from this ROM is expected to throw.
        Assert.ThrowsAny<Exception>(() => new TextParsing().ReadByteStreamWithPointerInSize(new Entry { MasterPointerAddresses = 0xFE, MasterLength = 3 }, rom));
    }

    // Entries 0 and 1 point at the first text; the second text (0x44) is not pointed at.
    [Fact]
    public void BlankOutOverwritesReadTextAndSharedPointerStillReadsIt()
    {
        string folder = TestProject.Copy(s =>
        {
            s["Misc"]["BlankOutTextDataAfterRead"] = true;
            s["Misc"]["BlankOutByte"] = 0xEE;
            s["Misc"]["MultiplePointersReferencingAString"] = true;
        });
        byte[] rom = File.ReadAllBytes(Path.Combine(folder, "rom.bin"));
        // The second pointer's low byte becomes 0x20, so entries 0 and 1 both point at 0x20 and
        // the text at 0x44 is left unpointed.
        rom[0x12] = 0x20;
        File.WriteAllBytes(Path.Combine(folder, "rom.bin"), rom);
        new MainManager(folder).DumpScript();

        var entries = TestProject.ReadScript(folder).IndexTable["Dialogue"].PointerTable[0x10].PointerTableEntry;
        Assert.Equal("Hello, traveler!(WAIT)[LINE]The road is long.[END]", entries[0].Text[Enums.ScriptTypes.Original][0]);
        Assert.Equal(0, entries[1].SamePointerAs.EntryNo);
        Assert.Equal(entries[0].Text[Enums.ScriptTypes.Bytes], entries[1].Text[Enums.ScriptTypes.Bytes]);
        Assert.Equal("Good night.[END]", entries[3].Text[Enums.ScriptTypes.Original][0]);

        // The expected blanked file fills the read texts with 0xEE: from 0x20 up to 0x44, then
        // from 0x5E up to 0x79, which covers the texts at 0x5E and 0x6D. The unpointed text at
        // 0x44 keeps its bytes.
        Array.Fill(rom, (byte)0xEE, 0x20, 0x44 - 0x20);
        Array.Fill(rom, (byte)0xEE, 0x5E, 0x79 - 0x5E);
        Assert.Equal(rom, File.ReadAllBytes(Path.Combine(folder, "rom.bin.blanked")));
    }
}
