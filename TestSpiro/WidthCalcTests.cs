using System;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// The line breaking and measuring of WidthCalc, with tables loaded as WriteScriptToROM loads them.
/// Every character is 8 pixels wide.
/// </summary>
public class WidthCalcTests
{
    // (WAIT) and (LINE) have expansions so that they are listed by their text.
    private const string Dict = "F0=(WAIT){F0}\r\nF2=(LINE){F2}";

    private static (TextParsing, WidthCalc) Load(string lengths = null)
    {
        string folder = TestProject.Copy();
        File.WriteAllText(Path.Combine(folder, "Dict.tbl"), Dict);
        File.WriteAllText(Path.Combine(folder, "Font - Length.tbl"),
            lengths ?? string.Join("\r\n", Enumerable.Range(0, 0x3A).Select(i => $"{i:X2}=8")));
        new MainManager(folder);
        var tp = new TextParsing();
        tp.LoadNewTableFiles(false, "Font", "Dict", false, Setting.settings.Pointers.Write["Dialogue"]);
        var w = new WidthCalc();
        w.LoadCHR("Font");
        w.LoadDictionaryTemplate("Dict");
        return (tp, w);
    }

    [Theory]
    [InlineData("Hello there", 48, "Hello[LINE]there")]
    [InlineData(@"\LineWidth=88/Hello there", 48, "Hello there")]
    [InlineData(@"\LineBreakSkip/Hello there", 48, "Hello there")]
    public void TokimekiMihoBreaksAnOverlongLine(string text, int pixelsPerLine, string expected)
    {
        var (tp, w) = Load();
        Assert.Equal(expected, w.TokimekiMihoTransAddLineBreaks(0, text, pixelsPerLine, tp.Chara, false, false));
    }

    [Theory]
    [InlineData("Hello there", 48, "Hello(LINE)there")]
    [InlineData(@"\LineWidth=88/Hello there", 48, "Hello there")]
    [InlineData(@"\LineBreakSkip/Hello there", 48, "Hello there")]
    public void MetalSladerBreaksAnOverlongLine(string text, int pixelsPerLine, string expected)
    {
        var (tp, w) = Load();
        Assert.Equal(expected, w.MetalSladerTransAddLineBreaks(0, text, pixelsPerLine, tp.Chara));
    }

    // "AB CDEF" fills the 56 pixels; a (WAIT) after it takes 8 of them from the fourth line on.
    [Theory]
    [InlineData("A(LINE)B(LINE)AB CDEF(WAIT)(LINE)A", "A(LINE)B(LINE)AB CDEF(WAIT)(LINE)A")]
    [InlineData("A(LINE)B(LINE)C(LINE)AB CDEF(WAIT)(LINE)A", "A(LINE)B(LINE)C(LINE)AB(LINE)CDEF(WAIT)(LINE)A")]
    public void MetalSladerNarrowsTheLineForAWaitFromTheFourthLine(string text, string expected)
    {
        var (tp, w) = Load();
        w.AddDictionaryEntryLength("", tp.Chara);
        w.AddDictionaryEntryLength("", tp.Chara);
        Assert.Equal(expected, w.MetalSladerTransAddLineBreaks(0, text, 56, tp.Chara));
    }

    // The template's first entry, (WAIT), is measured from its text: "AB{00}" is 16 pixels, so
    // "AB CD(WAIT)" is 56.
    [Theory]
    [InlineData(56, "AB CD(WAIT)")]
    [InlineData(48, "AB(LINE)CD(WAIT)")]
    public void DictionaryEntryLengthIsTheWidthOfItsText(int pixelsPerLine, string expected)
    {
        var (tp, w) = Load();
        w.AddDictionaryEntryLength("AB{00}", tp.Chara);
        Assert.Equal(expected, w.MetalSladerTransAddLineBreaks(0, "AB CD(WAIT)", pixelsPerLine, tp.Chara));
    }

    [Fact]
    public void DictionaryEntryWithoutAWidthIsError()
    {
        var (tp, w) = Load("00=8\r\n01=8");
        var e = Assert.Throws<Exception>(() => w.AddDictionaryEntryLength("AB", tp.Chara));
        Assert.Contains("not in length list", e.Message);
    }
}
