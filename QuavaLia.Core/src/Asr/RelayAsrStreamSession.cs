/*
 * Streams PCM audio to a relay speech-recognition service over a WebSocket and turns the server's
 * JSON events into one transcript result. StartAsync opens the session and arms a start timeout.
 * Audio that arrives before the server's "started" event waits in _pending, is moved into _outbox
 * in a single batch, and later frames go straight to _outbox, which one send loop drains onto the
 * socket. The receive loop parses events, and its handlers resolve or reject the start and finish
 * completion sources. Every terminal path ends in Teardown, which marks the session torn down,
 * aborts the socket and cancels _life.
 */
using System.Buffers;
using System.Buffers.Binary;
using System.Diagnostics;
using System.Net.WebSockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Channels;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Diagnostics;
using QuavaLia.Core.Net;

namespace QuavaLia.Core.Asr;

/// <summary>
/// 流式中转站会话（§25 / wire.md §§5–8）。<para/>
/// <b>线程模型</b>：<c>_lock</c> 只保护状态字段与 <c>_outbox</c> 的**非阻塞写入**；
/// 任何 await 都不持锁；所有 <c>ws.Send…</c> 串行化在唯一的发送协程里（流水线 §8.3 的"frame 队列"）。
/// </summary>
public sealed partial class RelayAsrStreamSession : IAsrStreamSession, IAsyncDisposable
{
    /// <summary>
    /// Before "started", SendAudio quietly drops any frame once 320 are pending; this is a drop,
    /// not a failure.
    /// </summary>
    internal const int PendingFrameCap = 320;
    /// <summary>
    /// Counts frames accepted but not yet sent, whether pending or queued; reaching 321 marks
    /// delivery failed with "audio queue full".
    /// </summary>
    internal const int BufferedFrameCap = 321;
    /// <summary>
    /// The byte check subtracts instead of adding, so it cannot overflow: with 1,048,000 bytes
    /// buffered, a 1,000-byte frame fails because 1000 &gt; 1,048,576 − 1,048,000 = 576.
    /// </summary>
    internal const int BufferedByteCap = 1 * 1024 * 1024;
    internal const int MaxHotwords = 64;
    private const int SampleRate = 16000;
    /// <summary>
    /// The send loop matches this exact string to tell when the finish frame reaches the socket.
    /// </summary>
    private const string FinishFrame = """{"action":"finish"}""";

    private readonly OpsHttp _http;
    private string _token;
    private readonly IReadOnlyList<string> _hotwords;
    private readonly TimeSpan _startTimeout, _finishTimeout;
    private Uri _base = OpsEndpoint.PrimaryBase;

    private readonly object _lock = new();
    /// <summary>
    /// Carries byte[] audio frames and string text frames as object; because it is unbounded,
    /// TryWrite fails only after Teardown completes the writer.
    /// </summary>
    private readonly Channel<object> _outbox = Channel.CreateUnbounded<object>(
        new UnboundedChannelOptions { SingleReader = false });
    /// <summary>
    /// Cancelling this stops both loops and suppresses the start and finish timers; Teardown and
    /// DisposeAsync cancel it.
    /// </summary>
    private readonly CancellationTokenSource _life = new();
    /// <summary>
    /// Restarted by StartAsync; it gives the connect time and the start of the early-drop window.
    /// </summary>
    private readonly Stopwatch _clock = new();

    private IWsConnection? _ws;
    private Task? _startTask;
    private Task<AsrResult>? _finishTask;
    /// <summary>
    /// _active accepts audio, _started means the server sent "started", _finishing means finish was
    /// requested, _finishSending means the finish frame reached the socket, and _tornDown is
    /// terminal.
    /// </summary>
    private bool _active, _started, _finishing, _finishSending, _preempted, _tornDown;
    /// <summary>
    /// Set only by a clean "finished" event; BuildResult returns it ahead of every other case.
    /// </summary>
    private AsrResult? _completedResult;
    private TimeSpan? _startedAt;
    private int? _connectMs;
    private TaskCompletionSource? _startTcs, _finishTcs;
    private AsrFailure _failure;
    private string? _errorMessage;
    private string _lastText = "";
    private readonly List<byte[]> _pending = [];
    /// <summary>
    /// Decremented after each completed binary send, so a nonzero value at close or at "finished"
    /// means audio was lost.
    /// </summary>
    private int _bufferedAudioFrames, _bufferedAudioBytes;
    private bool _audioDeliveryFailed;
    private string? _audioFailureReason;
    /// <summary>
    /// A drop within 3 s after "started" is charged to the current base URL as a service failure.
    /// </summary>
    private static readonly TimeSpan EarlyDropWindow = TimeSpan.FromSeconds(3);

