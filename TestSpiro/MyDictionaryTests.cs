using System;
using System.IO;
using Xunit;

/// <summary>
/// The rules of MyDictionary for table files: what a CHR table may hold, which file a name means,
/// and how many dictionary values fit.
/// </summary>
public class MyDictionaryTests
{
    private static string Folder(string font)
    {
        string folder = TestProject.Copy();
        File.AppendAllText(Path.Combine(folder, "Font.tbl"), "\r\n" + font);
        return folder;
    }

    [Theory]
    [InlineData("(")]
    [InlineData(")")]
    [InlineData("{")]
    [InlineData("}")]
    public void ChrValueWithCodeCharacterIsError(string character)
    {
        string folder = Folder("3A=x" + character);
        var e = Assert.Throws<Exception>(() => new MyDictionary().LoadTableFiles(false, Path.Combine(folder, "Font"), null, false));
        Assert.Contains("special character", e.Message);
    }

    // Only a New table is encoded from, so only there must a value have one key.
    [Theory]
    [InlineData(false, true)]
    [InlineData(true, false)]
    public void TwoKeysWithOneValueInANewTableIsError(bool readOriginal, bool throws)
    {
        string folder = Folder("3A=A");
        var e = Record.Exception(() => new MyDictionary().LoadTableFiles(readOriginal, Path.Combine(folder, "Font"), null, false));
        Assert.Equal(throws, e != null);
        Assert.True(e == null || e.Message.Contains("Duplicate value"));
    }

    // Dict.tbl has three slots, F0, F1 and 80, filled in that order.
    [Fact]
    public void AddingPastTheLastDictionarySlotIsError()
    {
        string folder = TestProject.Copy();
        var chara = new MyDictionary();
        chara.LoadTableFiles(false, Path.Combine(folder, "Font"), Path.Combine(folder, "Dict"), false);
        chara.AddValueToDictionary(new byte[] { 0x01 });
        chara.AddValueToDictionary(new byte[] { 0x02 });
        chara.AddValueToDictionary(new byte[] { 0x03 });
        Assert.Equal(new byte[] { 0x01 }, chara.DictSortByKey[new byte[] { 0xF0 }]);
        Assert.Equal(new byte[] { 0x03 }, chara.DictSortByKey[new byte[] { 0x80 }]);
        var e = Assert.Throws<Exception>(() => chara.AddValueToDictionary(new byte[] { 0x04 }));
        Assert.Contains("enough entries", e.Message);
    }

    // Without a dictionary file the CHR table is the dictionary, so 80 is no longer "the".
    [Fact]
    public void LoadingWithoutADictionaryFileDropsTheEarlierOne()
    {
        string folder = TestProject.Copy();
        var chara = new MyDictionary();
        var tables = new[] { Enums.DictionaryTables.Dictionary, Enums.DictionaryTables.CHR };
        chara.LoadTableFiles(true, Path.Combine(folder, "Font"), Path.Combine(folder, "Dict"), false);
        Assert.Equal("the", chara.GetDictionaryAsString(new byte[] { 0x80 }, tables, out _));
        chara.LoadTableFiles(true, Path.Combine(folder, "Font"), null, false);
        Assert.Equal("{80}", chara.GetDictionaryAsString(new byte[] { 0x80 }, tables, out _));
    }

    [Fact]
    public void GenerateFilenamePrefersThePlainTable()
    {
        string name = Path.Combine(TestProject.Copy(), "Font");
        File.WriteAllText(name + " - New.tbl", "01=A");
        Assert.Equal(name + ".tbl", MyDictionary.GenerateFilename(false, name));
        File.Delete(name + ".tbl");
        Assert.Equal(name + " - New.tbl", MyDictionary.GenerateFilename(false, name));
        Assert.Throws<FileNotFoundException>(() => MyDictionary.GenerateFilename(true, name));
    }
}
