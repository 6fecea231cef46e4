using QuavaLia.Core.Diagnostics;
using QuavaLia.Core.Net;

namespace QuavaLia.Core.Sync;

/// <summary>
/// Cross-device clipboard: upload local text to the account's single shared
/// slot; when another device uploads, pull it so the caller can write it into
/// the local clipboard.
///
/// No paste simulation: you paste with your own Ctrl+V. The HTTP calls live in
/// <see cref="OpsApi"/> (PutClipboardAsync / TakeClipboardAsync); this class
/// owns the on/off switch, the last-synced memory and the content cap.
/// </summary>
public sealed class ClipboardRelay
{
    public const int MaxContentBytes = 8192;

    private readonly OpsApi _api;
    private readonly Func<string> _deviceId;
    private readonly object _lock = new();
    private bool _enabled;

    // Dedupe state: the last text we uploaded or applied, and the createdAt of the
    // newest output we have already handled.
    private string _lastSyncedContent = "";
    private string _lastAppliedAt = "";

    public ClipboardRelay(OpsApi api, Func<string> deviceId)
    {
        _api = api;
        _deviceId = deviceId;
    }

    /// <summary>The feature switch, off by default. Turning it off wipes the memory
    /// so a later turn-on starts clean instead of replaying stale output.</summary>
    public bool Enabled
    {
        get { lock (_lock) return _enabled; }
        set
        {
            lock (_lock)
            {
                if (_enabled == value) return;
                _enabled = value;
                if (!value)
                {
                    _lastSyncedContent = "";
                    _lastAppliedAt = "";
                }
            }
            AppLog.App.Information("cross-device clipboard: {State}", value ? "on" : "off");
        }
    }

    /// <summary>Upload local text. No-op when off, empty, too large, or unchanged
    /// since the last sync.</summary>
    public async Task<bool> UploadAsync(string text, CancellationToken ct = default)
    {
        lock (_lock)
        {
            if (!_enabled || !ShouldUpload(text, _lastSyncedContent))
                return false;
        }
        var deviceId = _deviceId();
        if (string.IsNullOrEmpty(deviceId)) return false;
        try
        {
            await _api.PutClipboardAsync(deviceId, text, ct).ConfigureAwait(false);
            lock (_lock) _lastSyncedContent = text;
            return true;
        }
        catch (Exception e) when ((e is OpsException or HttpRequestException or OperationCanceledException) && !ct.IsCancellationRequested)
        {
            AppLog.App.Warning("cross-device clipboard: upload failed ({Message})", e.Message);
            return false;
        }
    }

    /// <summary>Pull the latest output. Returns the newly applied clipboard item, or
    /// null when there is nothing new, the local clipboard changed meanwhile, or the
    /// item is our own content echoing back.
    /// Does NOT touch the system clipboard -- the caller writes
    /// <see cref="OpsClipboardItem.CopyText"/> there (it owns the write-safety
    /// checks), which keeps this class free of Win32 and unit-testable.</summary>
    /// <param name="clipboardUnchanged">write-safety probe: true iff the local
    /// clipboard still holds what it held at pull start. Checked under the state
    /// lock together with the dedupe write, so a foreground copy that lands inside
    /// the pull window wins instead of being clobbered.</param>
    public async Task<OpsClipboardItem?> PullAsync(Func<bool>? clipboardUnchanged = null, CancellationToken ct = default)
    {
        var deviceId = _deviceId();
        if (!Enabled || string.IsNullOrEmpty(deviceId)) return null;

        OpsClipboardItem? item;
        try
        {
            item = await _api.TakeClipboardAsync(deviceId, ct).ConfigureAwait(false);
        }
        catch (Exception e) when ((e is OpsException or HttpRequestException or OperationCanceledException) && !ct.IsCancellationRequested)
        {
            return null;
        }
        if (item is null) return null;

        lock (_lock)
        {
            if (!_enabled || !IsNewer(item.CreatedAt, _lastAppliedAt)) return null;
            if (clipboardUnchanged is not null && !clipboardUnchanged()) return null;
            if (item.Content == _lastSyncedContent)
            {
                // Our own content echoing back. Mark it applied so it is not
                // re-pulled, and leave the clipboard untouched.
                _lastAppliedAt = item.CreatedAt;
                return null;
            }
            _lastSyncedContent = item.Content;
            _lastAppliedAt = item.CreatedAt;
        }
        AppLog.App.Information("cross-device clipboard: applied {Chars} chars", item.Content.Length);
        return item;
    }

    /// <summary>Upload only non-empty text that differs from the last synced content
    /// and fits in <see cref="MaxContentBytes"/> UTF-8 bytes. Pure.</summary>
    public static bool ShouldUpload(string text, string lastSynced) =>
        text.Length > 0
        && text != lastSynced
        && System.Text.Encoding.UTF8.GetByteCount(text) <= MaxContentBytes;

    /// <summary>True when createdAt is set and sorts (ordinal) after the last applied
    /// timestamp. Pure, clock-free.</summary>
    public static bool IsNewer(string createdAt, string lastAppliedAt) =>
        createdAt.Length > 0 && string.CompareOrdinal(createdAt, lastAppliedAt) > 0;
}
