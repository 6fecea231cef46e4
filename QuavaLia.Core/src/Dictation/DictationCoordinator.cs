/*
 * Runs one dictation from hotkey press to text landing in the focused field. A press starts audio
 * capture and, when available, a streaming ASR session. A release stops capture and runs a
 * pipeline: the stream's result or a batch ASR fallback, then snippet expansion or refine, then
 * injection plus history and quota bookkeeping. Recording state, session ids and the current
 * stream are shared under _gate. Each pipeline run carries a PipelineRun through an AsyncLocal, so
 * HUD and recovery writes from superseded runs are dropped. Runs are chained through _deliveryTail
 * so injections land in creation order, and failures become HUD errors plus records that the
 * retry, raw-paste and Enter-replay paths pick up.
 */
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Audio;
using QuavaLia.Core.Hotkey;
using QuavaLia.Core.Injection;
using QuavaLia.Core.Localization;
using QuavaLia.Core.Refine;
using QuavaLia.Core.Scene;
using QuavaLia.Core.Storage;
using QuavaLia.Core.Text;
using Serilog;

namespace QuavaLia.Core.Dictation;

public sealed class DictationCoordinator
{
    /// <summary>
    /// Provider name passed into the localized auth, rate-limit and server error texts built by
    /// Friendly.
    /// </summary>
    private const string OfficialProvider = "晓音官方";
    /// <summary>
    /// Releases earlier than this (0.35 s) count as too short in RunAfterReleaseAsync, even if some
    /// audio was captured.
    /// </summary>
    public static readonly TimeSpan MinRecording = TimeSpan.FromSeconds(0.35);
    /// <summary>
    /// Timeout for both the press-time prefetch and the on-demand field read in ReadFieldAsync.
    /// </summary>
    public static readonly TimeSpan FieldReadTimeout = TimeSpan.FromMilliseconds(300);
    /// <summary>
    /// Pause before the cleaned text is injected when nothing was typed live, so the sealed HUD
    /// state is shown before the text appears.
    /// </summary>
    public static readonly TimeSpan SealDelay = TimeSpan.FromMilliseconds(200);
    /// <summary>
    /// These loggers tag entries with source contexts "asr", "clean" and "app", so each pipeline
    /// stage can be filtered separately.
    /// </summary>
    private static ILogger AsrLog => Log.ForContext("SourceContext", "asr");
    private static ILogger CleanLog => Log.ForContext("SourceContext", "clean");
    private static ILogger PipelineLog => Log.ForContext("SourceContext", "app");
    /// <summary>
    /// Guards the recording flag, stream and handlers, session ids, the cancelled-replay fields,
    /// _deliveryTail, and every visible-session check made by WithPresentation and RecordRecovery.
    /// </summary>
    private readonly object _gate = new();
    private readonly DictationDependencies _d;
    /// <summary>
    /// A captured buffer no longer than the WAV header is treated as holding no audio.
    /// </summary>
    private const int WavHeaderBytes = WavWriter.HeaderSize;

    /// <summary>
    /// _nextSessionId is the counter. _recordingSessionId is the current press. _visibleSessionId
    /// is the run allowed to touch the HUD and popups. _latestSessionId is the newest run, and only
    /// it may write recovery records.
    /// </summary>
    private long _nextSessionId;
    private long _recordingSessionId;
    private long _visibleSessionId;
    private long _latestSessionId;
    private bool _isRecording;
    /// <summary>
    /// Null once capture is stopped by release, cancel or preempt; HandlePressEndAsync uses it both
    /// as a guard and to compute the recording duration.
    /// </summary>
    private DateTimeOffset? _recordStartedAt;
    private IAsrStreamSession? _stream;
    /// <summary>
    /// Kept so the exact delegate instances can later be unsubscribed by DetachStreamLocked and
    /// StopCaptureLocked.
    /// </summary>
    private Action? _preemptHandler;
    private Action<ReadOnlyMemory<byte>>? _pcmHandler;
    private bool _muted;
    /// <summary>
    /// Role of the press in progress. Enter-to-commit reuses it, and cancel uses it to decide
    /// whether a later replay translates.
    /// </summary>
    private HotkeyRole _activePressRole;
    /// <summary>
    /// Flows the current PipelineRun through the awaits inside GuardAsync, so helpers such as
    /// ShowHud, ClearRecovery and RecordRecovery know which run they serve without a parameter.
    /// </summary>
    private readonly AsyncLocal<PipelineRun?> _pipelineScope = new();
    /// <summary>
    /// Completes once every run created so far has finished delivery; each new run waits on it
    /// before injecting.
    /// </summary>
    private Task _deliveryTail = Task.CompletedTask;
    /// <summary>
    /// Field-context read started at press time when background context is enabled; consumed or
    /// dropped on release, cancel or preempt.
    /// </summary>
    private FieldPrefetch? _prefetch;

    // Last cancelled recording, kept in memory for one replay (Enter in HUD).
    private byte[]? _lastCancelledAudio;
    private AppContextSnapshot? _lastCancelledContext;
    /// <summary>
    /// Translate flag captured at cancel time, so a replay translates exactly when the cancelled
    /// press would have.
    /// </summary>
    private bool _lastCancelledTranslate;
    /// <summary>
    /// Written only through SetLastCleaned, so only the visible session updates it.
    /// </summary>
    private string? _lastCleanedText;

    /// <summary>
    /// When Demo.Active is set at run creation, results and errors go to the demo instead of being
    /// injected or recorded for recovery.
    /// </summary>
    public OnboardingDemo Demo { get; } = new();

    /// <summary>
    /// HUD commit and undo both route to CommitCurrentRecordingAsync. ObserveAsync wraps them so
    /// exceptions from these event-driven calls are logged rather than lost.
    /// </summary>
    public DictationCoordinator(DictationDependencies dependencies)
    {
        _d = dependencies;
        _d.Hud.CancelRequested += CancelCurrentRecording;
        _d.Hud.CommitRequested += () => ObserveAsync(CommitCurrentRecordingAsync, "commit");
        _d.Hud.UndoRequested += () => ObserveAsync(CommitCurrentRecordingAsync, "undo");
    }

    /// <summary>
    /// Read under _gate because the pipeline and hotkey handlers change these fields from other
    /// threads.
    /// </summary>
    public bool IsRecording { get { lock (_gate) return _isRecording; } }
    public string? LastCleanedText { get { lock (_gate) return _lastCleanedText; } }

    /// <summary>
    /// Raised outside the lock: true after a press starts, false after release, cancel or preempt.
    /// </summary>
    public event Action<bool>? RecordingStateChanged;

