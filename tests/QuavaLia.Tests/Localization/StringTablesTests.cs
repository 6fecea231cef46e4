/*
 * Guards the two embedded string tables. They must hold the same keys and, for each key, the same
 * placeholder names, leaving aside the English-only plural suffix tokens. The test also checks
 * that switching Strings.Language changes the text from L and raises LanguageChanged exactly once.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using QuavaLia.Core.Localization;

namespace QuavaLia.Tests.Localization;

public class StringTablesTests
{
    // English plural suffixes ("" / "s" / "es"); Chinese has no counterpart.
    private static readonly string[] EnglishOnly = ["n1S", "n1Es"];

    [Fact]
    public void TablesHoldSameKeysAndPlaceholders()
    {
        var zh = Load("strings.zh-Hans.json");
        var en = Load("strings.en.json");

        // Ordinal sorting keeps the key comparison independent of culture. A key missing from
        // English fails here, before the loop below indexes en[key].
        Assert.Equal(zh.Keys.Order(StringComparer.Ordinal), en.Keys.Order(StringComparer.Ordinal));
        foreach (var (key, text) in zh)
            Assert.True(Placeholders(text).SetEquals(Placeholders(en[key]).Except(EnglishOnly)), key);
    }

    [Fact]
    public void SwitchingLanguageRetranslatesAndRaisesLanguageChanged()
    {
        // Strings.Language is process-wide state, so it is saved here and restored in finally for
        // the tests that follow.
        var original = Strings.Language;
        var raised = 0;
        void OnChanged() => raised++;
        try
        {
            // The language is switched before subscribing, so only the switch to English is
            // counted.
            Strings.Language = UiLanguage.ZhHans;
            Assert.Equal("版本 1.2", L.MenuVersion("1.2"));

            Strings.LanguageChanged += OnChanged;
            Strings.Language = UiLanguage.En;

            Assert.Equal(1, raised);
            Assert.Equal("Version 1.2", L.MenuVersion("1.2"));
        }
        finally
        {
            Strings.LanguageChanged -= OnChanged;
            Strings.Language = original;
        }
    }

    private static Dictionary<string, string> Load(string resource)
    {
        using var stream = typeof(Strings).Assembly.GetManifestResourceStream(resource)!;
        return JsonSerializer.Deserialize<Dictionary<string, string>>(stream)!;
    }

    /// <summary>
    /// Doubled braces are removed first so escaped braces aren't read as placeholders. For example,
    /// "{{x}} {n}" becomes "x {n}" and gives the set {"n"}.
    /// </summary>
    private static HashSet<string> Placeholders(string text) =>
        Regex.Matches(text.Replace("{{", "").Replace("}}", ""), @"\{(\w+)\}").Select(m => m.Groups[1].Value).ToHashSet();
}
