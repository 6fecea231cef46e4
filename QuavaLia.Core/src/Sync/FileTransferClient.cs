using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Diagnostics;
using QuavaLia.Core.Net;

namespace QuavaLia.Core.Sync;

/// <summary>Result of sending one file, sync or async.</summary>
public sealed record TransferSendResult(
    TransferSendStatus Status,
    /// <summary>Server-minted transfer id.</summary>
    string? TransferId,
    string? Error);

/// <summary>A file that arrived over the wire.</summary>
public sealed record ReceivedFile(
    string TransferId,
    string Path,
    long Size,
    string FromDeviceId,
    /// <summary>May be empty when the device directory read failed.</summary>
    string FromDeviceName);

/// <summary>
/// Cloud file transfer. Carries a file when the LAN route is not available.
/// </summary>
public sealed class FileTransferClient
{
    private readonly OpsApi _api;
    private readonly IDeviceIdentity _identity;
    private readonly Func<bool> _isSignedIn;
    private readonly Func<string> _downloadsDir;

    private readonly object _lock = new();
    private bool _pulling;
    private bool _pullAgain;

    public FileTransferClient(OpsApi api, IDeviceIdentity identity, Func<bool> isSignedIn, Func<string> downloadsDir)
    {
        _api = api;
        _identity = identity;
        _isSignedIn = isSignedIn;
        _downloadsDir = downloadsDir;
    }

    /// <summary>
    /// Fires for each file that lands, on whatever thread calls <see cref="PullAsync"/>.
    /// </summary>
    public event Action<ReceivedFile>? FileReceived;

    public async Task PullAsync(CancellationToken ct = default)
    {
        if (!_isSignedIn() || string.IsNullOrEmpty(_identity.Fingerprint))
            return;

        lock (_lock)
        {
            if (_pulling) { _pullAgain = true; return; }
            _pulling = true;
        }
        try
        {
            while (true)
            {
                lock (_lock) _pullAgain = false;
                await PullOnceAsync(_identity.Fingerprint, ct).ConfigureAwait(false);
                lock (_lock) { if (!_pullAgain) break; }
            }
        }
        finally { lock (_lock) _pulling = false; }
    }

    private async Task PullOnceAsync(string deviceId, CancellationToken ct)
    {
        IReadOnlyList<OpsTransferItem> items;
        try
        {
            items = await _api.ListTransfersAsync(deviceId, ct).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is OpsException or HttpRequestException or OperationCanceledException && !ct.IsCancellationRequested)
        {
            AppLog.App.Information("file transfer: list failed {Error}", ex.GetType().Name);
            return;
        }
        if (items.Count == 0) return;

        // One device lookup per batch; a failed read leaves the names empty and the files still download.
        var names = new Dictionary<string, string>();
        try
        {
            foreach (var device in await _api.FetchDevicesAsync(ct).ConfigureAwait(false))
                names[device.DeviceId] = device.Name;
        }
        catch (Exception ex) when (ex is OpsException or HttpRequestException or OperationCanceledException && !ct.IsCancellationRequested)
        {
        }

        foreach (var item in items)
        {
            var tmp = Path.Combine(Path.GetTempPath(), $"teltatix-transfer-{Guid.NewGuid():N}");
            try
            {
                await _api.DownloadTransferAsync(item.Id, deviceId, tmp, ct).ConfigureAwait(false);
                var savedAs = MoveIntoDirectory(tmp, _downloadsDir(), item.Filename);
                AppLog.App.Information("file transfer: received {Bytes} bytes", item.Size);
                FileReceived?.Invoke(new ReceivedFile(
                    item.Id, savedAs, item.Size, item.FromDeviceId, names.GetValueOrDefault(item.FromDeviceId, "")));
            }
            catch (Exception ex) when (ex is OpsException or HttpRequestException or IOException or UnauthorizedAccessException or OperationCanceledException && !ct.IsCancellationRequested)
            {
                AppLog.App.Information("file transfer: download failed {Error}", ex.GetType().Name);
            }
        }
    }

