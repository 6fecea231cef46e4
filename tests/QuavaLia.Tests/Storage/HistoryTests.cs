using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Storage;
using QuavaLia.Tests.TestSupport;

namespace QuavaLia.Tests.Storage;

public class HistoryTests
{
    private static readonly DateTimeOffset T0 = new(2026, 3, 1, 9, 0, 0, TimeSpan.Zero);
    private static readonly AppContextSnapshot Notepad = new(1, "notepad.exe", "Notepad", "notes.txt", false);

    [Fact]
    public void RecordedDictationsReloadNewestFirstWithWhatTheHistoryPageFiltersOn()
    {
        using var root = new TempRoot();
        var prefs = Preferences.Load(root.Paths);
        var time = new FakeTime(T0);
        var history = new HistoryStore(root.Paths, prefs, time);

        history.Append("hello world", "Hello, world.", Notepad, translate: false, durationSeconds: 2.5);
        time.Now = T0.AddMinutes(1);
        history.Append("ni hao", "Hello there", Notepad, translate: true, durationSeconds: 1);

        var entries = new HistoryStore(root.Paths, prefs, time).Entries;
        Assert.Equal(["Hello there", "Hello, world."], entries.Select(e => e.CleanedText));
        Assert.Equal([true, false], entries.Select(e => e.Translate));
        Assert.Equal(("hello world", "notepad.exe", T0), (entries[1].RawText, entries[1].AppBundleId, entries[1].Timestamp));
    }

    [Fact]
    public void ChangingRetentionPrunesOlderEntriesAndSaves()
    {
        using var root = new TempRoot();
        var prefs = Preferences.Load(root.Paths);
        var time = new FakeTime(T0);
        var history = new HistoryStore(root.Paths, prefs, time);
        history.Append("old", "old", Notepad, false, 1);
        time.Now = T0.AddDays(10);
        history.Append("new", "new", Notepad, false, 1);
        var changes = 0;
        history.Changed += () => changes++;

        prefs.HistoryRetentionDays = 7;   // what the retention menu does
        history.Prune(7);

        Assert.Equal(1, changes);
        Assert.Equal(["new"], new HistoryStore(root.Paths, prefs, time).Entries.Select(e => e.RawText));
    }

    [Theory]
    [InlineData(null, 400, true)]
    [InlineData(7, 7, true)]
    [InlineData(7, 8, false)]
    [InlineData(30, 8, true)]
    public void RetentionKeepsEntriesUpToItsAgeOnLoadAndAppend(int? days, int ageDays, bool kept)
    {
        using var root = new TempRoot();
        var prefs = Preferences.Load(root.Paths);
        var time = new FakeTime(T0);
        var history = new HistoryStore(root.Paths, prefs, time);
        history.Append("a", "a", Notepad, false, 1);
        prefs.HistoryRetentionDays = days;
        time.Now = T0.AddDays(ageDays);

        Assert.Equal(kept, new HistoryStore(root.Paths, prefs, time).Entries.Any());
        history.Append("b", "b", Notepad, false, 1);
        Assert.Equal(kept, history.Entries.Any(e => e.RawText == "a"));
    }
}
