using System.Text.Json.Serialization;
using QuavaLia.Core.Storage;

namespace QuavaLia.Core.Text;

/// <summary>A trigger in <c>snippets.json</c>: when a transcript's normalized form equals
/// [Trigger], the paste types [Expansion] verbatim instead of the transcript.</summary>
public sealed record Snippet
{
    [JsonPropertyName("expansion")] public string Expansion { get; init; } = "";
    [JsonPropertyName("trigger")] public string Trigger { get; init; } = "";
}

/// <summary>Access-layer for <c>snippets.json</c>. Reads are mtime-checked so externally
/// edited triggers/expansions apply to the next decode without app activity.</summary>
public sealed class SnippetStore : IDisposable
{
    private readonly JsonFile<FileShape> _file;
    private readonly FileChangeWatcher _watcher;
    private readonly object _lock = new();
    private List<Snippet> _snippets = new();
    private DateTime _mtime = DateTime.MinValue;

    public SnippetStore(AppPaths paths)
    {
        _file = new JsonFile<FileShape>(paths.SnippetsFile, JsonDefaults.Pretty);
        Current(); // prime the cache
        _watcher = new FileChangeWatcher(paths.SnippetsFile,
            () => { if (Reload()) Changed?.Invoke(); });
    }

    public string FilePath => _file.Path;
    public event Action? Changed;

    /// <summary>Fresh snapshot; re-reads only when the file mtime changed.</summary>
    public IReadOnlyList<Snippet> Current()
    {
        Reload();
        lock (_lock) return _snippets.ToList();
    }

    /// <summary>The trigger expansion of a raw transcript, or null when nothing matches
    /// (caller pastes the transcript verbatim).</summary>
    public string? Expand(string rawTranscript)
    {
        var snippets = Current();
        if (snippets.Count == 0) return null;
        var key = Normalise(rawTranscript);
        foreach (var s in snippets)
            if (Normalise(s.Trigger) == key) return s.Expansion;
        return null;
    }

    /// <summary>Persists the full list from the settings editor, cleaned and de-duplicated, and
    /// raises <see cref="Changed"/>; the watcher's re-read after our own save is a no-op.
    /// Returns what actually persisted (the cleaned list, not the input).</summary>
    public IReadOnlyList<Snippet> Save(IEnumerable<Snippet> snippets)
    {
        var list = Clean(snippets);
        lock (_lock)
        {
            _file.Save(new FileShape { Snippets = list });
            _mtime = File.GetLastWriteTimeUtc(_file.Path);
            _snippets = list;
        }
        Changed?.Invoke();
        return list;
    }

    /// <summary>Add or replace (case-insensitive trigger match) one trigger.</summary>
    public void Upsert(string trigger, string expansion)
    {
        var list = Current().ToList();
        var i = list.FindIndex(s => string.Equals(s.Trigger, trigger, StringComparison.OrdinalIgnoreCase));
        var entry = new Snippet { Trigger = trigger, Expansion = expansion };
        if (i >= 0) list[i] = entry;
        else list.Add(entry);
        Save(list);
    }

    /// <summary>Remove (case-insensitive, ALL matches).</summary>
    public void Remove(string trigger) =>
        Save(Current().Where(s => !string.Equals(s.Trigger, trigger, StringComparison.OrdinalIgnoreCase)));

    /// <summary>Normalised form used for trigger matching: lowercase,
    /// outer sentence punctuation and whitespace removed (ASR rarely emits a bare trigger).</summary>
    internal static string Normalise(string s)
    {
        var start = 0;
        var end = s.Length;
        while (start < end && IsTrim(s[start])) start++;
        while (end > start && IsTrim(s[end - 1])) end--;
        return s[start..end].ToLowerInvariant();
    }

    /// <summary>Trim set used by trigger matching.</summary>
    private static readonly HashSet<char> TrimChars =
        new(" \t\n\r。、,，.!?！？:;：；\'\"”’“…—-");

    /// <summary>Set membership or whitespace.</summary>
    private static bool IsTrim(char c) => TrimChars.Contains(c) || char.IsWhiteSpace(c);

    /// <summary>Trims triggers and drops entries with a blank trigger or empty expansion; a later
    /// entry with the same trigger (case-insensitive) replaces the earlier one.</summary>
    private static List<Snippet> Clean(IEnumerable<Snippet> list)
    {
        var result = new List<Snippet>();
        foreach (var s in list)
        {
            var t = s.Trigger.Trim();
            if (t.Length == 0 || s.Expansion.Length == 0) continue;
            var key = t.ToLowerInvariant();
            result.RemoveAll(x => x.Trigger.ToLowerInvariant() == key);
            result.Add(new Snippet { Trigger = t, Expansion = s.Expansion });
        }
        return result;
    }

    /// <summary>Re-reads when the mtime changed; true when it did. A missing or
    /// corrupt file reads as empty rather than throwing into the decode path.</summary>
    private bool Reload()
    {
        lock (_lock)
        {
            var mtime = File.Exists(_file.Path) ? File.GetLastWriteTimeUtc(_file.Path) : DateTime.MinValue;
            if (mtime == _mtime) return false;
            _mtime = mtime;
            _snippets = _file.Load()?.Snippets ?? new List<Snippet>();
            return true;
        }
    }

    public void Dispose() => _watcher.Dispose();

    private sealed class FileShape
    {
        [JsonPropertyName("snippets")] public List<Snippet> Snippets { get; set; } = new();
    }
}
