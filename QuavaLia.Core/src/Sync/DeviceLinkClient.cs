using System.Text.Json;
using System.Text.Json.Nodes;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Diagnostics;
using QuavaLia.Core.Net;

namespace QuavaLia.Core.Sync;

/// <summary>
/// The device-link WebSocket: subscribe for this device, and the server pushes
/// 'clipboard' (output changed) and 'transfer' (new file) hints. Push only: every
/// authoritative read still goes over HTTPS, and a slow fallback poll covers dead
/// connections and environments that block the socket.
///
/// Lifecycle: one background loop owns connect + receive + doze + backoff.
///  - <see cref="Start"/> begins the loop (no-op while one is running).
///  - <see cref="Reconnect"/> cancels the current attempt and a pending doze and
///    skips the next doze once.
///  - <see cref="Stop"/> cancels everything.
/// The backoff doze is a cancellable delay, so Reconnect/Stop need no timers and
/// Stop is immediate.
/// </summary>
public sealed class DeviceLinkClient : IDisposable
{
    public static readonly TimeSpan PingIntervalDefault = TimeSpan.FromSeconds(30);
    public static readonly TimeSpan FallbackPullIntervalDefault = TimeSpan.FromMinutes(5);
    public const double MaxBackoffSeconds = 60;

    internal TimeSpan PingInterval { get; set; } = PingIntervalDefault;
    internal TimeSpan FallbackPullInterval { get; set; } = FallbackPullIntervalDefault;
    internal Func<TimeSpan, CancellationToken, Task> Delay { get; set; } = Task.Delay;

    private readonly OpsHttp _http;
    private readonly Func<string?> _token;
    private readonly IDeviceIdentity _identity;
    private readonly object _lock = new();
    private CancellationTokenSource? _run;
    private CancellationTokenSource? _attempt;
    private CancellationTokenSource? _backoff;
    private bool _connected;
    private bool _skipBackoff;
    private int _attempts;

    public DeviceLinkClient(OpsHttp http, Func<string?> token, IDeviceIdentity identity)
    {
        _http = http;
        _token = token;
        _identity = identity;
    }

    /// <summary>The server reported 'ready'. The host should re-pull clipboard and
    /// transfer lists once: the socket may have missed events while it was down.</summary>
    public event Action? Ready;

    /// <summary>A 'clipboard' frame for this account.</summary>
    public event Action? ClipboardSignal;

    /// <summary>A 'transfer' frame for this account.</summary>
    public event Action? TransferSignal;

    /// <summary>The slow fallback poll fired (every <see cref="FallbackPullInterval"/>
    /// while running).</summary>
    public event Action? FallbackPull;

    public bool IsRunning { get { lock (_lock) return _run is not null; } }
    public bool IsConnected { get { lock (_lock) return _connected; } }

    /// <summary>Exponential backoff, capped at 60s.</summary>
    public static TimeSpan BackoffDelay(int attempts) =>
        TimeSpan.FromSeconds(Math.Min(MaxBackoffSeconds, Math.Pow(2, attempts)));

    public void Start()
    {
        CancellationTokenSource run;
        lock (_lock)
        {
            if (_run is not null) return;
            run = _run = new CancellationTokenSource();
            _attempts = 0;
        }
        _ = Task.Run(() => RunLoopAsync(run.Token));
        _ = Task.Run(() => FallbackLoopAsync(run.Token));
    }

    /// <summary>Close the socket, stop retrying and the fallback poll.</summary>
    public void Stop()
    {
        CancellationTokenSource? run;
        lock (_lock)
        {
            run = _run;
            _run = null;
            _attempt?.Cancel();
            _backoff?.Cancel();
            _connected = false;
            _attempts = 0;
        }
        run?.Cancel();
    }

    /// <summary>Make the link connect now: cancel a pending backoff doze and the
    /// current attempt, reset the doze count and skip the next doze. No-op when not
    /// running, or when <paramref name="force"/> is false and already connected.</summary>
    public void Reconnect(bool force = true)
    {
        lock (_lock)
        {
            if (_run is null) return;
            if (!force && _connected) return;
            _skipBackoff = true;
            _attempts = 0;
            _attempt?.Cancel();
            _backoff?.Cancel();
        }
    }

    public void Dispose() => Stop();