    /// <summary>
    /// Uploads one file to the relay for <paramref name="toDeviceId"/>. A file over
    /// <see cref="OpsApi.TransferMaxBytes"/>, or one the relay refuses as too large, is <see cref="TransferSendStatus.TooLarge"/>.
    /// </summary>
    public async Task<TransferSendResult> SendAsync(string filePath, string toDeviceId, string toPlatform,
        IProgress<double>? progress = null, CancellationToken ct = default)
    {
        var info = new FileInfo(filePath);
        if (info.Length > OpsApi.TransferMaxBytes)
            return new TransferSendResult(TransferSendStatus.TooLarge, null, null);
        try
        {
            var id = await _api.UploadTransferAsync(filePath, info.Name, info.Length, MimeFor(info.Extension),
                toDeviceId, _identity.Fingerprint, progress, ct).ConfigureAwait(false);
            AppLog.App.Information("file transfer: sent {Bytes} bytes to a {Platform} device", info.Length, toPlatform);
            return new TransferSendResult(TransferSendStatus.Sent, id, null);
        }
        catch (OpsException ex) when (ex.Status == 413)
        {
            return new TransferSendResult(TransferSendStatus.TooLarge, null, ex.ServerMessage);
        }
        catch (Exception ex) when (ex is OpsException or HttpRequestException or IOException or UnauthorizedAccessException
                                   || ex is OperationCanceledException && !ct.IsCancellationRequested)
        {
            AppLog.App.Information("file transfer: upload failed {Error}", ex.GetType().Name);
            return new TransferSendResult(TransferSendStatus.Failed, null, ex.Message);
        }
    }

    /// <summary>Move a temp file into <paramref name="dir"/>, never overwriting; returns the final path.</summary>
    public static string MoveIntoDirectory(string tmpPath, string dir, string filename)
    {
        Directory.CreateDirectory(dir);
        var safe = SanitizeFileName(filename);
        var baseName = Path.GetFileNameWithoutExtension(safe);
        var ext = Path.GetExtension(safe);

        for (var n = 0; ; n++)
        {
            var candidate = n == 0 ? safe : $"{baseName} ({n}){ext}";
            var full = Path.Combine(dir, candidate);

            // Skip a path that exists either way; we never overwrite. A file created between the check and the
            // move is caught by the IOException filter below.
            if (File.Exists(full) || Directory.Exists(full)) continue;

            try
            {
                File.Move(tmpPath, full);
            }
            catch (IOException) when (File.Exists(full))
            {
                continue;
            }
            catch
            {
                // A failed move must not leak the temp file.
                TryDelete(tmpPath);
                throw;
            }

            MarkFromInternet(full);
            return full;
        }
    }

    /// <remarks>
    /// Adds the Mark-of-the-Web, as a browser download would, so Windows treats the file as coming from the
    /// internet. Windows only.
    /// </remarks>
    private static void MarkFromInternet(string path)
    {
        if (!OperatingSystem.IsWindows()) return;
        try { File.WriteAllText(path + ":Zone.Identifier", "[ZoneTransfer]\r\nZoneId=3\r\n"); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or NotSupportedException) { }
    }

    private static void TryDelete(string path)
    {
        try { File.Delete(path); }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }

    internal static string SanitizeFileName(string filename)
    {
        // Never trust the sender's path; keep the last segment, replace control characters and the characters
        // Windows rejects, and turn an empty result into something openable.
        var name = filename.Replace('\\', '/');
        var slash = name.LastIndexOf('/');
        if (slash >= 0) name = name[(slash + 1)..];

        var sb = new System.Text.StringBuilder(name.Length);
        foreach (var c in name)
            sb.Append(c < ' ' || "<>:\"|?*".Contains(c) ? '-' : c);

        var safe = sb.ToString().Trim().TrimEnd('.');
        return safe is "" or "." or ".." ? "file" : safe;
    }

    /// <summary>
    /// Best-effort MIME type for an upload. Unknown extensions fall back to <c>application/octet-stream</c>.
    /// </summary>
    internal static string MimeFor(string extension) => extension.ToLowerInvariant() switch
    {
        ".txt" => "text/plain",
        ".md" => "text/markdown",
        ".csv" => "text/csv",
        ".htm" or ".html" => "text/html",
        ".json" => "application/json",
        ".xml" => "application/xml",
        ".pdf" => "application/pdf",
        ".zip" => "application/zip",
        ".rar" => "application/vnd.rar",
        ".7z" => "application/x-7z-compressed",
        ".doc" => "application/msword",
        ".docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
        ".xls" => "application/vnd.ms-excel",
        ".xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
        ".ppt" => "application/vnd.ms-powerpoint",
        ".pptx" => "application/vnd.openxmlformats-officedocument.presentationml.presentation",
        ".png" => "image/png",
        ".jpg" or ".jpeg" => "image/jpeg",
        ".gif" => "image/gif",
        ".webp" => "image/webp",
        ".heic" => "image/heic",
        ".bmp" => "image/bmp",
        ".svg" => "image/svg+xml",
        ".mp3" => "audio/mpeg",
        ".m4a" => "audio/mp4",
        ".wav" => "audio/wav",
        ".mp4" => "video/mp4",
        ".mov" => "video/quicktime",
        ".apk" => "application/vnd.android.package-archive",
        _ => "application/octet-stream",
    };
}
