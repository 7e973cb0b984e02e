using System;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// How DumpScript finds the entries of a table that has one pointer for all of them.
/// </summary>
public class PointerGroupingTests
{
    // FixedSize is 0x10 for both groupings; only SingleEntryFixedSize steps by it.
    private static string[] Dump(string grouping, byte[] rom)
    {
        string folder = TestProject.Copy(s =>
        {
            TestProject.Dialogue(s)["PointerFormat"][0]["PointerGrouping"] = grouping;
            TestProject.Dialogue(s)["RenderFormat"]["FixedSize"] = 0x10;
        });
        File.WriteAllBytes(Path.Combine(folder, "rom.bin"), rom);
        new MainManager(folder).DumpScript();
        return TestProject.ReadScript(folder).IndexTable["Dialogue"].PointerTable[0x10].PointerTableEntry.Values
            .Select(e => e.TextLocation + " " + e.Text[Enums.ScriptTypes.Original][0]).ToArray();
    }

    // The pointers after the first are zeroed, so reading them would give other texts.
    [Fact]
    public void SingleReadsEachEntryWhereTheOneBeforeEnded()
    {
        byte[] rom = File.ReadAllBytes(Path.Combine(TestProject.Example, "rom.bin"));
        Array.Clear(rom, 0x12, 6);
        Assert.Equal(new[]
        {
            "0x20 Hello, traveler!(WAIT)[LINE]The road is long.[END]",
            "0x44 Take the key to the (COLOR){02}gate(COLOR){00}.[END]",
            "0x5E Is this the end?[END]",
            "0x6D Good night.[END]",
        }, Dump("Single", rom));
    }

    // Records of 0x10 bytes from 0x20, each "H", a letter and [END], padded with FF.
    [Fact]
    public void SingleEntryFixedSizeStepsByFixedSize()
    {
        byte[] rom = Enumerable.Repeat((byte)0xFF, 0x100).ToArray();
        rom[0x10] = 0x20;
        rom[0x11] = 0x00;
        for (int i = 0; i < 4; i++)
        {
            rom[0x20 + i * 0x10] = 0x08;
            rom[0x21 + i * 0x10] = (byte)(0x01 + i);
        }
        Assert.Equal(new[] { "0x20 HA[END]", "0x30 HB[END]", "0x40 HC[END]", "0x50 HD[END]" }, Dump("SingleEntryFixedSize", rom));
    }
}