    internal RelayAsrStreamSession(OpsHttp http, string token, IReadOnlyList<string> hotwords,
        TimeSpan startTimeout, TimeSpan finishTimeout)
    {
        _http = http;
        _token = token;
        _hotwords = hotwords.Take(MaxHotwords).ToList();
        _startTimeout = startTimeout;
        _finishTimeout = finishTimeout;
    }

    internal bool IsTerminated { get { lock (_lock) return _tornDown || _audioDeliveryFailed; } }

    public event Action<string>? PartialText;
    public event Action? Started, Preempted;
    public bool WasPreempted { get { lock (_lock) return _preempted; } }
    public int? ConnectMs { get { lock (_lock) return _connectMs; } }

    public Task StartAsync(CancellationToken ct = default)
    {
        TaskCompletionSource tcs;
        lock (_lock)
        {
            if (_tornDown)
                return Task.FromException(new AsrStreamException(_failure, _errorMessage ?? "aborted"));
            // A second call returns the same start task, so a session starts at most once; ct only
            // bounds this caller's wait.
            if (_startTask is not null) return _startTask.WaitAsync(ct);
            _active = true; _finishing = false; _lastText = "";
            _pending.Clear();
            tcs = _startTcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            _startTask = tcs.Task;
            // Success and failure reports later go to the endpoint against this chosen base.
            _base = _http.Endpoint.PickRequestBase();
            _clock.Restart(); _startedAt = null;
        }
        _ = RunAsync();
        // OnlyOnRanToCompletion means the timer does nothing once _life is cancelled;
        // OnStartTimeout also returns if the session already started.
        _ = Task.Delay(_startTimeout, _life.Token).ContinueWith(_ => OnStartTimeout(),
            CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
        return tcs.Task.WaitAsync(ct);
    }

    public void SendAudio(ReadOnlyMemory<byte> pcm)
    {
        string? failure = null;
        lock (_lock)
        {
            // Audio before StartAsync, after FinishAsync, after teardown, or empty is ignored
            // without error.
            if (!_active || _finishing || _tornDown || pcm.IsEmpty) return;
            if (!_started && _pending.Count >= PendingFrameCap) return;
            if (_bufferedAudioFrames >= BufferedFrameCap ||
                pcm.Length > BufferedByteCap - _bufferedAudioBytes)
            {
                failure = "audio queue full";
                MarkAudioFailureLocked(failure);
            }
            else
            {
                // ToArray copies the data, so the caller may reuse its buffer after this returns.
                var frame = pcm.ToArray();
                _bufferedAudioFrames++; _bufferedAudioBytes += frame.Length;
                if (_started && _ws is not null)
                {
                    if (!_outbox.Writer.TryWrite(frame))
                    {
                        failure = "audio queue closed";
                        MarkAudioFailureLocked(failure);
                    }
                }
                else _pending.Add(frame);
            }
        }
        // Called outside the lock because it takes _lock itself, tears down the socket and
        // completes tasks.
        if (failure is not null) FailAudioDelivery(failure);
    }

    public Task<AsrResult> FinishAsync(CancellationToken ct = default)
    {
        lock (_lock)
        {
            // Repeated calls share the first finish task.
            if (_finishTask is not null) return _finishTask.WaitAsync(ct);
            _finishing = true;
            // Parsed as _ws null OR (not started AND (start no longer pending OR nothing
            // buffered)); for example, finishing before "started" with no audio returns the empty
            // result at once.
            if (_ws is null || !_started && (_startTcs is null || _pending.Count == 0))
                return (_finishTask = Task.FromResult(BuildResult())).WaitAsync(ct);
            var tcs = _finishTcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            if (_started) _outbox.Writer.TryWrite(FinishFrame); // 无界通道永不为满；未 started 时由 OnStarted 在缓存音频之后发
            return (_finishTask = WaitForFinishAsync(tcs)).WaitAsync(ct);
        }
    }

    private async Task<AsrResult> WaitForFinishAsync(TaskCompletionSource tcs)
    {
        // When no finished event arrives in time, the finish is resolved with whatever text came
        // in.
        _ = Task.Delay(_finishTimeout, _life.Token).ContinueWith(_ =>
        {
            lock (_lock) if (_finishTcs is null) return;
            // If the finish is still waiting while audio remains unsent, the timeout becomes an
            // audio failure rather than a best-effort result.
            if (FailAudioDelivery("audio send timeout", onlyIfUnsentFinish: true)) return;
            AppLog.Asr.Information("relay-ws finish timeout → {Chars} chars", LastTextLength());
            ResolveFinish(); // best effort：已收到的 lastText 返回；未发出的 finish 绝不标成成功
        }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
        await tcs.Task.ConfigureAwait(false);
        // BuildResult runs under the lock because it reads several state fields together.
        lock (_lock) return BuildResult();
    }

    public void Abort()
    {
        // Order matters: the flags are set first, so the waiters released next see a finishing,
        // inactive session before Teardown closes it.
        lock (_lock) { _active = false; _finishing = true; }
        RejectStart(AsrFailure.None, "aborted");
        ResolveFinish();
        Teardown();
    }

    public ValueTask DisposeAsync()
    {
        Abort();
        _life.Cancel();
        // The socket is read under the lock so this matches the lock-held writes to _ws.
        lock (_lock) _ws?.Dispose();
        return ValueTask.CompletedTask;
    }

    // ------------------------------------------------------------------ connection

    private void MarkAudioFailureLocked(string reason)
    {
        _audioDeliveryFailed = true;
        _audioFailureReason = reason;
        _active = false;
        if (!_preempted && !IsHardFailure(_failure))
        {
            _failure = AsrFailure.Network;
            _errorMessage = reason;
        }
    }

    /// <summary>音频 I/O 失败的唯一终态化入口。调用方禁止在持有 _lock 阻塞等待其返回。</summary>
    private bool FailAudioDelivery(string reason, bool onlyIfUnsentFinish = false)
    {
        TaskCompletionSource? start, finish;
        AsrFailure failure;
        string message;
        lock (_lock)
        {
            if (_tornDown) return false;
            // With onlyIfUnsentFinish, it acts only while a finish is waiting and audio frames
            // remain unsent.
            if (onlyIfUnsentFinish &&
                (_finishTcs is null || _bufferedAudioFrames == 0)) return false;
            MarkAudioFailureLocked(reason);
            // Claiming _tornDown under the lock makes the other terminal paths back off.
            _tornDown = true; _started = false;
            start = _startTcs; _startTcs = null;
            finish = _finishTcs; _finishTcs = null;
            failure = _failure;
            message = _errorMessage ?? reason;
        }
        AppLog.Asr.Warning("relay-ws uplink stopped: {Reason}", reason);
        Teardown();
        start?.TrySetException(new AsrStreamException(failure, message));
        // Finish is resolved, not faulted; BuildResult then reports Network with the stored reason
        // because _audioDeliveryFailed is set.
        finish?.TrySetResult();
        return true;
    }

    /// <summary>
    /// The only consumer that writes to the socket, so binary and text frames go out one at a time
    /// in queue order.
    /// </summary>
    private async Task SendLoopAsync(IWsConnection ws)
    {
        try
        {
            await foreach (var next in _outbox.Reader.ReadAllAsync(_life.Token).ConfigureAwait(false))
            {
                _life.Token.ThrowIfCancellationRequested();
                if (next is byte[] frame)
                {
                    await ws.SendBinaryAsync(frame, _life.Token).ConfigureAwait(false);
                    // Decrements only after the send completes; after teardown the counters are
                    // already zeroed and stay untouched.
                    lock (_lock) if (!_tornDown)
                    {
                        _bufferedAudioFrames--; _bufferedAudioBytes -= frame.Length;
                    }
                    continue;
                }
                if (next is not string text) continue;
                if (text == FinishFrame)
                {
                    // If the session is already torn down, the loop stops without sending finish;
                    // otherwise _finishSending is set before the send.
                    lock (_lock) { if (_tornDown) break; _finishSending = true; }
                }
                await ws.SendTextAsync(text, _life.Token).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException) when (_life.IsCancellationRequested) { }
        catch (Exception e) when (e is not OutOfMemoryException)
        {
            // Any other send error ends the session as an audio failure.
            FailAudioDelivery("audio send failed");
        }
    }

    private async Task ReceiveLoopAsync(IWsConnection ws)
    {
        try
        {
            while (true)
            {
                var text = await ws.ReceiveTextAsync(_life.Token).ConfigureAwait(false);
                // A null message means the peer closed the socket.
                if (text is null) { OnSocketDown(null); return; }
                HandleEvent(text);
            }
        }
        catch (OperationCanceledException) when (_life.IsCancellationRequested) { }
        catch (Exception e) { OnSocketDown(e); }
    }

    /// <summary>
    /// With no hotwords this yields {"action":"start","sampleRate":16000,"langHints":["zh","en"]}.
    /// </summary>
    private string StartFrame()
    {
        var start = new JsonObject
        {
            ["action"] = "start", ["sampleRate"] = SampleRate,
            ["langHints"] = new JsonArray("zh", "en"),
        };
        if (_hotwords.Count > 0)
            start["context"] = new JsonObject { ["hotwords"] = new JsonArray(_hotwords.Select(h => (JsonNode?)h).ToArray()) };
        return start.ToJsonString();
    }

    // ------------------------------------------------------------------ disconnect / error paths

    private void OnSocketDown(Exception? error)
    {
        bool started, wasConnecting, finishing, active, tornDown, failPending;
        TimeSpan? startedAt;
        lock (_lock)
        {
            tornDown = _tornDown;
            started = _started; _started = false; startedAt = _startedAt;
            wasConnecting = _startTcs is not null; finishing = _finishing; active = _active;
            failPending = !tornDown && _bufferedAudioFrames > 0; // 已产生可转写语音却未独立提交 → 不允许裸 close 成普通取消
            if (failPending) MarkAudioFailureLocked("audio upload interrupted");
        }
        // An already torn-down session only needs its finish waiter released.
        if (tornDown) { ResolveFinish(); return; }
        if (failPending)
        {
            // A drop while connecting counts as a connect failure; a drop within 3 s of "started"
            // while still streaming counts as a service failure.
            if (wasConnecting) _http.Endpoint.NoteConnectFailure(_base);
            else if (started && !finishing && active && startedAt is { } t &&
                _clock.Elapsed - t < EarlyDropWindow)
                _http.Endpoint.NoteServiceFailure(_base);
            FailAudioDelivery("audio upload interrupted");
            return;
        }

        AppLog.Asr.Information("relay-ws down: {Error} started={Started} finishing={Finishing} textSoFar={Chars}chars",
            error?.GetType().Name ?? "closed", started, finishing, LastTextLength());

        // A close while finishing or already inactive is a normal end; ResolveFinish returns the
        // text received so far.
        if (finishing || !active) { Teardown(); ResolveFinish(); return; }

        if (wasConnecting)
        {
            _http.Endpoint.NoteConnectFailure(_base);
            SetFailure(AsrFailure.Network, error?.Message ?? "connection closed");
            RejectStart(AsrFailure.Network, error?.Message ?? "connection closed");
            Teardown();
        }
        else if (started && startedAt is { } t && _clock.Elapsed - t < EarlyDropWindow)
        {
            // started 之后 3 s 内 Closed 无 finish/error：若不是 DEVICE_PREEMPTED close，仍计入当前 baseUrl（§4.6）
            _http.Endpoint.NoteServiceFailure(_base);
            SetFailure(AsrFailure.Network, error?.Message ?? "connection closed");
        }
        else
        {
            SetFailure(AsrFailure.Network, error?.Message ?? "connection closed");
        }
        Teardown();
        ResolveFinish();
    }

    private void OnStartTimeout()
    {
        TaskCompletionSource? tcs;
        AsrFailure failure;
        string message;
        bool reportFailure;
        lock (_lock)
        {
            if (_startTcs is null || _started || _tornDown) return;
            tcs = _startTcs; _startTcs = null; _tornDown = true;
            // Only the first failure is reported, so an earlier server error does not also
            // penalize the endpoint.
            reportFailure = _failure == AsrFailure.None;
            if (reportFailure) { _failure = AsrFailure.Network; _errorMessage = "start timeout"; }
            failure = _failure;
            message = _errorMessage ?? "start timeout";
        }
        if (reportFailure) _http.Endpoint.NoteServiceFailure(_base); // started 前即超时，等同 pre-connecting（§4.6）
        Teardown();
        tcs.TrySetException(new AsrStreamException(failure, message));
        ResolveFinish();
    }

    /// <summary>
    /// Safe to repeat. Completing the writer first makes later TryWrite calls fail, aborting the
    /// socket and cancelling _life stop both loops, and the drain drops queued frames.
    /// </summary>
    private void Teardown()
    {
        IWsConnection? ws;
        lock (_lock)
        {
            ws = _ws; _active = false; _started = false; _tornDown = true; _pending.Clear();
            _bufferedAudioFrames = _bufferedAudioBytes = 0;
        }
        _outbox.Writer.TryComplete();
        ws?.Abort();
        _life.Cancel();
        while (_outbox.Reader.TryRead(out _)) { }
    }

    // ------------------------------------------------------------------ server events

    private void HandleEvent(string text)
    {
        JsonObject? o;
        // Unparseable messages and non-object JSON are ignored.
        try { o = JsonNode.Parse(text) as JsonObject; } catch (JsonException) { return; }
        if (o is null) return;
        lock (_lock) if (_tornDown) return;
        switch (Str(o, "event"))
        {
            case "started":
                OnStarted(); break;
            case "partial" or "final":
                var partial = Str(o, "text") ?? "";
                if (partial.Length == 0) break;
                // Each partial or final event replaces _lastText rather than appending, and text
                // is dropped after preemption.
                lock (_lock) { if (_preempted || _tornDown) return; _lastText = partial; }
                PartialText?.Invoke(partial); break;
            case "finished":
                OnServerFinished(); break;
            case "error":
                OnServerError(Str(o, "code") ?? "", Str(o, "message") ?? "relay error"); break;
        }
    }

    private void OnServerFinished()
    {
        TaskCompletionSource? finish;
        bool incomplete;
        lock (_lock)
        {
            if (_tornDown) return;
            // "finished" is accepted only after finish was requested, its frame reached the
            // socket, and all audio was sent; with two frames still queued, it becomes a
            // "premature finished" Network failure.
            incomplete = !_finishing || !_finishSending || _bufferedAudioFrames != 0;
            if (incomplete) { MarkAudioFailureLocked("premature finished"); finish = null; }
            else
            {
                // The result is fixed before teardown, so later state changes cannot alter it.
                _completedResult = BuildResult();
                _tornDown = true; _active = false; _started = false;
                finish = _finishTcs; _finishTcs = null;
            }
        }
        if (incomplete) { FailAudioDelivery("premature finished"); return; }
        AppLog.Asr.Information("relay-ws finished event → {Chars} chars", LastTextLength());
        Teardown();
        finish?.TrySetResult();
    }

    private void OnStarted()
    {
        double ms;
        int flushed;
        lock (_lock)
        {
            // Ignored after teardown, when inactive, when the start is no longer pending (for
            // example, after it timed out), or when FinishAsync already returned its result
            // immediately.
            if (_tornDown || !_active || _finishing && _finishTcs is null || _startTcs is null) return;
            _started = true;
            _startedAt = _clock.Elapsed;
            ms = _clock.Elapsed.TotalMilliseconds; _connectMs = (int)ms;
            flushed = _pending.Count;
            foreach (var f in _pending) _outbox.Writer.TryWrite(f); // 启动唯一的一批入队（§25.7.2）；无界通道永不为满
            _pending.Clear();
            // A finish requested before "started" is queued after the buffered audio, so the
            // server receives all of it first.
            if (_finishing) _outbox.Writer.TryWrite(FinishFrame);
        }
        _http.Endpoint.NoteSuccess(_base, ms);
        AppLog.Asr.Information("relay-ws started in {Ms}ms, flushing {Frames} buffered frames", (int)ms, flushed);
        Started?.Invoke();
        ResolveStart();
    }

    private void OnServerError(string code, string message)
    {
        AppLog.Asr.Warning("relay-ws server error: code={Code} {Message}", code, message);
        if (code == "DEVICE_PREEMPTED")
        {
            // 在释放 _lock 之后再发出：事件回调里若立刻 Abort() 也不会在 _lock 内死锁
            lock (_lock) { _preempted = true; _lastText = ""; _failure = AsrFailure.Preempted; _errorMessage = message; }
            Preempted?.Invoke();
            RejectStart(AsrFailure.Preempted, message);
            ResolveFinish();
            Teardown();
            return;
        }
        // Codes other than these two map to QuotaExceeded when the message reads as a quota
        // message, otherwise to UplinkFailed.
        var failure = code switch
        {
            "UNAUTHORIZED" => AsrFailure.Unauthorized,
            "QUOTA_EXCEEDED" => AsrFailure.QuotaExceeded,
            _ => OpsException.IsQuotaText(message) ? AsrFailure.QuotaExceeded : AsrFailure.UplinkFailed,
        };
        SetFailure(failure, message);
        // Fire-and-forget, using the token this session was created with.
        if (failure == AsrFailure.Unauthorized) _ = _http.Auth.HealAsync(_token);
        bool connecting, finishing;
        lock (_lock) { connecting = _startTcs is not null; finishing = _finishing; }
        // While connecting or on a hard failure the session ends; a soft error mid-stream keeps
        // the socket open and, during finish, fails only if audio is still unsent.
        if (connecting || IsHardFailure(failure))
        {
            RejectStart(failure, message);
            ResolveFinish();
            Teardown();
        }
        else if (finishing && !FailAudioDelivery("audio incomplete after server error", onlyIfUnsentFinish: true))
            ResolveFinish(); // 不关 socket：服务器可能已发出 final；已缓存 partial 照常返回，无则走失败兜底
    }

    /// <summary>
    /// A preemption is never replaced, and an earlier failure is overwritten only by a hard failure
    /// over a soft one: Network then Unauthorized ends as Unauthorized, while the reverse stays
    /// Unauthorized.
    /// </summary>
    private void SetFailure(AsrFailure failure, string message)
    {
        lock (_lock)
        {
            if (_preempted) return; // 抢占是独立结果，后续 Closed 不得把它降级成断线
            if (_failure != AsrFailure.None && (IsHardFailure(_failure) || !IsHardFailure(failure))) return;
            _failure = failure; _errorMessage = message;
        }
    }

    private static bool IsHardFailure(AsrFailure failure) => failure is AsrFailure.Preempted
        or AsrFailure.Unauthorized or AsrFailure.QuotaExceeded;

    /// <summary>
    /// Caller must hold _lock. The order is: completed result, then preemption, hard failure, lost
    /// audio, and received text, then the stored failure.
    /// </summary>
    private AsrResult BuildResult()
    {
        if (_completedResult is not null) return _completedResult;
        if (_preempted) return new AsrResult("", AsrFailure.Preempted, _errorMessage, _connectMs);
        if (IsHardFailure(_failure)) return new AsrResult("", _failure, _errorMessage, _connectMs);
        if (_audioDeliveryFailed) return new AsrResult("", AsrFailure.Network, _audioFailureReason, _connectMs);
        if (_lastText.Length > 0) return new AsrResult(_lastText, AsrFailure.None, null, _connectMs);
        return new AsrResult("", _failure, _errorMessage, _connectMs);
    }

    /// <summary>
    /// Each helper takes the completion source out under the lock and completes it outside, so each
    /// one completes at most once.
    /// </summary>
    private void ResolveStart() { TaskCompletionSource? tcs; lock (_lock) { tcs = _startTcs; _startTcs = null; } tcs?.TrySetResult(); }
    private void RejectStart(AsrFailure failure, string message) { TaskCompletionSource? tcs; lock (_lock) { tcs = _startTcs; _startTcs = null; } tcs?.TrySetException(new AsrStreamException(failure, message)); }
    private void ResolveFinish() { TaskCompletionSource? tcs; lock (_lock) { tcs = _finishTcs; _finishTcs = null; } tcs?.TrySetResult(); }
    private int LastTextLength() { lock (_lock) return _lastText.Length; }
    /// <summary>
    /// Returns null when the key is missing or its value is not a JSON string.
    /// </summary>
    private static string? Str(JsonObject o, string key) => o[key] is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;
}
