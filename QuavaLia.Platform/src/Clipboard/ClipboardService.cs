using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Diagnostics;

namespace QuavaLia.Platform.Clipboard;

/// <summary>
/// The clipboard through plain Win32, from any thread: all clipboard work runs on one message-loop thread
/// that owns a message-only window, which is also the clipboard format listener. Writes of our own
/// are remembered by the sequence number they leave, so they never come back as <see cref="TextCopied"/>.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class ClipboardService : IClipboardService, IDisposable
{
    private const uint WM_CLIPBOARDUPDATE = 0x031D;
    private const nint HWND_MESSAGE = -3;
    private const int OpenAttempts = 10;
    private const long NoteLifetimeMs = 3000;
    private static int s_classCount;

    // Windows' markers for content that clipboard monitors and history should leave alone.
    private static readonly uint ExcludeFromMonitor = Native.RegisterClipboardFormatW("ExcludeClipboardContentFromMonitorProcessing");
    private static readonly uint CanIncludeInHistory = Native.RegisterClipboardFormatW("CanIncludeInClipboardHistory");
    private static readonly uint CanUploadToCloud = Native.RegisterClipboardFormatW("CanUploadToCloudClipboard");
    private static readonly uint ViewerIgnore = Native.RegisterClipboardFormatW("Clipboard Viewer Ignore");

    private readonly object _gate = new();
    private readonly Native.WndProc _wndProc;
    private MessageLoopThread? _loop;
    private nint _hwnd;
    private bool _listening;      // loop thread
    private uint _selfSequence;   // loop thread
    private long _noteExpiresAt;
    private bool _disposed;

    public ClipboardService() => _wndProc = WndProc;

    public event Action<string>? TextCopied;

    public void Start() => OnLoop(() => _listening = _listening || Native.AddClipboardFormatListener(_hwnd), false);

    public void Stop()
    {
        lock (_gate)
        {
            if (_loop is null) return;
        }
        OnLoop(() =>
        {
            if (_listening) Native.RemoveClipboardFormatListener(_hwnd);
            return _listening = false;
        }, false);
    }

    /// <summary>Writes text. With <paramref name="excludeFromHistory"/> (the default) the write is ours
    /// and kept out of clipboard history; without it, it is an ordinary copy that other listeners and
    /// <see cref="TextCopied"/> see, unless <see cref="NoteSelfWrite"/> came just before.</summary>
    public void SetText(string text, bool excludeFromHistory = true)
    {
        bool self = TakeNote() || excludeFromHistory;
        WriteText(text, self, exclude: excludeFromHistory);
    }

    public string GetText() => OnLoop(ReadText, null) ?? "";

    public void NoteSelfWrite() => Interlocked.Exchange(ref _noteExpiresAt, Environment.TickCount64 + NoteLifetimeMs);

    public void Dispose()
    {
        MessageLoopThread? loop;
        lock (_gate)
        {
            if (_disposed) return;
            _disposed = true;
            loop = _loop;
            _loop = null;
        }
        if (loop is null) return;
        try
        {
            loop.Invoke(() =>
            {
                if (_listening) Native.RemoveClipboardFormatListener(_hwnd);
                _listening = false;
                return Native.DestroyWindow(_hwnd);
            });
        }
        catch (Exception e)
        {
            AppLog.App.Warning("clipboard window teardown failed: {Error}", e.GetType().Name);
        }
        loop.Dispose();
    }

    /// <summary>Writes text; returns the clipboard sequence number after the write, 0 on failure.</summary>
    internal uint WriteText(string text, bool self, bool exclude) =>
        Write(() => SetUnicodeText(text), self, exclude);

    /// <summary>The current content in every memory-backed format (enough to put it back after a paste).</summary>
    internal ClipboardSnapshot? Snapshot() => OnLoop(TakeSnapshot, null);

    /// <summary>Puts a snapshot back, as a write of our own kept out of history.</summary>
    internal uint Restore(ClipboardSnapshot snapshot) => Write(() =>
    {
        foreach (var (format, data) in snapshot.Items) SetBytes(format, data);
    }, self: true, exclude: true);

    internal static uint SequenceNumber => Native.GetClipboardSequenceNumber();

    private bool TakeNote()
    {
        long expires = Interlocked.Exchange(ref _noteExpiresAt, 0);
        return expires != 0 && Environment.TickCount64 < expires;
    }

    private uint Write(Action fill, bool self, bool exclude) => OnLoop(() =>
    {
        if (!Open()) return 0u;
        try
        {
            Native.EmptyClipboard();
            fill();
            if (exclude)
            {
                SetBytes(ExcludeFromMonitor, new byte[4]);
                SetBytes(CanIncludeInHistory, new byte[4]);
                SetBytes(CanUploadToCloud, new byte[4]);
            }
        }
        finally
        {
            Native.CloseClipboard();
        }
        uint sequence = Native.GetClipboardSequenceNumber();
        if (self) _selfSequence = sequence;
        return sequence;
    }, 0u);

    private T OnLoop<T>(Func<T> func, T fallback)
    {
        try
        {
            return EnsureLoop().Invoke(func);
        }
        catch (Exception e)
        {
            AppLog.App.Warning("clipboard access failed: {Error}", e.GetType().Name);
            return fallback;
        }
    }

    private MessageLoopThread EnsureLoop()
    {
        lock (_gate)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            if (_loop is not null) return _loop;
            var loop = new MessageLoopThread("clipboard");
            loop.Invoke(CreateWindow);
            _loop = loop;
            return loop;
        }
    }

    private bool CreateWindow()
    {
        var hInstance = Native.GetModuleHandleW(null);
        var wc = new Native.WNDCLASSEXW
        {
            cbSize = (uint)Marshal.SizeOf<Native.WNDCLASSEXW>(),
            lpfnWndProc = Marshal.GetFunctionPointerForDelegate(_wndProc),
            hInstance = hInstance,
            lpszClassName = "QuavaLia.Clipboard." + Interlocked.Increment(ref s_classCount),
        };
        if (Native.RegisterClassExW(ref wc) == 0) throw new ExternalException("RegisterClassEx", Marshal.GetLastWin32Error());
        _hwnd = Native.CreateWindowExW(0, wc.lpszClassName, "", 0, 0, 0, 0, 0, HWND_MESSAGE, 0, hInstance, 0);
        if (_hwnd == 0) throw new ExternalException("CreateWindowEx", Marshal.GetLastWin32Error());
        return true;
    }

    private nint WndProc(nint hwnd, uint msg, nint wParam, nint lParam)
    {
        if (msg == WM_CLIPBOARDUPDATE)
        {
            OnClipboardUpdate();
            return 0;
        }
        return Native.DefWindowProcW(hwnd, msg, wParam, lParam);
    }

    private void OnClipboardUpdate()
    {
        if (!_listening || Native.GetClipboardSequenceNumber() == _selfSequence) return;
        if (Native.IsClipboardFormatAvailable(ExcludeFromMonitor)
            || Native.IsClipboardFormatAvailable(ViewerIgnore)
            || Native.IsClipboardFormatAvailable(CanIncludeInHistory))
            return;
        var text = ReadText();
        if (string.IsNullOrEmpty(text)) return;
        try { TextCopied?.Invoke(text); }
        catch (Exception e) { AppLog.App.Warning("clipboard listener failed: {Error}", e.GetType().Name); }
    }

    // Other programs hold the clipboard open briefly; retry a little.
    private bool Open()
    {
        for (int i = 0; i < OpenAttempts; i++)
        {
            if (Native.OpenClipboard(_hwnd)) return true;
            Thread.Sleep(15);
        }
        AppLog.App.Warning("clipboard busy");
        return false;
    }

    private string? ReadText()
    {
        if (!Native.IsClipboardFormatAvailable(Native.CF_UNICODETEXT) || !Open()) return null;
        try
        {
            var bytes = GetBytes(Native.CF_UNICODETEXT);
            if (bytes is null) return null;
            var text = System.Text.Encoding.Unicode.GetString(bytes);
            int end = text.IndexOf('\0');
            return end >= 0 ? text[..end] : text;
        }
        finally
        {
            Native.CloseClipboard();
        }
    }

    private ClipboardSnapshot? TakeSnapshot()
    {
        if (!Open()) return null;
        try
        {
            var items = new List<(uint, byte[])>();
            for (uint format = Native.EnumClipboardFormats(0); format != 0; format = Native.EnumClipboardFormats(format))
            {
                if (ClipboardSnapshot.IsHandleFormat(format)) continue;
                if (GetBytes(format) is { } data) items.Add((format, data));
            }
            return new ClipboardSnapshot(items);
        }
        finally
        {
            Native.CloseClipboard();
        }
    }

    private static byte[]? GetBytes(uint format)
    {
        var handle = Native.GetClipboardData(format);
        if (handle == 0) return null;
        var size = Native.GlobalSize(handle);
        if (size == 0 || size > int.MaxValue) return null;
        var p = Native.GlobalLock(handle);
        if (p == 0) return null;
        try
        {
            var data = new byte[(int)size];
            Marshal.Copy(p, data, 0, data.Length);
            return data;
        }
        finally
        {
            Native.GlobalUnlock(handle);
        }
    }

    private static void SetUnicodeText(string text)
    {
        var bytes = new byte[(text.Length + 1) * 2];
        System.Text.Encoding.Unicode.GetBytes(text, 0, text.Length, bytes, 0);
        SetBytes(Native.CF_UNICODETEXT, bytes);
    }

    private static void SetBytes(uint format, byte[] data)
    {
        var handle = Native.GlobalAlloc(Native.GMEM_MOVEABLE, (nuint)Math.Max(1, data.Length));
        if (handle == 0) return;
        var p = Native.GlobalLock(handle);
        if (p == 0)
        {
            Native.GlobalFree(handle);
            return;
        }
        Marshal.Copy(data, 0, p, data.Length);
        Native.GlobalUnlock(handle);
        if (Native.SetClipboardData(format, handle) == 0) Native.GlobalFree(handle);
    }
}

/// <summary>Clipboard content copied out format by format.</summary>
internal sealed record ClipboardSnapshot(IReadOnlyList<(uint Format, byte[] Data)> Items)
{
    /// <summary>Formats whose data is a GDI or window handle rather than memory: not copied (Windows
    /// synthesises the bitmap and metafile ones again from CF_DIB and friends).</summary>
    public static bool IsHandleFormat(uint format) =>
        format is 2 or 3 or 9 or 14 or 0x80 or 0x82 or 0x83 or 0x8E;
}
