/*
 * Tests for the user dictionary: manual terms in DictionaryStore, dictation-derived candidates in
 * DictionaryCandidates and CandidateExtractor, and CSV import and export through DictionaryCsv.
 * Each stateful test gets its own TempRoot and reopens stores on the same root to check that
 * changes reach disk.
 */
using QuavaLia.Core.Storage;
using QuavaLia.Core.Text;
using QuavaLia.Tests.TestSupport;

namespace QuavaLia.Tests.Text;

public class DictionaryTests
{
    [Fact]
    public void AddedTermIsStoredAndDeletedTermIsGone()
    {
        using var root = new TempRoot();
        using var store = new DictionaryStore(root.Paths);
        var removed = new List<string>();
        // TermsRemoved hands over the removed term strings as a batch, so AddRange collects them
        // in order.
        store.TermsRemoved += removed.AddRange;

        // The leading and trailing spaces are trimmed on add: the removed list later holds
        // "Kubernetes" with no spaces.
        store.AddManual("  Kubernetes ");
        store.AddManual("QuavaLia");
        store.Remove(store.Terms[0]);

        // A second store on the same root reads only what the first one saved, so this checks
        // persistence, not the in-memory list.
        using var reopened = new DictionaryStore(root.Paths);
        var term = Assert.Single(reopened.Terms);
        Assert.Equal(("QuavaLia", false), (term.Term, term.Auto));
        Assert.Equal(["Kubernetes"], removed);
    }

    [Fact]
    public void CandidateFromDictationCanBeAcceptedOrIgnoredForGood()
    {
        using var root = new TempRoot();
        using var dict = new DictionaryStore(root.Paths);
        var candidates = new DictionaryCandidates(root.Paths, dict, Preferences.Load(root.Paths));
        // The candidates are words that appear in the cleaned text but not in the raw recognizer
        // output, here the joined forms of "quava lia" and "jet brains".
        const string raw = "ask quava lia about jet brains", cleaned = "Ask QuavaLia about JetBrains.";

        candidates.Consider(raw, cleaned);
        Assert.Equal(["JetBrains", "QuavaLia"], candidates.Candidates.Select(c => c.Token).Order());
        candidates.Accept("QuavaLia");
        candidates.IgnoreForever("JetBrains");
        // Running the same dictation again finds nothing new: QuavaLia is now in the dictionary
        // and JetBrains is ignored.
        candidates.Consider(raw, cleaned);

        Assert.Empty(candidates.Candidates);
        // A term accepted from a candidate is stored with Auto set to true, unlike AddManual
        // terms.
        Assert.Equal(("QuavaLia", true), (Assert.Single(dict.Terms).Term, dict.Terms[0].Auto));
        var reopened = new DictionaryCandidates(root.Paths, dict, Preferences.Load(root.Paths));
        // Ignored tokens are kept lowercased and survive a reload.
        Assert.Contains("jetbrains", reopened.IgnoredTokens);
    }

    [Fact]
    public void RepeatedEligibleCandidateIsAutoAcceptedAndUndoIgnoresIt()
    {
        using var root = new TempRoot();
        using var dict = new DictionaryStore(root.Paths);
        var prefs = Preferences.Load(root.Paths);
        // A threshold of 2 makes a candidate eligible for auto-accept on its second sighting.
        prefs.AutoAcceptCandidatesThreshold = 2;
        var candidates = new DictionaryCandidates(root.Paths, dict, prefs);

        candidates.Consider("quava lia and a b", "QuavaLia and AB");
        candidates.Consider("quava lia and a b", "QuavaLia and AB");

        Assert.Equal("QuavaLia", Assert.Single(dict.Terms).Term);
        // AB reaches the threshold but stays a plain candidate, with SeenCount 2.
        Assert.Equal(("AB", 2), (Assert.Single(candidates.Candidates).Token, candidates.Candidates[0].SeenCount)); // too short to auto-accept
        // Undoing an auto-accept removes the term and adds its lowercased token to the ignore
        // list, so it is not offered again.
        candidates.UndoAutoAccept(Assert.Single(candidates.RecentlyAutoAccepted));
        Assert.Empty(dict.Terms);
        Assert.Contains("quavalia", candidates.IgnoredTokens);
    }