    /// <summary>
    /// Ties the prefetched read to the window that was foreground at press time, so ReadFieldAsync
    /// reuses it only for that same window.
    /// </summary>
    private sealed record FieldPrefetch(nint Hwnd, Task<FieldContext> Task);

    /// <summary>
    /// Mutable per-run state. GuardAsync reads Raw, Cleaned and Delivered to decide which failure,
    /// if any, to record when the run throws.
    /// </summary>
    private sealed class PipelineRun
    {
        public long SessionId;
        public PendingFailure? ExpectedRecovery;
        public LiveInjectSession? Live;
        public string? Cleaned;
        public bool CopyOnly;
        public bool DemoActive;
        public int? ConnectMs;
        public int? AsrMs;
        public int? LlmMs;
        public string? Raw;
        public bool Delivered;
        /// <summary>
        /// Tail of earlier runs' deliveries; InjectForRunAsync, live typing and the two-phase swap
        /// all wait on it.
        /// </summary>
        public Task PrecedingDelivery = Task.CompletedTask;
        /// <summary>
        /// Completed in GuardAsync's finally block. Continuations run asynchronously so completing
        /// it never runs the next run's injection inline on this thread.
        /// </summary>
        public TaskCompletionSource DeliveryFinished = new(TaskCreationOptions.RunContinuationsAsynchronously);
        /// <summary>
        /// Text already put into the field by phase 1 or a previous attempt. Used as the submitted
        /// text when a failure is recorded.
        /// </summary>
        public string CommittedText = "";
        public byte[] Audio = [];

        /// <summary>
        /// Packs the stage durations shown in the success HUD when stage timings are enabled.
        /// </summary>
        public StageTimings ToRecord() => new(ConnectMs, AsrMs, LlmMs);
    }

    // MARK: - Press

    public void HandlePressStart(HotkeyRole role)
    {
        // Signed-out and quota-blocked presses never start a recording; they only show onboarding
        // or the quota wall.
        if (!_d.Quota.IsSignedIn) { _d.Popups.ShowOnboarding(); return; }
        if (!_d.Quota.CanDictateNow())
        {
            _d.Hud.Hide();
            _d.Popups.ShowQuotaWall(_d.Quota.CurrentWallKind());
            return;
        }

        var prefs = _d.Preferences;
        lock (_gate)
        {
            // A second press while recording is ignored.
            if (_isRecording) return;
            _activePressRole = role;
            // The new id becomes recording, visible and latest at once, so this press takes the
            // HUD and recovery rights from any pipeline still running.
            _latestSessionId = _visibleSessionId = _recordingSessionId = ++_nextSessionId;
            if (prefs.MuteWhileDictating) { _d.Mute.MuteOthers(); _muted = true; }
            _isRecording = true;
            _d.Hud.Show(new HudState.Listening());
            _recordStartedAt = _d.Time.GetUtcNow();
            // Starting a new recording discards the cancelled audio, so Enter can no longer replay
            // it.
            _lastCancelledAudio = null;
            _lastCancelledContext = null;
            if (Demo.Active) Demo.SetStage(DemoStage.Listening);
            // Starts reading the focused field now so the text is likely ready by release; skipped
            // entirely when background context is off.
            _prefetch = prefs.BgContext
                ? new FieldPrefetch(_d.Foreground.CurrentHwnd(), _d.FieldReader.ReadAsync(FieldReadTimeout))
                : null;

            // A null stream means no live transcription; release then falls back to batch ASR over
            // the captured audio.
            var stream = _d.Asr.CreateStream(_d.Dictionary.Current().Hotwords);
            _stream = stream;
            if (stream is not null)
            {
                // The handler captures this stream, so Preempt can ignore events from a stream
                // that has since been detached.
                _preemptHandler = () => Preempt(stream);
                stream.Preempted += _preemptHandler;
                // Partial text is shown only while this stream is still current; late partials
                // after detach are dropped.
                stream.PartialText += text => { lock (_gate) if (ReferenceEquals(_stream, stream)) _d.Hud.Show(new HudState.Partial(text)); };
                // Each captured PCM frame is forwarded to the stream as it arrives. Subscribing
                // before BeginCapture means the stream is attached before any frame is captured.
                _pcmHandler = pcm => stream.SendAudio(pcm);
                _d.Audio.PcmFrame += _pcmHandler;
                // Fire-and-forget start; a failure is only logged, and the release path still
                // finishes the stream or falls back to batch.
                _ = StartStreamAsync(stream);
            }
            _d.Audio.BeginCapture();
        }

        if (prefs.InteractionSounds) _d.Sounds.PlayStart();
        RecordingStateChanged?.Invoke(true);
    }

    public void CancelCurrentRecording()
    {
        lock (_gate)
        {
            if (!_isRecording) return;
            // Unlike Preempt, the captured audio is kept for a single replay via Enter.
            var captured = StopCaptureLocked();
            var stream = DetachStreamLocked();
            AbortStream(stream);
            _recordStartedAt = null;
            _isRecording = false;
            _prefetch = null;
            _lastCancelledAudio = captured;
            // The foreground context at cancel time becomes the target window for a later replay.
            _lastCancelledContext = _d.Foreground.Capture();
            _lastCancelledTranslate = _activePressRole == HotkeyRole.Translate || _d.Preferences.TranslateMode;
            _d.Hud.Show(new HudState.Cancelled());
        }
        RecordingStateChanged?.Invoke(false);
    }

    /// <summary>
    /// Device-level preemption passes null so it is never filtered by the stream identity check.
    /// </summary>
    public void HandleDevicePreempted() => Preempt(null);

    private void Preempt(IAsrStreamSession? source)
    {
        lock (_gate)
        {
            if (!_isRecording) return;
            // Ignores preempt events from a stream that is no longer the current one.
            if (source is not null && !ReferenceEquals(_stream, source)) return;
            AsrLog.Information("device preempted by another device — stopping capture");
            // Captured audio is discarded here, so a preempted recording cannot be replayed.
            StopCaptureLocked();
            var stream = DetachStreamLocked();
            AbortStream(stream);
            _recordStartedAt = null;
            _isRecording = false;
            _prefetch = null;
            _d.Hud.Show(new HudState.Error(L.DevicePreempted));
        }
        RecordingStateChanged?.Invoke(false);
    }

    // MARK: - Release → pipeline

