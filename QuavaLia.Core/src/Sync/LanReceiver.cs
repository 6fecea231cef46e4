/*
 * Runs the receiving side of LAN transfer. Start binds a listener that calls HandleConnectionAsync
 * for each connection, then advertises the port and device fingerprint through discovery; Stop
 * undoes both. Each connection is handed to a new LanUploadConnection. VerifyAsync, DownloadsDir
 * and RaiseReceived are the internal entry points. A ticket passes only if the ops API accepts it,
 * names the same sender and carries a nonce not seen before. The nonce table is shared by all
 * connections and guarded by _lock.
 */
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Diagnostics;
using QuavaLia.Core.Net;

namespace QuavaLia.Core.Sync;

public sealed class LanReceiver
{
    private readonly OpsApi _api;
    private readonly IDeviceIdentity _identity;
    private readonly ILanListener _listener;
    private readonly ILanDiscovery _discovery;
    private readonly Func<string> _downloadsDir;
    /// <summary>
    /// Maps each consumed nonce to the Unix-millisecond time after which it is pruned.
    /// </summary>
    private readonly Dictionary<string, long> _usedNonces = new();
    private readonly object _lock = new();

    public event Action<ReceivedFile>? FileReceived;
    public bool IsReady { get; private set; }
    internal string DownloadsDir => _downloadsDir();

    public LanReceiver(OpsApi api, IDeviceIdentity identity, ILanListener listener,
        ILanDiscovery discovery, Func<string> downloadsDir)
    {
        _api = api;
        _identity = identity;
        _listener = listener;
        _discovery = discovery;
        _downloadsDir = downloadsDir;
    }

    // Idempotent. A failure between Start and Register would leak the
    // listener; rolling back keeps a retry able to bind a fresh port.
    public bool Start(string instanceName)
    {
        if (IsReady) return true;
        string fingerprint = _identity.Fingerprint;
        // Without a fingerprint there is nothing to advertise or to verify tickets against.
        if (string.IsNullOrEmpty(fingerprint)) return false;
        int port = _listener.Start(HandleConnectionAsync);
        // A non-positive port is how a failed listener start is reported here.
        if (port <= 0) return false;
        if (!_discovery.Register(instanceName, port, fingerprint))
        {
            _listener.Stop();
            return false;
        }
        IsReady = true;
        AppLog.App.Information("lan receive: listening on port {Port}", port);
        return true;
    }

    public void Stop()
    {
        // IsReady is cleared first, so a later Start runs the full bind and register again.
        IsReady = false;
        _discovery.Unregister();
        _listener.Stop();
    }

    public Task HandleConnectionAsync(Stream stream, CancellationToken ct) =>
        new LanUploadConnection(this, stream).RunAsync(ct);

    internal async Task<LanVerdict> VerifyAsync(string ticket, string from, CancellationToken ct)
    {
        // The linked source ends the call on caller cancellation or after VerifyTimeout; either
        // one surfaces below as OperationCanceledException and maps to Unavailable.
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        cts.CancelAfter(LanProtocol.VerifyTimeout);
        try
        {
            OpsLanVerifyResponse response = await _api
                .VerifyLanTicketAsync(_identity.Fingerprint, ticket, cts.Token)
                .ConfigureAwait(false);
            // Short-circuit order matters: the nonce is consumed only after the API says ok and
            // the sender matches, so a mismatched reply does not use up the nonce.
            bool ok = response.Ok && response.FromDeviceId == from &&
                ConsumeNonce(response.Nonce, response.ExpiresAt);
            return ok ? LanVerdict.Ok : LanVerdict.Rejected;
        }
        catch (OpsException ex) when (ex.Status is 400 or 403)
        {
            return LanVerdict.Rejected;
        }
        catch (OpsException) { return LanVerdict.Unavailable; }
        catch (HttpRequestException) { return LanVerdict.Unavailable; }
        catch (OperationCanceledException) { return LanVerdict.Unavailable; }
    }

    // A nonce is single-use until it expires, and is kept for at least ten minutes.
    internal bool ConsumeNonce(string nonce, long expiresAt)
    {
        long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        lock (_lock)
        {
            // Expired entries are pruned on every call, so the table holds only nonces still
            // inside their retention time.
            foreach (string key in _usedNonces
                         .Where(kv => kv.Value <= now)
                         .Select(kv => kv.Key).ToList())
                _usedNonces.Remove(key);
            // An empty nonce is always refused, and so is a repeat within its retention time.
            if (string.IsNullOrEmpty(nonce) || _usedNonces.ContainsKey(nonce)) return false;
            // If expiresAt is one minute away, the entry stays for now + 600,000 ms (ten minutes);
            // if it is an hour away, it stays the full hour.
            _usedNonces[nonce] = Math.Max(expiresAt, now + 600_000);
            return true;
        }
    }

    /// <summary>
    /// With no subscribers this does nothing; handlers run on the calling thread.
    /// </summary>
    internal void RaiseReceived(ReceivedFile file) => FileReceived?.Invoke(file);
}