    [Theory]
    [InlineData("i met zhang wei", "I met Zhang Wei.", "")]                // words the recognizer already heard
    [InlineData("the c e o of open ai", "The CEO of OpenAI", "CEO,OpenAI")] // caps and CamelCase
    [InlineData("to day eye went hom", "Today I went Home", "")]            // stop words, short capitalised words
    public void CandidatesAreTheProperNounsTheCleanerIntroduced(string raw, string cleaned, string expected)
    {
        // The empty set passed as the last argument means no tokens are excluded in advance.
        var found = CandidateExtractor.Extract(raw, cleaned, new HashSet<string>());
        Assert.Equal(expected, string.Join(",", found));
    }

    [Fact]
    public void CsvExportThenImportRestoresTheTermsAndSkipsStoredOnes()
    {
        using var root = new TempRoot();
        using var source = new DictionaryStore(root.Paths);
        // The comma in "Smith, John" and the quotes in its hint check that the CSV writer quotes
        // and escapes fields that need it.
        source.Save([new DictionaryTerm { Term = "Kubernetes", Hint = "k8s" },
            new DictionaryTerm { Term = "Smith, John", Hint = "says \"hi\"" }, new DictionaryTerm { Term = "QuavaLia" }]);
        var csv = Path.Combine(root.Paths.Root, "words.csv");
        // The file is written with a UTF-8 BOM, which the importer must accept.
        File.WriteAllText(csv, DictionaryCsv.Write(source.Terms), new System.Text.UTF8Encoding(true));

        using var other = new TempRoot();
        using var target = new DictionaryStore(other.Paths);
        // The target already holds "kubernetes" in lower case, so the imported "Kubernetes" counts
        // as a duplicate regardless of case.
        target.AddManual("kubernetes");
        var result = target.ImportCsvFile(csv);

        // ImportResult(2, 1): two terms taken from the file and one skipped as already stored; the
        // stored spelling and empty hint win.
        Assert.Equal(new DictionaryStore.ImportResult(2, 1), result);
        Assert.Equal(["kubernetes|", "Smith, John|says \"hi\"", "QuavaLia|"], target.Terms.Select(t => $"{t.Term}|{t.Hint}"));
    }

    [Fact]
    public void CsvFileThatIsNotUtf8IsRefused()
    {
        using var root = new TempRoot();
        using var store = new DictionaryStore(root.Paths);
        var csv = Path.Combine(root.Paths.Root, "words.csv");
        // These bytes are not valid UTF-8, so the whole file is refused rather than partly
        // imported.
        File.WriteAllBytes(csv, [0x4B, 0xC3, 0x28, 0x0A]);

        Assert.Null(store.ImportCsvFile(csv));
        // A missing file returns null too, not an exception.
        Assert.Null(store.ImportCsvFile(Path.Combine(root.Paths.Root, "missing.csv")));
        Assert.Empty(store.Terms);
    }

    [Theory]
    [InlineData("\uFEFFWord\nterm\n", "term|")]                      // BOM; a header is only the first row
    [InlineData(",orphan hint\n   \nSolo\n", "Solo|")]               // blank terms and lines dropped, ragged row
    [InlineData("A, b ,c,d\nB", "A|b;B|")]                           // extra columns ignored, last line unterminated
    public void CsvRowsParseLeniently(string csv, string expected)
    {
        var parsed = DictionaryCsv.Parse(csv);
        Assert.Equal(expected, string.Join(";", parsed.Select(t => $"{t.Term}|{t.Hint}")));
    }
}
