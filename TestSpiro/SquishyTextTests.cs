using System.IO;
using Xunit;

/// <summary>
/// The rules of SquishyText: which parts of a text its find-and-replace lines reach.
/// </summary>
public class SquishyTextTests
{
    private static string Apply(string rules, bool useRegex, string text)
    {
        string file = Path.Combine(Directory.CreateTempSubdirectory("spiro").FullName, "Squishy - New.tbl");
        File.WriteAllText(file, rules);
        var squishy = new SquishyText(file, useRegex);
        squishy.ReadSquishyTextFile();
        return squishy.AddSquishyText(text);
    }

    // The second rule sees the output of the first.
    [Theory]
    [InlineData(false, "h3 (e)[e]{0e}3")]
    [InlineData(true, "h3 (3)[3]{03}3")]
    public void PlainRulesLeaveCodesAloneAndRegexRulesReachThem(bool useRegex, string expected)
    {
        Assert.Equal(expected, Apply("e=E\r\nE=3", useRegex, "he (e)[e]{0e}e"));
    }

    [Fact]
    public void ReadingStopsAtTheFirstLineWithoutEquals()
    {
        Assert.Equal("1bc", Apply("//a=9\r\na=1\r\n\r\nb=2\r\nc=3", false, "abc"));
    }
}