    public Task HandlePressEndAsync(HotkeyRole role)
    {
        PipelineRun run;
        IAsrStreamSession? stream;
        TimeSpan duration;
        FieldPrefetch? prefetch;
        lock (_gate)
        {
            // Release after cancel or preempt finds both cleared and does nothing.
            if (_recordStartedAt is null && !_isRecording) return Task.CompletedTask;
            var pcm = StopCaptureLocked();
            stream = DetachStreamLocked();
            // Example: a press at 10.00 s released at 10.30 s gives 0.30 s, which later fails the
            // 0.35 s minimum.
            duration = _recordStartedAt is { } s ? _d.Time.GetUtcNow() - s : TimeSpan.Zero;
            _recordStartedAt = null;
            _isRecording = false;
            prefetch = _prefetch;
            _prefetch = null;
            // Resets the role so a later Enter-commit does not reuse a finished press's role.
            _activePressRole = HotkeyRole.Primary;
            // Reuses the press's session id rather than allocating one, so the run stays visible
            // unless a newer press has started. Created under the lock so its position in the
            // delivery chain matches the release order.
            run = CreateRunLocked(_recordingSessionId);
            run.Audio = pcm;
        }
        if (_d.Preferences.InteractionSounds) _d.Sounds.PlayStop();
        RecordingStateChanged?.Invoke(false);

        var prefs = _d.Preferences;
        var dict = _d.Dictionary.Current();
        // The foreground window at release, not at press, is the injection target.
        var ctx = _d.Foreground.Capture();
        var translate = role == HotkeyRole.Translate || prefs.TranslateMode;
        return GuardAsync(run, ctx, translate, () => RunAfterReleaseAsync(
            run, stream, duration, prefetch, dict, ctx, translate));
    }

    private async Task RunAfterReleaseAsync(
        PipelineRun run,
        IAsrStreamSession? stream,
        TimeSpan duration,
        FieldPrefetch? prefetch,
        UserDictionary dict,
        AppContextSnapshot ctx,
        bool translate)
    {
        ShowHud(new HudState.Transcribing());
        if (run.DemoActive) WithPresentation(() => Demo.SetStage(DemoStage.Transcribing));

        var prefs = _d.Preferences;
        var pcm = run.Audio;
        // Too-short recordings abort the stream and show a hint with the configured hotkey, or a
        // demo error during onboarding.
        if (duration < MinRecording || pcm.Length <= WavHeaderBytes)
        {
            if (stream is not null) AbortStream(stream);
            ShowHud(new HudState.TooShort());
            if (run.DemoActive)
                WithPresentation(() => Demo.SetError(L.StatusTooShort));
            else
                _d.Popups.ShowHotkeyHint(HotkeyDisplay.DisplayParts(prefs.HotkeyConfig));
            return;
        }

        // Archiving is fire-and-forget; its failure is only logged and never blocks the pipeline.
        if (prefs.SaveAudioEnabled && !run.DemoActive)
            _ = ObserveAsync(() => _d.AudioArchive.SaveAsync(pcm), "audio archive");

        string raw;
        if (stream is not null)
        {
            long t0 = _d.Time.GetTimestamp();
            AsrResult result;
            try
            {
                // The stream is disposed in the finally block even if FinishAsync throws, so the
                // session is always released.
                result = await stream.FinishAsync().ConfigureAwait(false);
            }
            finally
            {
                await DisposeQuietlyAsync(stream).ConfigureAwait(false);
            }

            // A preempted stream skips the batch fallback, since another device has taken over.
            if (result.IsPreempted)
            {
                AsrLog.Information("ASR(stream) preempted by another device — skipping batch fallback");
                ShowHud(new HudState.Error(L.DevicePreempted));
                return;
            }
            run.ConnectMs = result.ConnectMs;
            // These account failures stop the run; any other stream failure or empty text falls
            // through to batch ASR over the same audio.
            if (result.Failure is AsrFailure.Unauthorized or AsrFailure.FreePeriodEnded or AsrFailure.RateLimited)
            {
                HandleAsrFailure(result.Failure, result.ErrorMessage, pcm, ctx, translate);
                return;
            }
            if (!string.IsNullOrEmpty(result.Text))
            {
                // Measured from just after release, so it covers only the wait for the stream's
                // final result.
                run.AsrMs = ElapsedMs(t0);
                AsrLog.Information("ASR(stream) done in {Ms}ms → {Chars} chars", run.AsrMs, Graphemes.Count(result.Text));
                raw = result.Text;
            }
            else
            {
                var batch = await RunBatchAsrAsync(pcm, ctx, dict, translate, run).ConfigureAwait(false);
                if (batch is null) return;
                raw = batch;
            }
        }
        else
        {
            var batch = await RunBatchAsrAsync(pcm, ctx, dict, translate, run).ConfigureAwait(false);
            if (batch is null) return;
            raw = batch;
        }

        run.Raw = raw;
        if (run.DemoActive)
            WithPresentation(() => Demo.SetStage(DemoStage.Cleaning));
        // A snippet match bypasses refine entirely.
        var expansion = _d.Snippets.Expand(raw);
        if (expansion is not null)
        {
            await DeliverSnippetAsync(raw, expansion, ctx, duration, run).ConfigureAwait(false);
            return;
        }

        // 两段式粘贴——原文先粘(口述无延迟),润色撤回重粘
        if (!ShouldUseTwoPhase(translate, ctx.ExeName, run.DemoActive))
        {
            await RunCleanAndInjectAsync(raw, pcm, ctx, dict, translate, duration.TotalSeconds, run, prefetch, twoPhase: false, watch: null).ConfigureAwait(false);
            return;
        }
        // Phase 1 injects the raw transcript right away. CommittedText holds it after the router's
        // per-app transform, which is what actually landed.
        var phase1 = await InjectForRunAsync(run, raw, ctx.Hwnd).ConfigureAwait(false);
        if (phase1) run.CommittedText = InjectionRouter.Transform(raw, _d.Router.PlanFor(ctx.ExeName));
        // The watch exists only if phase 1 landed; a null watch tells RunCleanAndInjectAsync to
        // inject the cleaned text normally.
        UserKeyWatch? watch = phase1 ? new UserKeyWatch(_d.Keyboard) : null;
        try
        {
            await RunCleanAndInjectAsync(raw, pcm, ctx, dict, translate, duration.TotalSeconds,
                run, prefetch, twoPhase: true, watch).ConfigureAwait(false);
        }
        finally
        {
            // Disposing unsubscribes from the keyboard source, so the watch never outlives the
            // run.
            watch?.Dispose();
        }
    }

