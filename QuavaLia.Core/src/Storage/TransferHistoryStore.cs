using System.Text.Json.Serialization;

namespace QuavaLia.Core.Storage;

/// <summary>
/// Local transfer history of the file mode - a JSON file in the app's data folder.
/// <para>
/// Rules:
/// </para>
/// <list type="bullet">
/// <item><description>retain at most 200 entries, the newest ones (history only, no file deletion)</description></item>
/// <item><description>retain only 7 days, older entries are cleaned (history only, no file deletion)</description></item>
/// <item><description>sort by most recent first, further ordered by ID (a stable total order)</description></item>
/// <item><description>MIME by extension, falling back to <c>application/octet-stream</c></description></item>
/// <item><description>every new entry triggers a cleanup on the spot, so no stale entries are left behind</description></item>
/// </list>
/// </summary>
public sealed class TransferHistoryStore {
    private readonly JsonFile<List<TransferRecord>> _file;
    private readonly TimeProvider _time;
    private readonly object _lock = new();
    private List<TransferRecord> _records;

    public TransferHistoryStore(AppPaths paths, TimeProvider? time = null) {
        _file = new JsonFile<List<TransferRecord>>(paths.TransferHistoryFile);
        _time = time ?? TimeProvider.System;
        _records = TransferHistoryPlan.Sorted(_file.Load() ?? []);
    }

    /// <summary>Fires whenever the record set changes (after it has been written to disk).</summary>
    public event Action? Changed;

    /// <summary>A snapshot of the records. Order: time descending.</summary>
    public IReadOnlyList<TransferRecord> Records {
        get {
            lock (_lock) return [.. _records];
        }
    }

    private long NowMs => _time.GetUtcNow().ToUnixTimeMilliseconds();

    /// <summary>
    /// Re-apply the retention policy right away, so expired entries are erased on the spot rather than
    /// lingering until the next write.
    /// </summary>
    public void Cleanup() {
        lock (_lock) {
            var cleaned = TransferHistoryPlan.Cleanup(_records, NowMs);
            if (cleaned.SequenceEqual(_records)) return;
            _records = cleaned;
            _file.Save(_records);
        }
        Changed?.Invoke();
    }

    /// <summary>Record a received file (stored locally).</summary>
    public void RecordReceived(string id, string filePath, string name, long size,
        string fromDeviceId, string fromName, string route) =>
        Add(new TransferRecord {
            Id = id,
            Direction = TransferDirection.Recv,
            Name = name,
            Size = size,
            Mime = TransferHistoryPlan.MimeForFilename(name),
            PeerDeviceId = fromDeviceId,
            PeerName = fromName,
            Time = NowMs,
            Status = TransferStatus.Done,
            Location = filePath,
            Route = route,
        });

    /// <summary>
    /// Record a sent file. <paramref name="filePath" /> is only saved for a successful send.
    /// </summary>
    public void RecordSent(string filePath, string name, long size,
        string toDeviceId, string? toName, TransferStatus status, string? route) =>
        Add(new TransferRecord {
            Id = HistoryEntry.NewId(),
            Direction = TransferDirection.Send,
            Name = name,
            Size = size,
            Mime = TransferHistoryPlan.MimeForFilename(name),
            PeerDeviceId = toDeviceId,
            PeerName = toName,
            Time = NowMs,
            Status = status,
            Location = status == TransferStatus.Done ? filePath : null,
            Route = route,
        });

    /// <summary>Erase one entry. No file is deleted.</summary>
    public void Remove(string id) {
        lock (_lock) {
            _records.RemoveAll(r => r.Id == id);
            _file.Save(_records);
        }
        Changed?.Invoke();
    }

    /// <summary>Erase the entire transfer log. No file is deleted.</summary>
    public void Clear() {
        lock (_lock) {
            _records = [];
            _file.Save(_records);
        }
        Changed?.Invoke();
    }

    private void Add(TransferRecord r) {
        lock (_lock) {
            _records = TransferHistoryPlan.Cleanup(_records.Where(x => x.Id != r.Id).Append(r), NowMs);
            _file.Save(_records);
        }
        Changed?.Invoke();
    }
}
