using System.Runtime.Versioning;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Diagnostics;
using QuavaLia.Core.Hotkey;
using QuavaLia.Platform.Clipboard;

namespace QuavaLia.Platform.Injection;

/// <summary>
/// The ways text reaches the foreground app: Ctrl+V over a borrowed clipboard, Unicode key strokes, a
/// UI Automation value write, and backspaces. All injected keys carry the own-injection marker, every
/// method re-checks the expected foreground window right before sending, and calls are serialised.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class Win32InjectionPrimitives : IInjectionPrimitives
{
    private const ushort VK_V = 0x56;
    private const int Batch = 32;
    private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(10);
    private static readonly TimeSpan BatchPause = TimeSpan.FromMilliseconds(5);
    private static readonly TimeSpan PasteSettle = TimeSpan.FromMilliseconds(250);
    private static readonly TimeSpan UiaTimeout = TimeSpan.FromSeconds(2);
    private static readonly int[] Modifiers =
        [Vk.LShift, Vk.RShift, Vk.LControl, Vk.RControl, Vk.LMenu, Vk.RMenu, Vk.LWin, Vk.RWin];

    private readonly ClipboardService _clipboard;
    private readonly UiaFieldContextReader _reader;
    private readonly SemaphoreSlim _serial = new(1, 1);

    public Win32InjectionPrimitives(ClipboardService clipboard, UiaFieldContextReader reader)
    {
        _clipboard = clipboard;
        _reader = reader;
    }

    public async Task<bool> WaitForModifiersReleasedAsync(TimeSpan timeout, CancellationToken ct = default)
    {
        var deadline = Environment.TickCount64 + (long)timeout.TotalMilliseconds;
        while (true)
        {
            if (!Modifiers.Any(vk => (Native.GetAsyncKeyState(vk) & 0x8000) != 0)) return true;
            if (Environment.TickCount64 >= deadline) return false;
            await Task.Delay(PollInterval, ct).ConfigureAwait(false);
        }
    }

    public Task<bool> PasteViaClipboardAsync(string text, CancellationToken ct = default, nint? expectedHwnd = null) =>
        Serial(async () =>
        {
            if (!IsTarget(expectedHwnd)) return false;
            var saved = _clipboard.Snapshot();
            uint written = _clipboard.WriteText(text, self: true, exclude: true);
            if (written == 0) return false;
            try
            {
                if (!IsTarget(expectedHwnd)) return false;
                if (!Native.Send(Chord(Vk.LControl, VK_V))) return false;
                // Targets read the clipboard asynchronously; give the paste time to land before restoring.
                await Task.Delay(PasteSettle, CancellationToken.None).ConfigureAwait(false);
                return true;
            }
            finally
            {
                if (saved is not null && ClipboardService.SequenceNumber == written)
                    _clipboard.Restore(saved);
            }
        }, ct);

    public Task<bool> TypeUnicodeAsync(string text, CancellationToken ct = default, nint? expectedHwnd = null) =>
        Serial(() => SendBatchesAsync(KeyStrokes.ForText(text), ct, expectedHwnd), ct);

    public Task<bool> SetViaUiaAsync(string text, CancellationToken ct = default, nint? expectedHwnd = null) =>
        Serial(async () => IsTarget(expectedHwnd) && await _reader.SetFocusedValueAsync(text, UiaTimeout, ct).ConfigureAwait(false), ct);

    public Task<bool> SendBackspacesAsync(int count, CancellationToken ct = default, nint? expectedHwnd = null) =>
        Serial(() => SendBatchesAsync(KeyStrokes.Repeat(Vk.Back, count), ct, expectedHwnd), ct);

    /// <summary>Leaves the text on the clipboard for the user to paste by hand (no history event).</summary>
    public void CopyToClipboard(string text) => _clipboard.WriteText(text, self: true, exclude: false);

    private async Task<bool> Serial(Func<Task<bool>> action, CancellationToken ct)
    {
        await _serial.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            return await action().ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception e)
        {
            AppLog.Inject.Warning("injection primitive failed: {Error}", e.GetType().Name);
            return false;
        }
        finally
        {
            _serial.Release();
        }
    }

    private static async Task<bool> SendBatchesAsync(IReadOnlyList<Native.INPUT[]> strokes, CancellationToken ct, nint? expectedHwnd)
    {
        for (int i = 0; i < strokes.Count; i += Batch)
        {
            ct.ThrowIfCancellationRequested();
            if (!IsTarget(expectedHwnd)) return false;
            if (!Native.Send(strokes.Skip(i).Take(Batch).SelectMany(s => s).ToArray())) return false;
            if (i + Batch < strokes.Count) await Task.Delay(BatchPause, ct).ConfigureAwait(false);
        }
        return true;
    }

    private static bool IsTarget(nint? expectedHwnd) =>
        expectedHwnd is not { } hwnd || Native.GetForegroundWindow() == hwnd;

    private static Native.INPUT[] Chord(int modifier, ushort key) =>
    [
        Native.Key((ushort)modifier, 0, 0, InjectionMarker.Value),
        Native.Key(key, 0, 0, InjectionMarker.Value),
        Native.Key(key, 0, Native.KEYEVENTF_KEYUP, InjectionMarker.Value),
        Native.Key((ushort)modifier, 0, Native.KEYEVENTF_KEYUP, InjectionMarker.Value),
    ];
}

/// <summary>Text and key counts → tagged SendInput strokes (each stroke a down and an up).</summary>
internal static class KeyStrokes
{
    public static IReadOnlyList<Native.INPUT[]> ForText(string text)
    {
        var strokes = new List<Native.INPUT[]>(text.Length);
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') continue;
            if (char.IsHighSurrogate(c) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                strokes.Add([.. Unicode(c), .. Unicode(text[++i])]); // a pair stays in one batch
            else
                strokes.Add(c is '\n' or '\r' ? Press(Vk.Return) : Unicode(c));
        }
        return strokes;
    }

    public static IReadOnlyList<Native.INPUT[]> Repeat(int vk, int count) =>
        Enumerable.Range(0, Math.Max(0, count)).Select(_ => Press(vk)).ToList();

    private static Native.INPUT[] Press(int vk) =>
    [
        Native.Key((ushort)vk, 0, 0, InjectionMarker.Value),
        Native.Key((ushort)vk, 0, Native.KEYEVENTF_KEYUP, InjectionMarker.Value),
    ];

    private static Native.INPUT[] Unicode(char c) =>
    [
        Native.Key(0, c, Native.KEYEVENTF_UNICODE, InjectionMarker.Value),
        Native.Key(0, c, Native.KEYEVENTF_UNICODE | Native.KEYEVENTF_KEYUP, InjectionMarker.Value),
    ];
}