    /// <summary>Watches user keydowns so phase 2 can yield if the user typed mid-polish.
    /// Kind is ignored: any user keydown is a reason to stop overwriting their text.</summary>
    private sealed class UserKeyWatch : IDisposable
    {
        private readonly IKeyboardSource _source;
        private int _touched;
        /// <summary>
        /// Read and written with Volatile because key events may arrive on another thread than the
        /// one polling Touched.
        /// </summary>
        public bool Touched => Volatile.Read(ref _touched) != 0;
        public UserKeyWatch(IKeyboardSource source)
        {
            _source = source;
            source.KeyEvent += OnKey;
        }
        private void OnKey(KeyEvent e)
        {
            // Only user keydowns count; keys marked as this program's own injection are ignored,
            // so the swap's own typing cannot trip it.
            if (e.IsDown && !e.IsOwnInjection) Volatile.Write(ref _touched, 1);
        }
        public void Dispose() => _source.KeyEvent -= OnKey;
    }

    private async Task DeliverSnippetAsync(string raw, string expansion, AppContextSnapshot ctx, TimeSpan duration, PipelineRun run)
    {
        // Snippet short-trigger passes through verbatim — the cleaner is skipped
        // entirely so the stored expansion kicks in before any LLM rewriting.
        if (run.DemoActive)
        {
            // In the demo the expansion is shown rather than injected.
            WithPresentation(() => Demo.SetResult(raw, expansion));
            ShowSuccess(run);
            ClearRecovery();
            return;
        }
        var delivered = await InjectForRunAsync(run, expansion, ctx.Hwnd).ConfigureAwait(false);
        // Set before checking delivery, so a failed injection can still offer the expansion
        // through copy-last.
        SetLastCleaned(expansion);
        if (delivered)
        {
            run.Delivered = true;
            ShowSuccess(run);
            // History stores the spoken trigger and its expansion, always as non-translate.
            _d.History.Append(raw, expansion, ctx, translate: false, durationSeconds: duration.TotalSeconds);
        }
        else
        {
            HideHud();
            ShowCopyLast(expansion);
        }
        ClearRecovery();
    }

    // MARK: - Enter commit

    /// <summary>Enter: end recording; if nothing is being recorded, replay the last cancel.</summary>
    public Task CommitCurrentRecordingAsync()
    {
        byte[] pcm;
        AppContextSnapshot ctx;
        bool translate;
        lock (_gate)
        {
            // While recording, Enter ends the press exactly like releasing the hotkey with the
            // same role.
            if (_isRecording) return HandlePressEndAsync(_activePressRole);
            if (_lastCancelledAudio is null || _lastCancelledContext is null) return Task.CompletedTask;
            pcm = _lastCancelledAudio;
            ctx = _lastCancelledContext;
            translate = _lastCancelledTranslate;
            // Clearing both fields makes the replay single-use: a second Enter finds nothing and
            // does nothing.
            _lastCancelledAudio = null;
            _lastCancelledContext = null;
        }
        // A replay gets a fresh session id, since its original press id is no longer current.
        var run = CreateRun();
        run.Audio = pcm;
        return GuardAsync(run, ctx, translate, () => ReplayCancelledAsync(run, ctx, translate));
    }

    /// <summary>
    /// Replays always use batch ASR with a zero duration. They skip snippet expansion and two-phase
    /// paste.
    /// </summary>
    private async Task ReplayCancelledAsync(PipelineRun run, AppContextSnapshot ctx, bool translate)
    {
        var pcm = run.Audio;
        var dict = _d.Dictionary.Current();
        ShowHud(new HudState.Transcribing());
        var batch = await RunBatchAsrAsync(pcm, ctx, dict, translate, run).ConfigureAwait(false);
        if (batch is null) return;
        run.Raw = batch;
        ShowHud(new HudState.Cleaning());
        await RunCleanAndInjectAsync(batch, pcm, ctx, dict, translate, durationSeconds: 0,
            run: run, prefetch: null, twoPhase: false, watch: null).ConfigureAwait(false);
    }

    // MARK: - Recovery

    public Task RetryLastFailureAsync()
    {
        var pending = _d.FailureRecovery.Pending;
        if (pending is null) return Task.CompletedTask;
        var run = CreateRun();
        run.ExpectedRecovery = pending;
        // CommittedText and CopyOnly carry over what the failed attempt had already put in the
        // field. Text partly delivered there is only offered through the clipboard, not injected
        // again.
        run.CommittedText = pending.CommittedText ?? "";
        run.CopyOnly = pending.HasPartialDelivery;
        // Keeps the recorded app context but targets whichever window is foreground now.
        var ctx = pending.ContextSnapshot with { Hwnd = _d.Foreground.CurrentHwnd() };
        // ExpectedRecovery pins this pending failure, so ClearRecovery will not clear a newer
        // failure recorded meanwhile.
        return GuardAsync(run, ctx, pending.TranslateMode, () => RetryAsync(run, pending, ctx));
    }

    private async Task RetryAsync(PipelineRun run, PendingFailure pending, AppContextSnapshot ctx)
    {
        var dict = _d.Dictionary.Current();
        bool translate = pending.TranslateMode;

        // Cleaner-stage failure that already has the cleaned text: deliver it directly.
        if (pending.Stage == RecoveryStage.Cleaner && pending.CleanedTranscript is { } cleaned)
        {
            // Audio and raw text are reloaded so that, if delivery fails again, the new recovery
            // record still holds them.
            run.Audio = _d.FailureRecovery.LoadWav(pending) ?? [];
            run.Raw = pending.RawTranscript ?? "";
            run.Cleaned = cleaned;
            await DeliverRecoveredAsync(run, pending, ctx).ConfigureAwait(false);
            return;
        }

        // ASR-stage failure: redo from audio. Otherwise re-clean the stored raw transcript.
        byte[] pcm;
        string raw;
        if (pending.Stage == RecoveryStage.Asr)
        {
            var loaded = _d.FailureRecovery.LoadWav(pending);
            if (loaded is null)
            {
                ShowHud(new HudState.Error(L.RecoverWAVGone));
                ClearRecovery();
                return;
            }
            pcm = run.Audio = loaded;
            ShowHud(new HudState.Transcribing());
            var batch = await RunBatchAsrAsync(pcm, ctx, dict, translate, run).ConfigureAwait(false);
            if (batch is null) return;
            raw = batch;
        }
        else
        {
            // A non-ASR failure without a stored raw transcript has nothing left to redo, so the
            // record is dropped.
            if (string.IsNullOrEmpty(pending.RawTranscript)) { ClearRecovery(); return; }
            pcm = run.Audio = _d.FailureRecovery.LoadWav(pending) ?? [];
            raw = pending.RawTranscript;
        }

        run.Raw = raw;
        ShowHud(new HudState.Cleaning());
        // Zero duration is passed because the original recording length is not kept in the
        // recovery record.
        await RunCleanAndInjectAsync(raw, pcm, ctx, dict, translate, 0, run, null, twoPhase: false, watch: null).ConfigureAwait(false);
    }

