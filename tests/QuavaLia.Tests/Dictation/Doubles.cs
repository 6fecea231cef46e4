/*
 * Supplies in-memory doubles for the hardware and UI interfaces the dictation pipeline uses, plus
 * wrappers that record what passes through the real WebSocket and refine client. Recorded<T> is
 * the shared log: the doubles append to it, and tests call WaitForAsync to block until an expected
 * item appears instead of sleeping. FakeAudio raises frames and keeps their bytes for the WAV.
 * RecordingPrimitives models the focused field, so injection, backspacing and failing strategies
 * can be checked by its final text.
 */
using System.Net;
using System.Net.WebSockets;
using System.Text;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Audio;
using QuavaLia.Core.Hotkey;
using QuavaLia.Core.Net;
using QuavaLia.Core.Text;

namespace QuavaLia.Tests.Dictation;

// Small doubles for the Windows pieces the dictation pipeline talks to.

/// <summary>A list that lets a test wait, with a timeout, until its items satisfy a condition.</summary>
public sealed class Recorded<T>
{
    private readonly List<T> _items = [];
    /// <summary>
    /// The source stands for the next change; RunContinuationsAsynchronously keeps awaiting code
    /// from running synchronously on the thread that calls Add.
    /// </summary>
    private TaskCompletionSource _changed = new(TaskCreationOptions.RunContinuationsAsynchronously);

    /// <summary>
    /// Returns a copy taken under the lock, so callers can enumerate while other threads keep
    /// adding.
    /// </summary>
    public IReadOnlyList<T> Items { get { lock (_items) return _items.ToList(); } }

    public void Add(T item)
    {
        TaskCompletionSource changed;
        // The current source is swapped for a new one under the lock and completed outside it, so
        // each waiter holding the old task wakes once and rescans.
        lock (_items) { _items.Add(item); changed = _changed; _changed = new(TaskCreationOptions.RunContinuationsAsynchronously); }
        changed.TrySetResult();
    }

    /// <summary>The first item from index <paramref name="from"/> on that matches, waiting up to ten seconds.</summary>
    public async Task<T> WaitForAsync(Func<T, bool> match, int from = 0)
    {
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (true)
        {
            Task changed;
            lock (_items)
            {
                // Scanning and taking the change task happen under one lock, so an Add after the
                // scan always completes the task this loop then awaits, and no item is missed.
                foreach (var item in _items.Skip(from)) if (match(item)) return item;
                changed = _changed.Task;
            }
            var left = deadline - DateTime.UtcNow;
            // The timeout message lists every item, to show what arrived instead.
            if (left <= TimeSpan.Zero) throw new TimeoutException($"no matching {typeof(T).Name} in [{string.Join(", ", Items)}]");
            // Wakes on the next Add or at the deadline; a wake without a match loops back and
            // rescans from index from.
            await Task.WhenAny(changed, Task.Delay(left));
        }
    }
}

/// <summary>A microphone that records what the test feeds it: 100 ms PCM frames of silence.</summary>
public sealed class FakeAudio : IAudioCapture
{
    private readonly MemoryStream _pcm = new();
    public int Captures { get; private set; }

    public void Feed(double seconds)
    {
        // Frames are 3200 bytes, one per 100 ms, so seconds round to tenths: Feed(1.0) writes 10
        // frames (32000 bytes) and Feed(0.2) writes two.
        for (int i = 0; i < (int)Math.Round(seconds * 10); i++)
        {
            var frame = new byte[3200];
            // Bytes are stored before the event fires, so the WAV from EndCapture holds every
            // frame a subscriber saw.
            lock (_pcm) _pcm.Write(frame);
            PcmFrame?.Invoke(frame);
        }
    }

    /// <summary>
    /// Clears bytes from an earlier capture and counts starts, which the quota-wall test expects to
    /// stay zero.
    /// </summary>
    public void BeginCapture() { lock (_pcm) _pcm.SetLength(0); Captures++; }

    public byte[] EndCapture()
    {
        lock (_pcm) return Wav(_pcm.ToArray());
    }

    public static byte[] Wav(byte[] pcm)
    {
        // Reinterprets byte pairs as 16-bit samples for WavWriter.
        var samples = new short[pcm.Length / 2];
        Buffer.BlockCopy(pcm, 0, samples, 0, pcm.Length);
        return WavWriter.Encode(samples);
    }

