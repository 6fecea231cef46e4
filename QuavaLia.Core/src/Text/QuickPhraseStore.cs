using QuavaLia.Core.Storage;

namespace QuavaLia.Core.Text;

/// <summary>Capped newest-first quick-phrase list in its own file: at most <see cref="MaxCount"/>
/// entries of at most <see cref="MaxLength"/> graphemes each. Mutations raise <see cref="Changed"/>
/// so window/tray surfaces stay live.</summary>
public sealed partial class QuickPhraseStore
{
    /// <summary>Maximum number of stored phrases.</summary>
    public const int MaxCount = 120;

    /// <summary>Per-entry grapheme cap.</summary>
    public const int MaxLength = 500;

    public const int MaxPending = 240;

    private readonly JsonFile<List<string>> _file;
    private readonly Preferences _prefs;
    private List<string> _phrases;
    private readonly object _lock = new();

    public QuickPhraseStore(AppPaths paths, Preferences prefs)
    {
        _file = new JsonFile<List<string>>(paths.PhrasesFile);
        _prefs = prefs;
        _phrases = (_file.Load() ?? new List<string>()).Take(MaxCount).ToList();
    }

    /// <summary>Raised with the lists before and after a local add, update or remove;
    /// not raised for synced replacements.</summary>
    public event Action<IReadOnlyList<string>, IReadOnlyList<string>>? LocallyChanged;

    /// <summary>Raised after any change, local or synced.</summary>
    public event Action? Changed;

    /// <summary>Newest-first copy of the current list.</summary>
    public IReadOnlyList<string> Phrases { get { lock (_lock) return _phrases.ToList(); } }

    /// <summary>Adds at the front after trimming whitespace: <see cref="PhraseSaveResult.Empty"/> for blank,
    /// <see cref="PhraseSaveResult.TooLong"/> when grapheme count exceeds <see cref="MaxLength"/>,
    /// <see cref="PhraseSaveResult.Full"/> at <see cref="MaxCount"/>, <see cref="PhraseSaveResult.Duplicate"/> if already present.</summary>
    public PhraseSaveResult Add(string raw)
    {
        var t = raw.Trim();
        if (Validate(t) is { } err) return err;
        var before = Phrases;
        if (before.Contains(t)) return PhraseSaveResult.Duplicate;
        if (before.Count >= MaxCount) return PhraseSaveResult.Full;
        Commit(before, new[] { t }.Concat(before).ToList());
        return PhraseSaveResult.Ok;
    }

    /// <summary>Replaces entry <paramref name="old"/> in place, trimmed. When <paramref name="old"/> is
    /// no longer present it falls back to <see cref="Add"/>; <see cref="PhraseSaveResult.Duplicate"/> when
    /// the trimmed value collides with a DIFFERENT entry; same-text re-saves are a no-op but still return Ok.</summary>
    public PhraseSaveResult Update(string old, string raw)
    {
        var t = raw.Trim();
        if (Validate(t) is { } err) return err;
        if (t == old) return PhraseSaveResult.Ok;
        var before = Phrases;
        if (before.Contains(t)) return PhraseSaveResult.Duplicate;
        var i = before.ToList().IndexOf(old);
        if (i < 0) return Add(t);
        var next = before.ToList();
        next[i] = t;
        Commit(before, next);
        return PhraseSaveResult.Ok;
    }

    /// <summary>Drops every entry equal to <paramref name="phrase"/>; <see cref="Changed"/> fires
    /// even when nothing matched.</summary>
    public void Remove(string phrase)
    {
        var before = Phrases;
        Commit(before, before.Where(p => p != phrase).ToList());
    }

    /// <summary>Replaces the store from a synced download. Trims and drops blanks and duplicates;
    /// capped at <see cref="MaxCount"/>. Skips when the cleaned sequence equals current so fan-back
    /// doesn't ping-pong. Does not raise <see cref="LocallyChanged"/>.</summary>
    public void ApplySynced(IEnumerable<string> list)
    {
        var clean = new List<string>();
        foreach (var part in list)
        {
            var p = part.Trim();
            if (p.Length > 0 && !clean.Contains(p))
                clean.Add(p);
        }
        clean = clean.Take(MaxCount).ToList();
        lock (_lock)
        {
            if (clean.SequenceEqual(_phrases)) return;
            _phrases = clean;
            _file.Save(_phrases);
        }
        Changed?.Invoke();
    }

    /// <summary>Shared save/add validation: empty after trim, or over <see cref="MaxLength"/> graphemes.
    /// Null means capacity/dupe checks may proceed.</summary>
    private static PhraseSaveResult? Validate(string t)
    {
        if (t.Length == 0) return PhraseSaveResult.Empty;
        if (Graphemes.Count(t) > MaxLength) return PhraseSaveResult.TooLong;
        return null;
    }

    /// <summary>Stores and writes <paramref name="next"/>, records removals for sync, then raises
    /// <see cref="Changed"/> and <see cref="LocallyChanged"/>.</summary>
    private void Commit(IReadOnlyList<string> before, List<string> next)
    {
        lock (_lock)
        {
            _phrases = next;
            _file.Save(_phrases);
        }
        NotePendingRemovals(before, next);
        Changed?.Invoke();
        LocallyChanged?.Invoke(before, next);
    }
}
