using System.Text.Json.Serialization;
using QuavaLia.Core.Text;

namespace QuavaLia.Core.Storage;

public sealed record ClipboardHistoryEntry
{
    [JsonPropertyName("id")] public string Id { get; init; } = HistoryEntry.NewId();
    [JsonPropertyName("text")] public string Text { get; init; } = "";
    [JsonPropertyName("date")] public DateTimeOffset Date { get; init; }
    /// <summary>The device an item arrived from. It is null for anything the user copied locally.</summary>
    [JsonPropertyName("fromDeviceId")] public string? FromDeviceId { get; init; }
    /// <summary>The display name of the sending device.</summary>
    [JsonPropertyName("fromName")] public string? FromName { get; init; }
}

/// <summary>
/// Clipboard history: at most 30 entries of up to 2000 characters each, de-duplicated, newest first.
/// </summary>
public sealed class ClipboardHistoryStore
{
    public const int MaxItems = 30;
    public const int MaxLength = 2000;
    private readonly JsonFile<List<ClipboardHistoryEntry>> _file;
    private readonly TimeProvider _time;
    private List<ClipboardHistoryEntry> _entries;
    private readonly object _lock = new();

    public ClipboardHistoryStore(AppPaths paths, TimeProvider? time = null)
    {
        _file = new JsonFile<List<ClipboardHistoryEntry>>(paths.ClipboardHistoryFile);
        _time = time ?? TimeProvider.System;
        _entries = (_file.Load() ?? []).Take(MaxItems).ToList();
    }

    public event Action? Changed;

    public IReadOnlyList<ClipboardHistoryEntry> Entries { get { lock (_lock) return _entries.ToList(); } }

    public void Record(string raw, string? fromDeviceId = null)
    {
        if (string.IsNullOrWhiteSpace(raw)) return;
        // Truncate first, then dedup the truncated text.
        string text = Graphemes.Count(raw) > MaxLength ? Graphemes.Prefix(raw, MaxLength) : raw;
        lock (_lock)
        {
            var list = _entries.Where(e => e.Text != text).ToList();
            list.Insert(0, new ClipboardHistoryEntry { Text = text, Date = _time.GetUtcNow(), FromDeviceId = fromDeviceId });
            _entries = list.Take(MaxItems).ToList();
            _file.Save(_entries);
        }
        Changed?.Invoke();
    }

    /// <summary>Rewrites the FromName label on entries that came from <paramref name="deviceId"/>. It saves and raises
    /// Changed only when a label actually changed.</summary>
    public void SetDeviceName(string name, string deviceId)
    {
        lock (_lock)
        {
            bool changed = false;
            for (int i = 0; i < _entries.Count; i++)
            {
                if (_entries[i].FromDeviceId != deviceId || _entries[i].FromName == name) continue;
                _entries[i] = _entries[i] with { FromName = name };
                changed = true;
            }
            if (!changed) return;
            _file.Save(_entries);
        }
        Changed?.Invoke();
    }

    public void Remove(string id)
    {
        lock (_lock) { _entries.RemoveAll(e => e.Id == id); _file.Save(_entries); }
        Changed?.Invoke();
    }

    public void Clear()
    {
        lock (_lock) { _entries.Clear(); _file.Save(_entries); }
        Changed?.Invoke();
    }
}