    /// <summary>Deliver the raw transcript only (skip cleaning) — recovery path.</summary>
    public Task PasteRawFromLastFailureAsync()
    {
        if (Demo.Active) return Task.CompletedTask;
        var pending = _d.FailureRecovery.Pending;
        // Only proceeds when a non-empty raw transcript exists.
        if (pending?.RawTranscript is not { Length: > 0 } raw) return Task.CompletedTask;
        var run = CreateRun();
        run.ExpectedRecovery = pending;
        run.Raw = raw;
        // The current foreground window is the target here, not the context stored with the
        // failure.
        var ctx = _d.Foreground.Capture();
        return GuardAsync(run, ctx, pending.TranslateMode, async () =>
        {
            // After partial delivery, nothing is injected again; the best available text goes to
            // the clipboard popup.
            if (pending.HasPartialDelivery)
            {
                SetLastCleaned(pending.CleanedTranscript ?? raw);
                ShowCopyLast(pending.CleanedTranscript ?? raw);
                return;
            }
            SetLastCleaned(raw);
            var delivered = await InjectForRunAsync(run, raw, ctx.Hwnd).ConfigureAwait(false);
            if (!delivered)
            {
                HideHud();
                ShowCopyLast(raw);
                return;
            }
            run.Delivered = true;
            ShowSuccess(run);
            // Quota is charged by the trimmed raw text's grapheme count, since that is what was
            // delivered.
            _d.Quota.CommitDictation(Graphemes.Count(raw.Trim()));
            ClearRecovery();
        });
    }

    /// <summary>Re-send a history entry's cleaned text into the current focus.</summary>
    public async Task<bool> InjectHistoryEntryAsync(HistoryEntry entry)
    {
        var run = CreateRun();
        var ctx = _d.Foreground.Capture();
        bool ok = false;
        // The closure sets ok, so the method returns false if injection fails or throws;
        // GuardAsync swallows the exception.
        await GuardAsync(run, ctx, translate: false, async () =>
        {
            ok = await InjectForRunAsync(run, entry.CleanedText, ctx.Hwnd).ConfigureAwait(false);
            run.Delivered = ok;
            HideHud();
        }).ConfigureAwait(false);
        return ok;
    }

    // MARK: - Shared pipeline pieces

    private async Task<string?> RunBatchAsrAsync(byte[] pcm, AppContextSnapshot ctx, UserDictionary dict, bool translate, PipelineRun run)
    {
        long t0 = _d.Time.GetTimestamp();
        AsrLog.Information("batch ASR via relay replay");
        var result = await _d.Asr.TranscribeAsync(pcm, dict.Hotwords).ConfigureAwait(false);
        run.ConnectMs = result.ConnectMs;
        // Example: 900 ms elapsed with a 200 ms connect gives AsrMs 700; the result is clamped at
        // 0.
        run.AsrMs = Math.Max(0, ElapsedMs(t0) - (result.ConnectMs ?? 0));
        if (result.Failure == AsrFailure.None && !string.IsNullOrEmpty(result.Text))
        {
            AsrLog.Information("batch ASR done in {Ms}ms", ElapsedMs(t0));
            return result.Text;
        }
        AsrLog.Warning("batch ASR failed: {Failure}", result.Failure);
        // An empty result without a failure code is treated as a server failure. Callers return as
        // soon as they see null, since the failure has already been shown and recorded here.
        HandleAsrFailure(result.Failure == AsrFailure.None ? AsrFailure.Server : result.Failure,
            result.ErrorMessage, pcm, ctx, translate);
        return null;
    }

    private void HandleAsrFailure(AsrFailure failure, string? message, byte[] pcm, AppContextSnapshot ctx, bool translate)
    {
        // Quota failures show the wall instead of an error and write no recovery record.
        if (failure is AsrFailure.FreePeriodEnded or AsrFailure.RateLimited)
        {
            ShowQuotaWall(failure); return;
        }
        if (failure == AsrFailure.Preempted)
        {
            ShowHud(new HudState.Error(L.DevicePreempted)); return;
        }
        var msg = Friendly(failure, message, L.ErrASRUnavailable);
        // Demo failures show an error but are never recorded for recovery.
        if (Demo.Active)
        {
            WithPresentation(() => Demo.SetError(msg));
            ShowHud(new HudState.Error(msg));
            return;
        }
        // The audio is stored so a retry can redo ASR from it; only the latest session may record.
        RecordRecovery(() => _d.FailureRecovery.RecordAsrFailure(pcm, msg, ctx, translate, _pipelineScope.Value?.SessionId));
        ShowHud(new HudState.Error(msg));
    }

