/*
 * Checks where WriteScriptToROM places encoded texts and their pointers, through a helper that
 * dumps the copied project, sets the New texts, writes, and returns rom_new.bin. Settings edits
 * shape each layout: two small writeable ranges, out-of-order packing, a shared pointer, or a
 * separate file for the pointer table.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// Where WriteScriptToROM puts each entry's bytes and pointer.
/// </summary>
public class WritePlacementTests
{
    private static byte[] Write(string folder, params string[] texts)
    {
        new MainManager(folder).DumpScript();
        TestProject.SetNewTexts(folder, "Dialogue", texts);
        new MainManager(folder).WriteScriptToROM();
        return File.ReadAllBytes(Path.Combine(folder, "rom_new.bin"));
    }

    // Two ranges of 8 bytes, at 0x20 and 0x40.
    private static void TwoRanges(JObject s)
    {
        // Shrinks the Text range to 8 bytes, adds a second 8-byte range at 0x40 in the New file,
        // and lets write region 0 use both.
        s["Write"]["WriteableRange"]["Text"]["Size"] = 8;
        s["Write"]["WriteableRange"]["More"] = JObject.FromObject(new { File = "New", StartAddress = 0x40, Size = 8 });
        s["Write"]["WriteRegion"][0]["WriteableAddressRanges"] = new JArray("Text", "More");
    }

    // Sizes 2, 6, 4 and 3: the 6 and 4 fill the ranges, the 3 follows the 4, and the 2 fills the
    // gap left after the 6.
    [Fact]
    public void OutOfOrderPutsLongestFirstAndFillsEarlierGaps()
    {
        string folder = TestProject.Copy(s =>
        {
            TwoRanges(s);
            TestProject.Dialogue(s)["PointerFormat"][0]["StoreOutOfOrderToSaveSpace"] = true;
        });
        byte[] rom = Write(folder, "A[END]", "ABCDE[END]", "ABC[END]", "AB[END]");

        // The 6-byte text takes 0x20 to 0x25. The 4-byte one does not fit the 2 bytes left, so it
        // goes to 0x40, the 3-byte one follows at 0x44, and the 2-byte one fills 0x26.
        Assert.Equal(new byte[] { 0x26, 0x00, 0x20, 0x00, 0x40, 0x00, 0x44, 0x00 }, rom.Skip(0x10).Take(8));
        Assert.Equal(new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0xFF, 0x01, 0xFF }, rom.Skip(0x20).Take(8));
        Assert.Equal(new byte[] { 0x01, 0x02, 0x03, 0xFF, 0x01, 0x02, 0xFF, 0xFF }, rom.Skip(0x40).Take(8));
    }

    [Fact]
    public void TextFittingNoRangeIsError()
    {
        string folder = TestProject.Copy(TwoRanges);
        // A ten-byte text fits neither eight-byte range.
        var e = Assert.Throws<Exception>(() => Write(folder, "A[END]", "ABCDEFGHI[END]", "A[END]", "A[END]"));
        Assert.Contains("Not enough space", e.Message);
    }

    // Entries 0 and 2 point to the same text, so the dump marks entry 2 SamePointerAs entry 0.
    [Fact]
    public void SamePointerAsTakesThePointerOfTheEntryItNames()
    {
        string folder = TestProject.Copy(s => s["Misc"]["MultiplePointersReferencingAString"] = true);
        string original = Path.Combine(folder, "rom.bin");
        byte[] bytes = File.ReadAllBytes(original);
        // Entry 2's pointer low byte becomes 0x20, the address that entry 0 points at.
        bytes[0x14] = 0x20;
        File.WriteAllBytes(original, bytes);
        byte[] rom = Write(folder, "Hi[END]", "Go[END]", "Unused[END]", "B[END]");

        // Entry 2's own text is not written, and the others are packed from 0x20 at 3, 3 and 2
        // bytes.
        Assert.Equal(new byte[] { 0x20, 0x00, 0x23, 0x00, 0x20, 0x00, 0x26, 0x00 }, rom.Skip(0x10).Take(8));
        Assert.Equal(new byte[] { 0x08, 0x23, 0xFF, 0x07, 0x29, 0xFF, 0x02, 0xFF, 0xFF }, rom.Skip(0x20).Take(9));
    }

    [Fact]
    public void PointersGoToThePointerTablesOwnFile()
    {
        string folder = TestProject.Copy(s =>
        {
            s["Files"]["Pointers"] = "pointers.bin";
            s["Misc"]["GetFileToWritePointerFromPointersField"] = true;
            var write = TestProject.Dialogue(s).DeepClone();
            write["File"] = "Pointers";
            s["Pointers"]["Write"]["Dialogue"] = write;
        });
        // A zeroed pointer file long enough to hold the four pointers at 0x10.
        File.WriteAllBytes(Path.Combine(folder, "pointers.bin"), new byte[0x20]);
        byte[] rom = Write(folder, "A[END]", "B[END]", "C[END]", "D[END]");

        Assert.Equal(new byte[] { 0x20, 0x00, 0x22, 0x00, 0x24, 0x00, 0x26, 0x00 }, File.ReadAllBytes(Path.Combine(folder, "pointers.bin")).Skip(0x10).Take(8));
        // rom_new.bin keeps the example's original pointers.
        Assert.Equal(new byte[] { 0x20, 0x00, 0x44, 0x00, 0x5E, 0x00, 0x6D, 0x00 }, rom.Skip(0x10).Take(8));
    }
}
