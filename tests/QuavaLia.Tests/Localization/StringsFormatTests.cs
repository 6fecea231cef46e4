using QuavaLia.Core.Localization;

namespace QuavaLia.Tests.Localization;

public class StringsFormatTests
{
    [Theory]
    [InlineData(1, "1 match for “tea”")]
    [InlineData(3, "3 matches for “tea”")]
    public void TableTextTakesPositionalAndNamedArguments(int n, string expected)
    {
        // L.HistorySearchMatches, in English whatever the current language.
        var template = Strings.Lookup(UiLanguage.En, "historySearchMatches");
        Assert.Equal(expected, Strings.FormatTemplate(template, [n, "tea"], [("n1Es", n == 1 ? "" : "es")]));
    }

    [Theory]
    [InlineData("{1}-{0}", "b-a")]
    [InlineData("{{0}} {{{0}}}", "{0} {a}")]      // doubled braces are literal
    [InlineData("{3} {who} {x}", "{3} Q {x}")]     // unknown tokens stay as written
    [InlineData("[{2}]", "[]")]                    // a null argument is empty
    public void PlaceholderRules(string template, string expected)
    {
        Assert.Equal(expected, Strings.FormatTemplate(template, ["a", "b", null], [("who", "Q")]));
    }
}