    private async Task RunCleanAndInjectAsync(
        string raw,
        byte[] pcm,
        AppContextSnapshot ctx,
        UserDictionary dict,
        bool translate,
        double durationSeconds,
        PipelineRun run,
        FieldPrefetch? prefetch,
        bool twoPhase,
        UserKeyWatch? watch)
    {
        var prefs = _d.Preferences;
        ShowHud(new HudState.Cleaning());
        // With background context off, nothing is read and the refine request carries no
        // surrounding text.
        var field = prefs.BgContext ? await ReadFieldAsync(ctx, prefetch).ConfigureAwait(false) : FieldContext.Empty;

        // Live session: partial refine output is typed into the field as it streams in.
        LiveInjectSession? live = twoPhase || prefs.BgContext || run.DemoActive || run.CopyOnly
            ? null
            : new LiveInjectSession(_d.Injector, _d.Foreground,
                ctx.Hwnd != 0 ? ctx.Hwnd : _d.Foreground.CurrentHwnd(),
                prefs.StripModalParticles,
                beforeInject: token => run.PrecedingDelivery.WaitAsync(token));

        try
        {
            run.Live = live;
            var request = new RefineRequest(
                RawText: raw,
                Task: translate ? RefineTask.Translate : RefineTask.Dictate,
                Style: prefs.PolishStyle.ServerName(),
                TargetLang: translate ? prefs.TranslateTarget.ZhName() : null,
                SceneMode: _d.SceneModes.Resolve(prefs.CleanupMode, ctx.ExeName, ctx.WindowTitle),
                AppBundle: ctx.ExeName,
                DictionaryHints: dict.RefineHints,
                ContextBefore: NullIfEmpty(field.Before),
                ContextAfter: NullIfEmpty(field.After),
                SelectedText: NullIfEmpty(field.Selected));

            long t0 = _d.Time.GetTimestamp();
            // live.Advance receives partial refine output so it can be typed while the refine is
            // still streaming.
            var result = await _d.Refine.RefineAsync(request, live is null ? null : live.Advance).ConfigureAwait(false);
            // A whitespace-only result counts as a failure like an explicit error; any live typing
            // is aborted first.
            if (result.Failure != AsrFailure.None || string.IsNullOrWhiteSpace(result.Text))
            {
                if (live is not null) await live.AbortAsync().ConfigureAwait(false);
                var failure = result.Failure == AsrFailure.None ? AsrFailure.Server : result.Failure;
                CleanLog.Warning("official refine failed: {Failure}", failure);
                if (failure is AsrFailure.FreePeriodEnded or AsrFailure.RateLimited)
                {
                    ShowQuotaWall(failure);
                }
                else
                {
                    var msg = Friendly(failure, result.ErrorMessage, L.ErrRefineUnavailable, result.HttpStatus, result.NetFault);
                    if (run.DemoActive)
                    {
                        WithPresentation(() => Demo.SetError(msg));
                        ShowHud(new HudState.Error(msg));
                    }
                    else
                    {
                        // The record includes the text already submitted, so a retry knows what is
                        // in the field.
                        RecordRecovery(() => _d.FailureRecovery.RecordCleanerFailure(pcm, raw, msg, ctx, translate, SubmittedText(run), run.SessionId));
                        ShowHud(new HudState.Error(msg));
                    }
                }
                return;
            }
            run.LlmMs = ElapsedMs(t0);
            CleanLog.Information("cleanup won by official refine in {Ms}ms", run.LlmMs);

            // Leading tags are stripped from the refine output before echo and particle checks see
            // it.
            var cleaned = LeadTagStripper.Strip(result.Text);
            // Host-side echo guard: drop output that repeats text already in the field.
            if (!field.IsEmpty)
            {
                var stripped = BackgroundContext.StripEcho(cleaned, raw, field.Before, field.After);
                if (stripped is not null)
                {
                    if (stripped != cleaned)
                        CleanLog.Information("bg-context echo guard: stripped {Chars} chars",
                            Graphemes.Count(cleaned) - Graphemes.Count(stripped));
                    cleaned = stripped;
                }
                else
                {
                    // Output was entirely text the user already had in the field.
                    CleanLog.Information("bg-context echo guard: output was all echo — falling back to raw transcript");
                    cleaned = raw;
                }
            }
            // Trailing modal particles are removed only when the preference is on, after the echo
            // guard has run.
            if (prefs.StripModalParticles) cleaned = ModalParticles.StripTrailing(cleaned);

            run.Cleaned = cleaned;
            // Seals the HUD's cleaning progress once the final text is fixed, before any delivery
            // starts.
            SealHud();

            // Let the live session finish its queued typing first.
            if (live is not null) await live.DrainAsync().ConfigureAwait(false);

            // 未提交过原文 → 润色文等 SealDelay 后再进光标
            if (live is null || live.Committed.Length == 0)
                await Task.Delay(SealDelay).ConfigureAwait(false);

            if (run.DemoActive)
            {
                WithPresentation(() => Demo.SetResult(raw, cleaned));
                ShowSuccess(run);
                ClearRecovery();
                return;
            }
            // Copy-only retries re-record the result as an injection failure, keeping it
            // recoverable, and offer it through the clipboard.
            if (run.CopyOnly)
            {
                SetLastCleaned(cleaned);
                RecordDeliveryFailure(run, ctx, translate);
                HideHud();
                ShowCopyLast(cleaned);
                return;
            }

            bool delivered;
            if (twoPhase)
            {
                // Three two-phase cases: phase 1 failed, so inject the cleaned text; cleaned
                // equals raw, so nothing to swap; otherwise replace raw with cleaned in place. The
                // replace gives up once the user has typed.
                if (watch is null)
                {
                    // Phase 1 did not land: inject the cleaned text normally.
                    delivered = await InjectForRunAsync(run, cleaned, ctx.Hwnd).ConfigureAwait(false);
                }
                else if (cleaned == raw)
                {
                    delivered = true; // Nothing to rewrite.
                }
                else
                {
                    await run.PrecedingDelivery.ConfigureAwait(false);
                    var swap = await _d.Injector.ReplaceWithCleanedAsync(
                        raw, cleaned, ctx.Hwnd, userInterrupted: () => watch.Touched).ConfigureAwait(false);
                    if (swap == ReplaceOutcome.Abandoned)
                    {
                        // The user edited during the swap, so raw stays in the field and the run
                        // ends as delivered.
                        KeepRawAfterAbandonedSwap(raw, cleaned, run);
                        return;
                    }
                    delivered = swap == ReplaceOutcome.Replaced;
                }
            }
            else if (live is { Committed.Length: > 0 })
            {
                delivered = await live.FinishAsync(cleaned).ConfigureAwait(false);
            }
            else
            {
                delivered = await InjectForRunAsync(run, cleaned, ctx.Hwnd).ConfigureAwait(false);
            }

            SetLastCleaned(cleaned);
            if (!delivered)
            {
                RecordDeliveryFailure(run, ctx, translate);
                HideHud();
                ShowCopyLast(cleaned);
                return;
            }

            CompleteDelivery(run, raw, cleaned, ctx, translate, durationSeconds);
        }
        finally
        {
            // The live session is disposed on every exit, including early returns and exceptions.
            if (live is not null) await live.DisposeAsync();
        }
    }

    /// <summary>Swap aborted because the user edited during phase 2. Raw (phase 1) stays put
    /// at the cursor; the cleaned text is only offered via the clipboard.</summary>
    private void KeepRawAfterAbandonedSwap(string raw, string cleaned, PipelineRun run)
    {
        SetLastCleaned(cleaned);
        run.Delivered = true;
        HideHud();
        ShowCopyLast(cleaned);
        ClearRecovery();
        // Quota counts the raw text here, because raw is what remains in the field.
        _d.Quota.CommitDictation(Graphemes.Count(raw.Trim()));
    }

    // MARK: - Plumbing