    public event Action<ReadOnlyMemory<byte>>? PcmFrame;
    /// <summary>
    /// Events the tests never raise have empty accessors, so subscriptions are simply dropped.
    /// </summary>
    public event Action DevicesChanged { add { } remove { } }
    public void StartEngine() { }
    public void StopEngine() { }
    public float Level => 0;
    public string DeviceId { get; set; } = "";
    public bool Denoise { get; set; }
    public IReadOnlyList<MicDevice> ListDevices() => [];
    public bool IsAccessDenied => false;
    public void Reset() { }
}

public sealed class FakeKeyboard : IKeyboardSource
{
    public event Action<KeyEvent>? KeyEvent;
    /// <summary>
    /// Raises one key event; the two-phase paste test uses it to simulate the user typing while
    /// refine runs.
    /// </summary>
    public void UserTypes() => KeyEvent?.Invoke(new KeyEvent(0x41, 0, true, false, false, 0));
    public event Action Reinstalled { add { } remove { } }
    public void Start() { }
    public void Stop() { }
    public bool IsHealthy => true;
    public void Reinstall() { }
    public bool SwallowEscape { get; set; }
    public void SuppressModifierSideEffect() { }
    public ModifierKeys CurrentModifiers() => ModifierKeys.None;
}

/// <summary>The HUD's states in order; a hide is recorded as <see cref="HudState.Idle"/>.</summary>
public sealed class RecordingHud : IHud
{
    public Recorded<HudState> States { get; } = new();
    public Action<HudState>? OnShow { get; set; }
    public void Show(HudState state) { States.Add(state); OnShow?.Invoke(state); }
    public void Hide() => States.Add(new HudState.Idle());
    public void SealCleaningProgress() { }
    public event Action CancelRequested { add { } remove { } }
    public event Action CommitRequested { add { } remove { } }
    public event Action UndoRequested { add { } remove { } }
}

public sealed class RecordingPopups : IPopups
{
    public Recorded<string> CopyLast { get; } = new();
    public Recorded<QuotaWallKind> QuotaWalls { get; } = new();
    public int HotkeyHints { get; private set; }
    public void ShowCopyLast(string text) => CopyLast.Add(text);
    /// <summary>
    /// Only counts hints; the hotkey parts are not kept.
    /// </summary>
    public void ShowHotkeyHint(IReadOnlyList<string> hotkeyParts) => HotkeyHints++;
    public void ShowQuotaWall(QuotaWallKind kind) => QuotaWalls.Add(kind);
    public void ShowOnboarding() { }
    public void ShowFileReceived(string filePath, string fromDeviceName, int totalCount) { }
}

public sealed class QuietSounds : ISoundCues
{
    public void PlayStart() { }
    public void PlayStop() { }
}

public sealed class NoMute : ISystemMute
{
    public void MuteOthers() { }
    public void Restore() { }
    public void RecoverFromCrash() { }
}

/// <summary>One foreground window, of the app the test names.</summary>
public sealed class FakeForeground : IForegroundContext
{
    public const nint Window = 0x42;
    public string Exe { get; set; } = "notepad.exe";
    /// <summary>
    /// Only the exe varies per test; the process name is the exe without its extension and the
    /// window handle is always Window.
    /// </summary>
    public AppContextSnapshot Capture() => new(Window, Exe, Path.GetFileNameWithoutExtension(Exe), "Untitled", false);
    public nint CurrentHwnd() => Window;
}

public sealed class FakeFieldReader : IFieldContextReader
{
    public bool Editable { get; set; } = true;
    /// <summary>
    /// Always returns empty field context, whatever the timeout.
    /// </summary>
    public Task<FieldContext> ReadAsync(TimeSpan timeout, CancellationToken ct = default) => Task.FromResult(FieldContext.Empty);
    public bool? IsFocusedEditable() => Editable;
}

/// <summary>The focused field: what each strategy typed or pasted lands in <see cref="Field"/>, backspaces take
/// graphemes off its end. Strategies named in <see cref="Failing"/> refuse.</summary>
public sealed class RecordingPrimitives : IInjectionPrimitives
{
    private readonly StringBuilder _field = new();
    public HashSet<InjectionStrategyKind> Failing { get; } = [];
    public Recorded<string> Ops { get; } = new();
    public string? Clipboard { get; private set; }
    public string Field { get { lock (_field) return _field.ToString(); } }

