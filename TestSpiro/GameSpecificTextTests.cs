/*
 * Each test builds a 0x100-byte ROM with a three-to-four-entry text block, dumps it through
 * MainManager with a game-specific read and render type, then writes chosen New texts back.
 * DumpAndWrite runs the whole round trip on a fresh copy of the example project and returns both
 * the dumped Original texts and the written bytes from 0x20, so each test checks the text it shows
 * and the bytes it writes.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// The read and render types named after games, each dumped and written on a small project.
/// </summary>
public class GameSpecificTextTests
{
    /// <summary>
    /// Dumps a project with the given CHR table, no dictionary, pointers at 0x10 and entries from
    /// 0x20, then writes newTexts. Gives the dumped texts and the written ROM's bytes from 0x20.
    /// </summary>
    private static (string[] Texts, byte[] Written) DumpAndWrite(Action<JToken> edit, string font, byte[] pointers, byte[] text, params string[] newTexts)
    {
        string folder = TestProject.Copy(s =>
        {
            // EntryNumber is set to the number of new texts, so the dump reads exactly that many
            // entries from the table at 0x10.
            TestProject.Dialogue(s)["PointerFormat"][0]["EntryNumber"] = newTexts.Length;
            edit(TestProject.Dialogue(s));
        });
        // The 0xEE filler sits in every byte the pointers and text do not cover.
        byte[] rom = Enumerable.Repeat((byte)0xEE, 0x100).ToArray();
        pointers.CopyTo(rom, 0x10);
        text.CopyTo(rom, 0x20);
        File.WriteAllBytes(Path.Combine(folder, "rom.bin"), rom);
        // The write's output file starts as the same bytes, so anything it leaves alone still
        // matches the input.
        File.WriteAllBytes(Path.Combine(folder, "rom_new.bin"), rom);
        File.WriteAllText(Path.Combine(folder, "Font.tbl"), font);
        // An empty Dict.tbl gives a dictionary with no entries.
        File.WriteAllText(Path.Combine(folder, "Dict.tbl"), "");

        new MainManager(folder).DumpScript();
        string[] texts = TestProject.ReadScript(folder).IndexTable["Dialogue"].PointerTable[0x10].PointerTableEntry.Values
            .Select(e => e.Text[Enums.ScriptTypes.Original][0]).ToArray();
        TestProject.SetNewTexts(folder, "Dialogue", newTexts);
        new MainManager(folder).WriteScriptToROM();
        // Skipping 0x20 lines index 0 of the result up with index 0 of the text array.
        return (texts, File.ReadAllBytes(Path.Combine(folder, "rom_new.bin")).Skip(0x20).ToArray());
    }

    /// <summary>
    /// Sets the read and render types and a single delimiter; every test except Tensai Bakabon
    /// keeps the default.
    /// </summary>
    private static void Types(JToken table, string readType, string renderType, string delimiter = "[END]")
    {
        table["RenderFormat"]["DialogueReadType"] = readType;
        table["RenderFormat"]["RenderType"] = renderType;
        table["RenderFormat"]["Delimiter"] = new JArray(delimiter);
    }

    // Metal Slader pointers with lengths: 0x20 for 9 bytes, 0x29 for 2, 0x2B for 7. The last
    // card's speech settings are bytes that the CHR table knows.
    [Fact]
    public void MetalSladerNameCardShowsNameBetweenRawBytes()
    {
        // In the non-trans layout of GetAddressMetalSladerNES, pointer 40 20 20 gives address
        // (0x40 & 0x3F) << 13 | 0x20 = 0x20 and length (0x40 >> 6) << 3 | 0x20 >> 5 = 9.
        byte[] text = { 0x00, 0x03, 0x10, 0x11, 0x12, 0x00, 0x05, 0x06, 0x07, 0x10, 0x11, 0x00, 0x01, 0x10, 0x00, 0x10, 0x11, 0x12 };
        var (texts, written) = DumpAndWrite(t =>
        {
            t["PointerFormat"][0]["PointerType"] = "ThreeByteMetalSladerNESPrimary";
            t["PointerFormat"][0]["PointerLength"] = 3;
            Types(t, "HasLengthVar", "NoDictionaryMetalSladerNameCard");
        }, "10=T\r\n11=a\r\n12=d", new byte[] { 0x40, 0x20, 0x20, 0x00, 0x29, 0x40, 0x00, 0x2B, 0xE0 }, text,
            "{00}{03}Tad{00}{05}{06}{07}", "Ta", "{00}{01}T{00}{10}{11}{12}");

        Assert.Equal(new[] { "{00}{03}Tad{00}{05}{06}{07}", "Ta", "{00}{01}T{00}{10}{11}{12}" }, texts);
        // Writing the dumped texts back unchanged reproduces the original bytes.
        Assert.Equal(text, written.Take(text.Length));
    }

    // The second entry's screen position is bytes that the CHR table knows.
    [Fact]
    public void KaettekitaMarioBrothersShowsScreenPositionAsRawBytes()
    {
        byte[] text = { 0x20, 0xE6, 0x00, 0x01, 0xFF, 0x00, 0x01, 0x00, 0x01, 0xFF };
        // Pointers 20 00 and 25 00 start the entries at 0x20 and 0x25. Each entry's first two
        // bytes are shown as {..} codes, even where the table maps 00 to A and 01 to B.
        var (texts, written) = DumpAndWrite(t => Types(t, "HasDelimiter", "KaettekitaMarioBrothersNagatanienWorldIntermission", "[STOP]"),
            "00=A\r\n01=B\r\nFF=[STOP]", new byte[] { 0x20, 0x00, 0x25, 0x00 }, text, "{20}{E6}AB[STOP]", "{00}{01}AB[STOP]");

        Assert.Equal(new[] { "{20}{E6}AB[STOP]", "{00}{01}AB[STOP]" }, texts);
        Assert.Equal(text, written.Take(text.Length));
    }

    [Fact]
    public void TensaiBakabonHidesAndDerivesLineCount()
    {
        // The first byte of each entry is its line count: 02 before A[LINE]B[LINE] and 01 before
        // A[LINE]. That byte does not appear in the dumped text.
        var (texts, written) = DumpAndWrite(t => Types(t, "TensaiBakabon", "TensaiBakabon", "[LINE]"),
            "00=[LINE]\r\n10=A\r\n11=B", new byte[] { 0x20, 0x00, 0x25, 0x00 }, new byte[] { 0x02, 0x10, 0x00, 0x11, 0x00, 0x01, 0x10, 0x00 },
            "A[LINE]B[LINE]", "AB");

        Assert.Equal(new[] { "A[LINE]B[LINE]", "A[LINE]" }, texts);
        // The new text AB of the second entry is written as a count of 01, then 10 11, then a
        // closing 00.
        Assert.Equal(new byte[] { 0x02, 0x10, 0x00, 0x11, 0x00, 0x01, 0x10, 0x11, 0x00 }, written.Take(9));
    }

    [Fact]
    public void MarioPicrossSnesShowsNameAndSetsItsBlockLength()
    {
        var (texts, written) = DumpAndWrite(t => Types(t, "MarioPicrossSNES", "MarioPicrossSNES"),
            "10=A\r\n11=B", new byte[] { 0x20, 0x00 }, new byte[] { 0x00, 0x03, 0x00, 0xAA, 0x04, 0x06, 0x00, 0x10, 0x11, 0xFF, 0xFF, 0xFF },
            "{00}{03}{00}{AA}{04}{06}{00}ABA{FF}{FF}{FF}");

        Assert.Equal(new[] { "{00}{03}{00}{AA}{04}{06}{00}AB{FF}{FF}{FF}" }, texts);
        // Adding one character turns the block length byte at offset 5 from 06 into 07.
        Assert.Equal(new byte[] { 0x00, 0x03, 0x00, 0xAA, 0x04, 0x07, 0x00, 0x10, 0x11, 0x10, 0xFF, 0xFF, 0xFF }, written.Take(13));
    }
}