    /// <summary>All exceptions are converted to visible states — a release can never be silent.</summary>
    private async Task GuardAsync(PipelineRun run, AppContextSnapshot ctx, bool translate, Func<Task> body)
    {
        // The previous scope is saved and restored in the finally block, so nested or sequential
        // guarded calls see their own run.
        var prior = _pipelineScope.Value;
        _pipelineScope.Value = run;
        try
        {
            await body().ConfigureAwait(false);
        }
        catch (Exception e) when (e is not OutOfMemoryException)
        {
            if (run.Live is not null) await run.Live.AbortAsync().ConfigureAwait(false);
            // Raw still null means the throw happened before or during ASR; otherwise during
            // cleaning or delivery.
            var stage = run.Raw is null ? "asr" : "clean";
            PipelineLog.Error("pipeline threw {Error} stage={Stage} delivered={Delivered}\n{Stack}",
                e.GetType().Name, stage, run.Delivered, e.StackTrace);
            // Once text has been delivered, an exception is only logged; no error HUD or recovery
            // record follows.
            if (run.Delivered) return;
            var fallback = run.Raw is null ? L.ErrASRUnavailable : L.ErrRefineUnavailable;
            try
            {
                // Recovery record choice: cleaned text gets an injection-failure record; raw text
                // alone gets a cleaner-failure record; neither leaves only the error HUD.
                if (run.DemoActive)
                    WithPresentation(() => Demo.SetError(fallback));
                else if (run.Cleaned is not null)
                    RecordDeliveryFailure(run, ctx, translate);
                else if (run.Raw is { } raw)
                    RecordRecovery(() => _d.FailureRecovery.RecordCleanerFailure(
                        run.Audio, raw, fallback, ctx, translate, SubmittedText(run), run.SessionId));
            }
            catch (Exception recordErr) when (recordErr is not OutOfMemoryException)
            {
                PipelineLog.Warning("failure recovery record failed: {Error}", recordErr.GetType().Name);
            }
            ShowHud(new HudState.Error(fallback));
        }
        finally
        {
            // Always completed, even after a throw, so later runs waiting on PrecedingDelivery
            // never stall behind this one.
            run.DeliveryFinished.TrySetResult();
            _pipelineScope.Value = prior;
        }
    }

    /// <summary>
    /// Used for fire-and-forget work: logs any exception except out-of-memory instead of leaving it
    /// unobserved.
    /// </summary>
    private static async Task ObserveAsync(Func<Task> start, string what)
    {
        try { await start().ConfigureAwait(false); }
        catch (Exception e) when (e is not OutOfMemoryException)
        {
            PipelineLog.Error("{What} threw {Error}\n{Stack}", what, e.GetType().Name, e.StackTrace);
        }
    }

    private PipelineRun CreateRun()
    {
        lock (_gate) return CreateRunLocked();
    }

    private PipelineRun CreateRunLocked(long? existingSession = null)
    {
        // Release reuses the press id; other callers get a new one. _latestSessionId only moves
        // forward.
        var session = existingSession ?? ++_nextSessionId;
        _latestSessionId = Math.Max(_latestSessionId, session);
        // While recording, a newly created run does not take the HUD from the active press.
        if (!_isRecording) _visibleSessionId = session;
        var run = new PipelineRun
        {
            SessionId = session,
            ExpectedRecovery = _d.FailureRecovery.Pending,
            PrecedingDelivery = _deliveryTail.IsCompletedSuccessfully ? Task.CompletedTask : _deliveryTail,
            DemoActive = Demo.Active
        };
        // Chains the runs: with A then B then C, B waits for A, and C waits for both A and B.
        _deliveryTail = Task.WhenAll(run.PrecedingDelivery, run.DeliveryFinished.Task);
        return run;
    }

    private async Task<bool> InjectForRunAsync(PipelineRun run, string text, nint hwnd)
    {
        // Waits for earlier runs so two pipelines never inject into the field at the same time.
        await run.PrecedingDelivery.ConfigureAwait(false);
        return await _d.Injector.InjectAsync(text, expectedHwnd: hwnd).ConfigureAwait(false);
    }

    private void WithPresentation(Action action)
    {
        lock (_gate)
        {
            var run = _pipelineScope.Value;
            // Without a run scope the action always runs; otherwise only the visible session's
            // updates reach the HUD. Example: run 3 still cleaning after press 4 began has its HUD
            // updates dropped.
            if (run is null || run.SessionId == _visibleSessionId) action();
        }
    }

    private void ShowHud(HudState state) => WithPresentation(() => _d.Hud.Show(state));
    private void HideHud() => WithPresentation(_d.Hud.Hide);
    private void SealHud() => WithPresentation(_d.Hud.SealCleaningProgress);
    private void SetLastCleaned(string text) => WithPresentation(() => _lastCleanedText = text);

    private void ClearRecovery()
    {
        var run = _pipelineScope.Value;
        // Outside a run all pending recovery is cleared; inside one, only the failure the run
        // started with.
        if (run is null) _d.FailureRecovery.Clear();
        else _d.FailureRecovery.ClearIfCurrent(run.ExpectedRecovery);
    }

    private void RecordRecovery(Action record)
    {
        lock (_gate)
        {
            var run = _pipelineScope.Value;
            // Only the newest session writes, so an older run's late failure cannot overwrite a
            // newer record.
            if (run is null || run.SessionId == _latestSessionId) record();
        }
    }

    /// <summary>
    /// Live-typed text wins over phase-1 or carried-over text when a live session exists.
    /// </summary>
    private static string SubmittedText(PipelineRun run) => run.Live?.Committed ?? run.CommittedText;

    private void RecordDeliveryFailure(PipelineRun run, AppContextSnapshot ctx, bool translate)
    {
        RecordRecovery(() => _d.FailureRecovery.RecordInjectionFailure(
            run.Audio, run.Raw ?? "", run.Cleaned ?? "", SubmittedText(run),
            L.ErrInjectionFailed(ctx.AppName), ctx, translate, run.SessionId));
    }

    private async Task DeliverRecoveredAsync(PipelineRun run, PendingFailure pending, AppContextSnapshot ctx)
    {
        var cleaned = run.Cleaned!;
        SetLastCleaned(cleaned);
        // Copy-only recovery shows the cleaned text for copying and records nothing new.
        if (run.CopyOnly) { ShowCopyLast(cleaned); return; }
        if (!await InjectForRunAsync(run, cleaned, ctx.Hwnd).ConfigureAwait(false))
        {
            RecordDeliveryFailure(run, ctx, pending.TranslateMode);
            HideHud();
            ShowCopyLast(cleaned);
            return;
        }
        CompleteDelivery(run, run.Raw!, cleaned, ctx, pending.TranslateMode, 0);
    }

