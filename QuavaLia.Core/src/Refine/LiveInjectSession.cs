using Serilog;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Injection;
using QuavaLia.Core.Text;

namespace QuavaLia.Core.Refine;

/// Streams refined text into the target window as it arrives, so the caller need not insert
/// it a second time once the stream ends. Chunks are injected one after another; the final
/// tail is injected by FinishAsync.
///
/// The caller re-injects the text itself (FinishAsync returns false) when:
/// - nothing was committed, or the session was aborted.
/// - the foreground changed to a different window during the stream.
/// - prefix drift: the accumulated draft no longer extends what was already typed.
public sealed class LiveInjectSession : IAsyncDisposable
{
    /// Trailing graphemes held back from mid-stream chunks, since the end of the draft may
    /// still change.
    public const int TailMargin = 4;

    public const int MinChunk = 10;

    private static ILogger Logger => Log.ForContext("SourceContext", "inject");

    private readonly object _lock = new();
    private readonly CancellationTokenSource _lifetime = new();
    private readonly TextInjector _injector;
    private readonly IForegroundContext _foreground;
    private readonly nint _targetHwnd;
    private readonly bool _stripModalParticles;
    private readonly Func<CancellationToken,Task>? _beforeInject;
    private int _cancelRequested, _disposed;
    private int _pasteCount;

    private Task _chain = Task.CompletedTask;
    private string _planned = "";     // accumulated text already handed to the chain
    private string _committed = "";   // accumulated text the chain confirmed injected
    private bool _aborted;

    public LiveInjectSession(TextInjector injector, IForegroundContext foreground, nint targetHwnd,
        bool stripModalParticles, Func<CancellationToken,Task>? beforeInject = null)
    {
        _injector = injector;
        _foreground = foreground;
        _targetHwnd = targetHwnd;
        _stripModalParticles = stripModalParticles;
        _beforeInject = beforeInject;
    }

    public string Committed { get { lock (_lock) return _committed; } }
    public int PasteCount { get { lock (_lock) return _pasteCount; } }
    public bool Aborted { get { lock (_lock) return _aborted; } }

    /// Prefix-safe portion of the in-flight draft: holds back TailMargin graphemes.
    public static string SafePrefix(string accumulated)
    {
        if (Graphemes.Count(accumulated) <= TailMargin)
            return "";
        return Graphemes.DropLast(accumulated, TailMargin);
    }

    /// Strips lead tags (and, if enabled, trailing modal particles) from the draft, then queues
    /// the new safe portion once it has grown by at least MinChunk graphemes.
    public void Advance(string accumulated)
    {
        lock (_lock)
        {
            if (_aborted)
                return;
            var stripped = LeadTagStripper.StripStreaming(accumulated);
            var safe = SafePrefix(_stripModalParticles ? ModalParticles.StripTrailing(stripped) : stripped);
            if (Graphemes.Count(safe) - Graphemes.Count(_planned) < MinChunk)
                return;
            if (!safe.StartsWith(_planned, StringComparison.Ordinal))
            {
                Logger.Information("live-inject: prefix drift at {Chars} chars, aborting", Graphemes.Count(_planned));
                _aborted = true;
                return;
            }
            var chunk = safe[_planned.Length..];
            _planned = safe;
            _chain = _chain.ContinueWith(_ => AppendAsync(chunk, finalChunk: false),
                TaskScheduler.Default).Unwrap();
        }
    }

    /// Resolves once every planned chunk has settled (injected or aborted).
    public Task DrainAsync()
    {
        lock (_lock)
            return _chain;
    }

    /// Marks the session aborted, cancels any pending injection and waits for the chain to settle.
    public async Task AbortAsync()
    {
        Task chain;
        lock (_lock)
        {
            _aborted = true;
            chain = _chain;
        }
        if (Interlocked.Exchange(ref _cancelRequested, 1) == 0)
            _lifetime.Cancel();
        await chain.ConfigureAwait(false);
    }

    public async ValueTask DisposeAsync()
    {
        if (Interlocked.Exchange(ref _disposed, 1) != 0)
            return;
        await AbortAsync().ConfigureAwait(false);
        _lifetime.Dispose();
    }

    /// Drains, then returns true when `finalText` extends exactly what this session already typed
    /// and the remaining tail was injected too, so the caller has nothing to re-inject.
    /// Returns false on abort or divergence — the text will then be re-injected by the normal path.
    public async Task<bool> FinishAsync(string finalText)
    {
        await DrainAsync().ConfigureAwait(false);
        string committed;
        lock (_lock)
        {
            if (_aborted || _committed.Length == 0)
                return false;
            committed = _committed;
        }
        if (finalText.StartsWith(committed, StringComparison.Ordinal))
        {
            var tail = finalText[committed.Length..];
            Logger.Information("live-inject: done {Committed}+{Tail} chars in {Pastes} pastes",
                Graphemes.Count(committed), Graphemes.Count(tail), PasteCount);
            return tail.Length == 0 || await AppendAsync(tail, finalChunk: true).ConfigureAwait(false);
        }
        Logger.Information("live-inject: DIVERGED injected={Injected} final={Final}, stopping",
            Graphemes.Count(committed), Graphemes.Count(finalText));
        lock (_lock) _aborted = true;
        return false;
    }

    // Any failure — foreground change, refused injection, cancellation or error — aborts the session.
    private async Task<bool> AppendAsync(string text, bool finalChunk)
    {
        lock (_lock) if (_aborted) return false;
        try
        {
            if (_beforeInject is not null)
                await _beforeInject(_lifetime.Token).ConfigureAwait(false);
            _lifetime.Token.ThrowIfCancellationRequested();
            if (_foreground.CurrentHwnd() != _targetHwnd)
            {
                Logger.Information("live-inject: foreground window changed, aborting");
                lock (_lock) _aborted = true;
                return false;
            }
            if (!await _injector.InjectAsync(text, finalChunk, _lifetime.Token, _targetHwnd).ConfigureAwait(false))
            {
                Logger.Information("live-inject: inject failed after {Chars} chars", Graphemes.Count(Committed));
                lock (_lock) _aborted = true;
                return false;
            }
        }
        catch (OperationCanceledException) when (_lifetime.IsCancellationRequested)
        {
            lock (_lock) _aborted = true;
            return false;
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            Logger.Warning("live-inject: inject threw {Error}, aborting", ex.GetType().Name);
            lock (_lock) _aborted = true;
            return false;
        }
        lock (_lock)
        {
            _committed += text;
            _pasteCount++;
        }
        return true;
    }
}
