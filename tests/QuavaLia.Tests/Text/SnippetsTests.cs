/*
 * Tests for SnippetStore, which maps spoken triggers to replacement text and expands a transcript
 * only when the whole transcript is a trigger. The store is backed by the snippets file, so tests
 * reopen it or edit the file directly to check persistence and reloading.
 */
using QuavaLia.Core.Text;
using QuavaLia.Tests.TestSupport;

namespace QuavaLia.Tests.Text;

public class SnippetsTests
{
    [Fact]
    public void AddEditDeleteDriveWhatDictationExpands()
    {
        using var root = new TempRoot();
        using var store = new SnippetStore(root.Paths);

        store.Upsert("my email", "me@example.com");
        store.Upsert("sig", "Best,\nQ");
        // Triggers compare without regard to case, so this replaces the first entry's expansion
        // instead of adding a second one.
        store.Upsert("MY EMAIL", "me@example.org");        // edit: same trigger, any case
        store.Remove("sig");                               // rename, as the Snippets page does it
        store.Upsert("signature", "Regards");
        store.Remove("my email");
        store.Upsert("address", "1 Main St");

        // The match ignores the capital S and the trailing full stop around the trigger.
        Assert.Equal("Regards", store.Expand("Signature."));
        Assert.Null(store.Expand("sig"));
        Assert.Null(store.Expand("my email"));
        using var reopened = new SnippetStore(root.Paths);
        // The stored order is the order of addition, minus removed entries.
        Assert.Equal(["signature", "address"], reopened.Current().Select(s => s.Trigger));
    }

    [Theory]
    [InlineData("My Email。", true)]
    [InlineData("  “my email!”  ", true)]
    [InlineData("my  email", false)]
    [InlineData("send my email", false)]
    public void TranscriptMatchesATriggerOnlyUpToCaseAndOuterPunctuation(string transcript, bool matches)
    {
        using var root = new TempRoot();
        using var store = new SnippetStore(root.Paths);
        store.Upsert("my email", "me@example.com");

        Assert.Equal(matches ? "me@example.com" : null, store.Expand(transcript));
    }

    [Fact]
    public void FileEditedOutsideTheAppAppliesToTheNextDictationAndCorruptionReadsAsEmpty()
    {
        using var root = new TempRoot();
        using var store = new SnippetStore(root.Paths);
        var path = root.Paths.SnippetsFile;

        File.WriteAllText(path, """{"snippets":[{"trigger":"addr","expansion":"1 Main St"}]}""");
        Assert.Equal("1 Main St", store.Expand("addr"));
        File.WriteAllText(path, "{broken");
        // The write time is moved a minute ahead so this second edit carries a write time
        // different from the first one's.
        File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddMinutes(1));
        Assert.Null(store.Expand("addr"));
    }

    [Fact]
    public void SaveDropsBlankTriggersAndEmptyExpansionsAndKeepsTheLastDuplicate()
    {
        using var root = new TempRoot();
        using var store = new SnippetStore(root.Paths);

        var saved = store.Save([
            new Snippet { Trigger = "  ", Expansion = "x" },
            new Snippet { Trigger = "a", Expansion = "" },
            new Snippet { Trigger = " hi ", Expansion = "one" },
            new Snippet { Trigger = "HI", Expansion = "two" },
        ]);

        // Blank triggers and empty expansions are dropped, triggers are trimmed, and of " hi " and
        // "HI" only the later one is kept, in its own spelling.
        Assert.Equal("HI=two", string.Join(";", saved.Select(s => $"{s.Trigger}={s.Expansion}")));
    }
}