    private async Task RunLoopAsync(CancellationToken stop)
    {
        while (!stop.IsCancellationRequested)
        {
            await ConnectOnceAsync(stop).ConfigureAwait(false);
            if (stop.IsCancellationRequested) return;
            TimeSpan wait;
            CancellationTokenSource backoff;
            lock (_lock)
            {
                if (_skipBackoff)
                {
                    _skipBackoff = false;
                    continue;
                }
                wait = BackoffDelay(_attempts);
                _attempts++;
                backoff = _backoff = CancellationTokenSource.CreateLinkedTokenSource(stop);
            }
            try { await Delay(wait, backoff.Token).ConfigureAwait(false); }
            catch (OperationCanceledException) { }
            finally
            {
                lock (_lock)
                {
                    if (ReferenceEquals(_backoff, backoff)) _backoff = null;
                    _skipBackoff = false;
                }
                backoff.Dispose();
            }
        }
    }

    private async Task ConnectOnceAsync(CancellationToken stop)
    {
        string token;
        try { token = await _http.Auth.EnsureFreshAsync(_token(), stop).ConfigureAwait(false); }
        catch (OperationCanceledException) { return; }
        string deviceId = _identity.Fingerprint;
        if (string.IsNullOrEmpty(token) || string.IsNullOrEmpty(deviceId)) return;

        CancellationTokenSource attempt;
        lock (_lock) attempt = _attempt = CancellationTokenSource.CreateLinkedTokenSource(stop);
        var uri = OpsHttp.WebSocketUri(_http.Endpoint.PickRequestBase(), "/v1/devices/link",
            "deviceId=" + Uri.EscapeDataString(deviceId));
        using var ws = _http.WebSocketFactory();
        try
        {
            await ws.ConnectAsync(uri, _http.Headers(token), attempt.Token).ConfigureAwait(false);
            string hello = new JsonObject { ["type"] = "hello", ["deviceId"] = deviceId }
                .ToJsonString();
            await ws.SendTextAsync(hello, attempt.Token).ConfigureAwait(false);
            lock (_lock) _connected = true;
            _ = PingLoopAsync(ws, attempt.Token);
            while (await ws.ReceiveTextAsync(attempt.Token).ConfigureAwait(false) is { } message)
            {
                // A received frame proves the chain healthy; don't punish future
                // drops by continuing an earlier backoff ramp.
                lock (_lock) _attempts = 0;
                OnFrame(message);
            }
            AppLog.App.Information("device-link: closed by server");
        }
        catch (Exception e) when (e is not OperationCanceledException || !stop.IsCancellationRequested)
        {
            // A 401 on the handshake means the token was rejected: let auth heal it.
            // Log only the exception type.
            if (e is WsHandshakeException { StatusCode: 401 })
                _http.Auth.HealAsync(token);
            AppLog.App.Information("device-link: down ({Error})", e.GetType().Name);
        }
        catch (OperationCanceledException) { }
        finally
        {
            lock (_lock)
            {
                _connected = false;
                if (ReferenceEquals(_attempt, attempt)) _attempt = null;
            }
            attempt.Cancel();
            ws.Abort();
            attempt.Dispose();
        }
    }

    private async Task PingLoopAsync(IWsConnection ws, CancellationToken ct)
    {
        try
        {
            while (true)
            {
                await Task.Delay(PingInterval, ct).ConfigureAwait(false);
                await ws.SendTextAsync("{\"type\":\"ping\"}", ct).ConfigureAwait(false);
            }
        }
        catch (Exception) { /* dies with the connection */ }
    }

    private async Task FallbackLoopAsync(CancellationToken stop)
    {
        try
        {
            while (true)
            {
                await Task.Delay(FallbackPullInterval, stop).ConfigureAwait(false);
                FallbackPull?.Invoke();
            }
        }
        catch (OperationCanceledException) { }
    }

    private void OnFrame(string text)
    {
        string? type;
        try
        {
            type = (JsonNode.Parse(text) as JsonObject)?["type"] is JsonValue v
                && v.TryGetValue<string>(out var t) ? t : null;
        }
        catch (JsonException) { return; }
        switch (type)
        {
            case "ready":
                AppLog.App.Information("device-link: ready");
                Ready?.Invoke();
                break;
            case "clipboard":
                ClipboardSignal?.Invoke();
                break;
            case "transfer":
                TransferSignal?.Invoke();
                break;
            // pong and anything unknown: nothing to do.
        }
    }
}
