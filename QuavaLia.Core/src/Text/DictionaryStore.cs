using System.Text;
using System.Text.Json.Serialization;
using QuavaLia.Core.Storage;
using Serilog;

namespace QuavaLia.Core.Text;

/// <summary>User vocabulary store backed by <c>dictionary.json</c>
/// (<c>{"terms":[...]}</c>). Cached by file mtime.</summary>
public sealed class DictionaryStore : IDisposable
{
    private readonly JsonFile<FileShape> _file;
    private readonly FileChangeWatcher _watcher;
    private static ILogger Logger => Log.ForContext("SourceContext", "app", false);
    private readonly object _lock = new();
    private UserDictionary _cached = UserDictionary.Empty;
    private DateTime _mtime = DateTime.MinValue;

    public DictionaryStore(AppPaths paths)
    {
        _file = new JsonFile<FileShape>(paths.DictionaryFile, JsonDefaults.Pretty);
        Current(); // prime the cache
        _watcher = new FileChangeWatcher(paths.DictionaryFile, OnFileChanged);
    }

    public string FilePath => _file.Path;
    public IReadOnlyList<DictionaryTerm> Terms => Current().Terms;

    /// <summary>Fires after every <see cref="Save"/> and when the file changes on disk.</summary>
    public event Action? Changed;

    /// <summary>Fires with the removed terms after <see cref="Remove"/> or
    /// <see cref="RemoveMatching"/>, in addition to <see cref="Changed"/>.</summary>
    public event Action<IReadOnlyList<string>>? TermsRemoved;

    /// <summary>Mtime-cached snapshot; re-reads the file only when it changed on disk.</summary>
    public UserDictionary Current()
    {
        lock (_lock)
        {
            var mtime = File.Exists(_file.Path) ? File.GetLastWriteTimeUtc(_file.Path) : DateTime.MinValue;
            if (mtime != _mtime)
            {
                _mtime = mtime;
                var loaded = _file.Load();
                if (loaded is null && File.Exists(_file.Path))
                    Logger.Warning("dictionary.json present but failed to parse");
                _cached = new UserDictionary(loaded?.Terms ?? new List<DictionaryTerm>());
            }
            return _cached;
        }
    }

    /// <summary>Replaces the whole vocabulary (settings-UI Save). De-dups case-insensitively, drops
    /// blanks, preserves the order given, and fires <see cref="Changed"/>.</summary>
    public void Save(IEnumerable<DictionaryTerm> terms)
    {
        SaveCore(terms);
        Changed?.Invoke();
    }

    /// <summary>Adds a user-confirmed term and fires <see cref="Changed"/>.
    /// No-op for blanks.</summary>
    public void AddManual(string term)
    {
        var t = term.Trim();
        if (t.Length == 0) return;
        Save(Terms.Append(new DictionaryTerm { Term = t, Hint = null, Auto = false, Freq = 1 }));
    }

    /// <summary>Appends an automatically found term with an optional <paramref name="hint"/>.
    /// No-op for blanks and case-insensitive duplicates; otherwise fires <see cref="Changed"/>.</summary>
    public void AppendAuto(string term, string? hint = null)
    {
        var t = term.Trim();
        if (t.Length == 0 || Terms.Any(x => string.Equals(x.Term, t, StringComparison.OrdinalIgnoreCase)))
            return;
        Save(Terms.Append(new DictionaryTerm { Term = t, Hint = hint, Auto = true, Freq = 1 }));
    }

    /// <summary>Removes one term by id; no-op (no file write, no event) when it's absent.
    /// Fires <see cref="TermsRemoved"/>.</summary>
    public void Remove(DictionaryTerm term)
    {
        var filtered = Terms.Where(t => t.Id != term.Id).ToList();
        if (filtered.Count == Terms.Count) return;
        Save(filtered);
        TermsRemoved?.Invoke(new[] { term.Term });
    }

    /// <summary>Removes every entry whose term matches case-insensitively; no-op when none does.
    /// Raises <see cref="TermsRemoved"/>.</summary>
    public void RemoveMatching(string term)
    {
        var filtered = Terms.Where(t => !string.Equals(t.Term, term, StringComparison.OrdinalIgnoreCase)).ToList();
        if (filtered.Count == Terms.Count) return;
        Save(filtered);
        TermsRemoved?.Invoke(new[] { term });
    }

    public readonly record struct ImportResult(int Imported, int Skipped);

    /// <summary>Merges the entries of CSV text, dropping case-insensitive duplicates of what's
    /// already stored. Returns how many entries were imported and skipped.</summary>
    public ImportResult ImportCsv(string text)
    {
        var parsed = DictionaryCsv.Parse(text);
        var existing = new HashSet<string>(Terms.Select(t => t.Term.ToLowerInvariant()));
        var newTerms = parsed.Where(t => existing.Add(t.Term.ToLowerInvariant())).ToList();
        if (newTerms.Count > 0)
            Save(Terms.Concat(newTerms));
        return new ImportResult(newTerms.Count, parsed.Count - newTerms.Count);
    }

    /// <summary>Reads then <see cref="ImportCsv"/>; null if the file can't be read.</summary>
    public ImportResult? ImportCsvFile(string path)
    {
        string text;
        try { text = File.ReadAllText(path, new UTF8Encoding(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true)); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or DecoderFallbackException) { return null; }
        return ImportCsv(text);
    }

    /// <summary>Stops watching the file.</summary>
    public void Dispose() => _watcher.Dispose();

    // Drops blanks, de-dups case-insensitively keeping the first occurrence, writes the file and
    // refreshes the cache.
    private void SaveCore(IEnumerable<DictionaryTerm> terms)
    {
        var seen = new HashSet<string>();
        var cleaned = terms.Where(t => t.Term.Trim(' ').Length > 0)
                           .Where(t => seen.Add(t.Term.Trim(' ').ToLowerInvariant()))
                           .ToList();
        lock (_lock)
        {
            _file.Save(new FileShape { Terms = cleaned });
            _mtime = File.GetLastWriteTimeUtc(_file.Path);
            _cached = new UserDictionary(cleaned);
        }
    }

    private void OnFileChanged()
    {
        // Identity-check avoids one spurious rebuild for our own Save.
        if (!ReferenceEquals(_cached, Current()))
            Changed?.Invoke();
    }

    private sealed class FileShape
    {
        [JsonPropertyName("terms")] public List<DictionaryTerm> Terms { get; set; } = new();
    }
}