    /// <summary>
    /// Modifiers always count as released at once, so injection never waits on them.
    /// </summary>
    public Task<bool> WaitForModifiersReleasedAsync(TimeSpan timeout, CancellationToken ct = default) => Task.FromResult(true);
    /// <summary>
    /// Each injection route goes through Put under its own strategy kind, so the op log names the
    /// route that delivered the text.
    /// </summary>
    public Task<bool> PasteViaClipboardAsync(string text, CancellationToken ct = default, nint? expectedHwnd = null) => Put(InjectionStrategyKind.Clipboard, text);
    public Task<bool> TypeUnicodeAsync(string text, CancellationToken ct = default, nint? expectedHwnd = null) => Put(InjectionStrategyKind.Keystroke, text);
    public Task<bool> SetViaUiaAsync(string text, CancellationToken ct = default, nint? expectedHwnd = null) => Put(InjectionStrategyKind.Uia, text);
    /// <summary>
    /// Copying only sets Clipboard and logs no op, which is how the fallback test tells a copy-last
    /// ending from a paste.
    /// </summary>
    public void CopyToClipboard(string text) => Clipboard = text;

    public Task<bool> SendBackspacesAsync(int count, CancellationToken ct = default, nint? expectedHwnd = null)
    {
        lock (_field)
        {
            // Backspaces remove whole graphemes; Backspace:20 takes the 20-character transcript
            // off the field.
            var kept = Graphemes.DropLast(_field.ToString(), count);
            _field.Clear().Append(kept);
        }
        Ops.Add($"Backspace:{count}");
        return Task.FromResult(true);
    }

    private Task<bool> Put(InjectionStrategyKind kind, string text)
    {
        // A failing kind returns false without touching the field or the log, so the log shows
        // only strategies that landed text.
        if (Failing.Contains(kind)) return Task.FromResult(false);
        lock (_field) _field.Append(text);
        Ops.Add($"{kind}:{text}");
        return Task.FromResult(true);
    }
}

/// <summary>The real WebSocket with its sent text frames recorded. <c>down</c> refuses the connection; <c>drop</c>
/// loses it before the relay's first answer arrives.</summary>
internal sealed class RecordingWs(Recorded<string> sent, bool down, bool drop) : IWsConnection
{
    /// <summary>
    /// All traffic goes through a real client connection; this wrapper only records text frames and
    /// adds the two failure modes.
    /// </summary>
    private readonly ClientWsConnection _inner = new();

    public static Func<IWsConnection> Factory(Recorded<string> sent, Func<bool>? down = null, bool drop = false) =>
        () => new RecordingWs(sent, down?.Invoke() == true, drop);

    public Task ConnectAsync(Uri uri, IReadOnlyDictionary<string, string> headers, CancellationToken ct) =>
        down ? throw new WebSocketException("connection refused") : _inner.ConnectAsync(uri, headers, ct);

    public Task SendTextAsync(string text, CancellationToken ct) { sent.Add(text); return _inner.SendTextAsync(text, ct); }
    public Task SendBinaryAsync(ReadOnlyMemory<byte> data, CancellationToken ct) => _inner.SendBinaryAsync(data, ct);

    public async Task<string> ReceiveTextAsync(CancellationToken ct)
    {
        // A dropped connection aborts the real socket and throws on the first receive, after the
        // start frame went out.
        if (drop) { _inner.Abort(); throw new WebSocketException("connection reset"); }
        return (await _inner.ReceiveTextAsync(ct))!;
    }

    public void Abort() => _inner.Abort();
    public void Dispose() => _inner.Dispose();
}

/// <summary>The real refine client with each request the coordinator sent it recorded.</summary>
public sealed class RecordingRefine(IRefineService inner) : IRefineService
{
    public Recorded<RefineRequest> Requests { get; } = new();

    public Task<RefineResult> RefineAsync(RefineRequest request, Action<string> onDelta, CancellationToken ct = default)
    {
        // The request is recorded before forwarding, so it is logged even when the refine call
        // then fails or times out.
        Requests.Add(request);
        return inner.RefineAsync(request, onDelta, ct);
    }
}

/// <summary>A backend that answers every request with one status and an error envelope.</summary>
public sealed class StatusHandler(HttpStatusCode status) : HttpMessageHandler
{
    /// <summary>
    /// Every request, whatever its path or method, gets the given status with the same JSON error
    /// body.
    /// </summary>
    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct) =>
        Task.FromResult(new HttpResponseMessage(status)
        {
            Content = new StringContent("""{"error":{"code":"UPSTREAM","message":"upstream failed"}}""", Encoding.UTF8, "application/json"),
        });
}
