using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Diagnostics;
using QuavaLia.Core.Hotkey;

namespace QuavaLia.Platform.Input;

/// <summary>
/// The global keyboard source: a WH_KEYBOARD_LL hook on its own message-loop thread. The hook procedure
/// only classifies, decides what to swallow and queues; <see cref="KeyEvent"/> is raised in order from
/// one dispatch thread, so slow subscribers never push the hook past the system's time budget.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class LowLevelKeyboardHook : IKeyboardSource, IDisposable
{
    private const int WH_KEYBOARD_LL = 13;
    private const int WM_KEYDOWN = 0x0100;
    private const int WM_SYSKEYDOWN = 0x0104;
    private const uint LLKHF_EXTENDED = 0x01;
    private const uint LLKHF_INJECTED = 0x10;
    private const ModifierKeys MenuModifiers = ModifierKeys.Alt | ModifierKeys.Win;
    private static readonly TimeSpan PingTimeout = TimeSpan.FromMilliseconds(300);

    private readonly object _gate = new();
    private readonly Native.HookProc _proc;
    private readonly ManualResetEventSlim _ping = new();
    private MessageLoopThread? _loop;
    private BlockingCollection<Action>? _dispatch;
    private Thread? _dispatchThread;
    private nint _hook;
    private int _held;
    private volatile bool _maskPending;
    private volatile bool _swallowEscape;

    public LowLevelKeyboardHook() => _proc = HookCallback;

    public event Action<KeyEvent>? KeyEvent;
    public event Action? Reinstalled;

    public bool SwallowEscape
    {
        get => _swallowEscape;
        set => _swallowEscape = value;
    }

    public void Start()
    {
        lock (_gate)
        {
            if (_loop is not null) return;
            var dispatch = new BlockingCollection<Action>();
            _dispatch = dispatch;
            _dispatchThread = new Thread(() => DispatchLoop(dispatch)) { IsBackground = true, Name = "keyboard-dispatch" };
            _dispatchThread.Start();
            _loop = new MessageLoopThread("keyboard-hook");
            _loop.Invoke(Install);
        }
    }

    public void Stop()
    {
        lock (_gate)
        {
            if (_loop is null) return;
            try { _loop.Invoke(Uninstall); }
            catch (Exception e) { AppLog.App.Warning("keyboard hook removal failed: {Error}", e.GetType().Name); }
            _loop.Dispose();
            _loop = null;
            _dispatch!.CompleteAdding();
            if (Thread.CurrentThread != _dispatchThread) _dispatchThread!.Join(TimeSpan.FromSeconds(2));
            _dispatch = null;
            _dispatchThread = null;
            Volatile.Write(ref _held, 0);
        }
    }

    public void Dispose() => Stop();

    /// <summary>True when the hook is installed and sees a tagged test key stroke.</summary>
    public bool IsHealthy
    {
        get
        {
            if (_loop is null || _hook == 0) return false;
            _ping.Reset();
            var ping = new[]
            {
                Native.Key(Vk.Dummy, 0, 0, InjectionMarker.Ping),
                Native.Key(Vk.Dummy, 0, Native.KEYEVENTF_KEYUP, InjectionMarker.Ping),
            };
            // Input that cannot be sent (secure desktop, elevated foreground) says nothing about the hook.
            if (!Native.Send(ping)) return true;
            return _ping.Wait(PingTimeout);
        }
    }

    public void Reinstall()
    {
        MessageLoopThread? loop;
        lock (_gate) loop = _loop;
        if (loop is null)
        {
            Start();
        }
        else
        {
            loop.Invoke(() =>
            {
                Uninstall();
                return Install();
            });
        }
        Volatile.Write(ref _held, 0);
        _maskPending = false;
        Enqueue(() => Reinstalled?.Invoke());
    }

    /// <summary>Keeps a lone Alt or Win release from opening the menu bar or Start: the release of the
    /// modifier that is still down gets a tagged mask key stroke in front of it.</summary>
    public void SuppressModifierSideEffect()
    {
        if ((CurrentModifiers() & MenuModifiers) != 0)
            _maskPending = true;
    }

    public ModifierKeys CurrentModifiers() => (ModifierKeys)Volatile.Read(ref _held);

    private bool Install()
    {
        _hook = Native.SetWindowsHookExW(WH_KEYBOARD_LL, _proc, Native.GetModuleHandleW(null), 0);
        if (_hook == 0)
            AppLog.App.Error("keyboard hook install failed: {Error}", Marshal.GetLastWin32Error());
        return _hook != 0;
    }

    private bool Uninstall()
    {
        if (_hook != 0) Native.UnhookWindowsHookEx(_hook);
        _hook = 0;
        return true;
    }

    private nint HookCallback(int nCode, nint wParam, nint lParam)
    {
        if (nCode < 0) return Native.CallNextHookEx(0, nCode, wParam, lParam);

        var k = Marshal.PtrToStructure<Native.KBDLLHOOKSTRUCT>(lParam);
        var e = ToKeyEvent(k, (int)wParam);
        if (e.IsOwnInjection && k.dwExtraInfo == InjectionMarker.Ping)
        {
            _ping.Set();
            return 1;
        }

        Track(e);
        Enqueue(() => KeyEvent?.Invoke(e));

        if (_maskPending && IsMaskedRelease(e))
        {
            // Hold the real release back and replay it behind the mask key stroke, all tagged as ours.
            _maskPending = false;
            uint extended = (k.flags & LLKHF_EXTENDED) != 0 ? Native.KEYEVENTF_EXTENDEDKEY : 0;
            var replay = new[]
            {
                Native.Key(Vk.Dummy, 0, 0, InjectionMarker.Value),
                Native.Key(Vk.Dummy, 0, Native.KEYEVENTF_KEYUP, InjectionMarker.Value),
                Native.Key((ushort)k.vkCode, (ushort)k.scanCode, Native.KEYEVENTF_KEYUP | extended, InjectionMarker.Value),
            };
            _loop?.Post(() => Native.Send(replay));
            return 1;
        }

        if (ShouldSwallow(e, _swallowEscape)) return 1;
        return Native.CallNextHookEx(0, nCode, wParam, lParam);
    }

    private void Track(KeyEvent e)
    {
        var mod = (int)Vk.ToModifier(e.Vk);
        if (mod == 0) return;
        int held = Volatile.Read(ref _held);
        Volatile.Write(ref _held, e.IsDown ? held | mod : held & ~mod);
    }

    private void Enqueue(Action action)
    {
        try { _dispatch?.TryAdd(action); }
        catch (InvalidOperationException) { } // stopping
    }

    private static void DispatchLoop(BlockingCollection<Action> queue)
    {
        foreach (var action in queue.GetConsumingEnumerable())
        {
            try { action(); }
            catch (Exception e) { AppLog.App.Error("key event handler failed: {Error}", e.GetType().Name); }
        }
    }

    internal static KeyEvent ToKeyEvent(Native.KBDLLHOOKSTRUCT k, int message)
    {
        bool injected = (k.flags & LLKHF_INJECTED) != 0;
        return new KeyEvent(
            Vk: (int)k.vkCode,
            ScanCode: (int)k.scanCode,
            IsDown: message is WM_KEYDOWN or WM_SYSKEYDOWN,
            IsInjected: injected,
            IsOwnInjection: injected && InjectionMarker.IsOwn(k.dwExtraInfo),
            TimeMs: k.time);
    }

    /// <summary>While recording, the user's own Esc (down and up) is eaten; it still reaches
    /// <see cref="KeyEvent"/> subscribers.</summary>
    internal static bool ShouldSwallow(KeyEvent e, bool swallowEscape) =>
        swallowEscape && e.Vk == Vk.Escape && !e.IsInjected;

    internal static bool IsMaskedRelease(KeyEvent e) =>
        !e.IsDown && !e.IsInjected && (Vk.ToModifier(e.Vk) & MenuModifiers) != 0;
}
