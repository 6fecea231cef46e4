/*
 * Keeps dictation history in memory, newest first, and persists it as one JSON list. The
 * constructor loads the file, sorts it by timestamp and prunes it to the retention preference.
 * Each mutation runs under one lock, rewrites the whole file, then raises Changed after the lock
 * is released.
 */
using System.Text.Json.Serialization;
using QuavaLia.Core.Abstractions;

namespace QuavaLia.Core.Storage;

public sealed record class HistoryEntry
{
    [JsonPropertyName("appBundleID")]
    public string AppBundleId { get; init; } = "";

    [JsonPropertyName("appName")]
    public string AppName { get; init; } = "";

    [JsonPropertyName("cleanedText")]
    public string CleanedText { get; init; } = "";

    [JsonPropertyName("durationSeconds")]
    public double DurationSeconds { get; init; }

    [JsonPropertyName("id")]
    public string Id { get; init; } = NewId();

    [JsonPropertyName("rawText")]
    public string RawText { get; init; } = "";

    [JsonPropertyName("timestamp")]
    public DateTimeOffset Timestamp { get; init; }

    [JsonPropertyName("translate")]
    public bool Translate { get; init; }

    public static string NewId() => Guid.NewGuid().ToString("D").ToUpperInvariant();
}

public sealed class HistoryStore
{
    private readonly JsonFile<List<HistoryEntry>> _file;
    private readonly Preferences _prefs;
    private readonly TimeProvider _time;
    private readonly object _lock = new();
    /// <summary>
    /// Ordered newest first; Append relies on this by inserting at the head.
    /// </summary>
    private List<HistoryEntry> _entries;

    public HistoryStore(AppPaths paths, Preferences prefs, TimeProvider? time = null)
    {
        _file = new JsonFile<List<HistoryEntry>>(paths.HistoryFile);
        _prefs = prefs;
        _time = time ?? TimeProvider.System;
        _entries = (_file.Load() ?? [])
            .OrderByDescending(e => e.Timestamp)
            .ToList();
        // Pruning here can rewrite the file at startup, before anyone has subscribed to Changed.
        Prune(_prefs.HistoryRetentionDays);
    }

    public event Action? Changed;

    public string FilePath => _file.Path;

    public IReadOnlyList<HistoryEntry> Entries
    {
        get
        {
            lock (_lock)
            {
                // Returns a snapshot copy, so callers can enumerate it while other threads mutate
                // the store.
                return _entries.ToList();
            }
        }
    }

    public HistoryEntry Append(
        string rawText,
        string cleanedText,
        AppContextSnapshot context,
        bool translate,
        double durationSeconds)
    {
        var entry = new HistoryEntry
        {
            AppBundleId = context.ExeName,
            AppName = context.AppName,
            CleanedText = cleanedText,
            DurationSeconds = durationSeconds,
            RawText = rawText,
            Timestamp = _time.GetUtcNow(),
            Translate = translate,
        };
        lock (_lock)
        {
            _entries.Insert(0, entry);
            // Retention is reread from preferences on every append, and the file is saved whether
            // or not anything was pruned.
            PruneLocked(_prefs.HistoryRetentionDays);
            Save();
        }
        Changed?.Invoke();
        return entry;
    }

    public void Remove(string id)
    {
        lock (_lock)
        {
            // An unknown id removes nothing but still saves and raises Changed.
            _entries.RemoveAll(e => e.Id == id);
            Save();
        }
        Changed?.Invoke();
    }

    public void Clear()
    {
        lock (_lock)
        {
            _entries.Clear();
            Save();
        }
        Changed?.Invoke();
    }

    public void Prune(int? retentionDays)
    {
        lock (_lock)
        {
            // Saves and notifies only when at least one entry was removed.
            if (!PruneLocked(retentionDays)) return;
            Save();
        }
        Changed?.Invoke();
    }

    private bool PruneLocked(int? retentionDays)
    {
        // A null retention means keep everything.
        if (retentionDays is not { } days) return false;
        var cutoff = _time.GetUtcNow().AddDays(-days);
        // The comparison is strict: with 30 days, an entry stamped exactly 30 days before now is
        // kept.
        return _entries.RemoveAll(e => e.Timestamp < cutoff) > 0;
    }

    private void Save() => _file.Save(_entries);
}