    private void CompleteDelivery(PipelineRun run, string raw, string cleaned, AppContextSnapshot ctx, bool translate, double durationSeconds)
    {
        run.Delivered = true;
        ShowSuccess(run);
        // Clear before History.Append: the append fires a Changed event, and any
        // synchronous subscriber reading Pending must see the clean state.
        ClearRecovery();
        // Quota is charged by the trimmed cleaned text's grapheme count.
        _d.Quota.CommitDictation(Graphemes.Count(cleaned.Trim()));
        _d.History.Append(raw, cleaned, ctx, translate, durationSeconds);
        _d.Candidates.Consider(raw, cleaned);
        // Translated output is not added to the style profile.
        if (!translate) _d.StyleProfile.AddSample(cleaned);
    }

    private IAsrStreamSession? DetachStreamLocked()
    {
        // Only the preempt handler is removed here. The partial-text handler stays attached but
        // goes quiet, because it checks _stream.
        var stream = _stream;
        _stream = null;
        if (stream is not null && _preemptHandler is not null) stream.Preempted -= _preemptHandler;
        _preemptHandler = null;
        return stream;
    }

    /// <summary>Two-phase paste only on the default path: never for the demo, and never
    /// for translate, whose raw transcript is in the source language.</summary>
    private bool ShouldUseTwoPhase(bool translate, string exeName, bool demo)
        => !demo && _d.Preferences.TwoPhasePaste && !translate
           && _d.Router.PlanFor(exeName).TwoPhase;

    private async Task<FieldContext> ReadFieldAsync(AppContextSnapshot ctx, FieldPrefetch? prefetch)
    {
        // The prefetch is reused only when it was taken for the same non-zero window as the
        // release context; otherwise a fresh read starts.
        var task = prefetch is { Hwnd: var h } p && h != 0 && h == ctx.Hwnd
            ? p.Task
            : _d.FieldReader.ReadAsync(FieldReadTimeout);
        FieldContext raw;
        try { raw = await task.ConfigureAwait(false); }
        catch (Exception e) when (e is not OutOfMemoryException)
        {
            CleanLog.Warning("field context read failed: {Error}", e.GetType().Name);
            // A failed read degrades to empty context rather than failing the refine.
            return FieldContext.Empty;
        }
        // The before and after text is trimmed by BackgroundContext before being sent; the
        // selection passes through unchanged.
        var (before, after) = BackgroundContext.Trim(raw.Before, raw.After);
        return new FieldContext(before, after, raw.Selected);
    }

    private void ShowQuotaWall(AsrFailure failure)
    {
        // FreePeriodEnded marks exhaustion with true; rate limiting with false.
        _d.Quota.MarkExhausted(failure == AsrFailure.FreePeriodEnded);
        HideHud();
        WithPresentation(() => _d.Popups.ShowQuotaWall(_d.Quota.CurrentWallKind()));
    }

    private void ShowSuccess(PipelineRun run)
    {
        // With stage timings on, success stays on the HUD with the timings; otherwise the HUD just
        // hides.
        if (_d.Preferences.ShowStageTimings) ShowHud(new HudState.Success(run.ToRecord()));
        else HideHud();
    }

    /// <summary>
    /// The clipboard copy and popup happen only for the visible session.
    /// </summary>
    private void ShowCopyLast(string text) => WithPresentation(() =>
    {
        _d.Injector.CopyToClipboard(text);
        _d.Popups.ShowCopyLast(text);
    });

    /// <summary>
    /// Called under _gate. It ends capture, detaches the frame forwarder and restores audio muted
    /// at press time.
    /// </summary>
    private byte[] StopCaptureLocked()
    {
        var captured = _d.Audio.EndCapture();
        if (_pcmHandler is not null)
        {
            _d.Audio.PcmFrame -= _pcmHandler;
            _pcmHandler = null;
        }
        if (_muted)
        {
            _d.Mute.Restore();
            _muted = false;
        }
        return captured;
    }

    private static async Task StartStreamAsync(IAsrStreamSession stream)
    {
        try
        {
            await stream.StartAsync().ConfigureAwait(false);
        }
        catch (Exception e) when (e is not OutOfMemoryException)
        {
            AsrLog.Warning("stream start failed: {Error}", e.GetType().Name);
        }
    }

    /// <summary>
    /// Abort is synchronous; disposal runs in the background with its errors only logged.
    /// </summary>
    private static void AbortStream(IAsrStreamSession? stream)
    {
        if (stream is null) return;
        stream.Abort();
        _ = DisposeQuietlyAsync(stream);
    }

    private static async Task DisposeQuietlyAsync(IAsrStreamSession stream)
    {
        try
        {
            await stream.DisposeAsync().ConfigureAwait(false);
        }
        catch (Exception e) when (e is not OutOfMemoryException)
        {
            AsrLog.Warning("stream dispose failed: {Error}", e.GetType().Name);
        }
    }

    /// <summary>
    /// Guards are checked top-down, so Unauthorized wins over any status. Example: Server failure
    /// with status 503 gives the server text with 503; status 429 gives the rate-limit text.
    /// Network failures map by fault kind, then the message, then the offline text.
    /// </summary>
    private static string Friendly(
        AsrFailure failure,
        string? message,
        string fallback,
        int? httpStatus = null,
        NetFault netFault = NetFault.Other) => failure switch
    {
        AsrFailure.Unauthorized => L.ErrAuthFailed(OfficialProvider),
        AsrFailure.Network when netFault == NetFault.Timeout => L.ErrTimeout,
        AsrFailure.Network when netFault == NetFault.CannotReach => L.ErrCannotReach,
        AsrFailure.Network => string.IsNullOrWhiteSpace(message) ? L.ErrOffline : message,
        _ when httpStatus == 429 => L.ErrRateLimited(OfficialProvider),
        _ when httpStatus is >= 500 and < 600 => L.ErrServer(OfficialProvider, httpStatus.Value),
        _ => string.IsNullOrWhiteSpace(message) ? fallback : message
    };

    /// <summary>
    /// Truncates elapsed time to whole milliseconds.
    /// </summary>
    private int ElapsedMs(long startTimestamp) =>
        (int)_d.Time.GetElapsedTime(startTimestamp).TotalMilliseconds;

    /// <summary>
    /// Empty field text is sent as null, so the refine request omits it.
    /// </summary>
    private static string? NullIfEmpty(string s) => s.Length == 0 ? null : s;
}
