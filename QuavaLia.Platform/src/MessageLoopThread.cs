using System.Collections.Concurrent;
using System.Runtime.Versioning;
using QuavaLia.Core.Diagnostics;

namespace QuavaLia.Platform;

/// <summary>
/// A background thread that pumps Win32 messages (what low-level hooks and clipboard listener windows
/// need) and runs posted work in order between messages.
/// </summary>
[SupportedOSPlatform("windows")]
internal sealed class MessageLoopThread : IDisposable
{
    private const uint WmInvoke = Native.WM_APP + 1;
    private static readonly TimeSpan InvokeTimeout = TimeSpan.FromSeconds(5);

    private readonly ConcurrentQueue<Action> _queue = new();
    private readonly Thread _thread;
    private readonly ManualResetEventSlim _started = new();
    private uint _threadId;
    private volatile bool _stopped;

    public MessageLoopThread(string name)
    {
        _thread = new Thread(Run) { IsBackground = true, Name = name };
        _thread.Start();
        _started.Wait();
    }

    public bool IsCurrent => Environment.CurrentManagedThreadId == _thread.ManagedThreadId;

    public void Post(Action action)
    {
        if (_stopped) return;
        _queue.Enqueue(action);
        Native.PostThreadMessageW(_threadId, WmInvoke, 0, 0);
    }

    /// <summary>Runs <paramref name="func"/> on the loop thread and waits for its result.</summary>
    public T Invoke<T>(Func<T> func)
    {
        if (IsCurrent) return func();
        if (_stopped) throw new ObjectDisposedException(nameof(MessageLoopThread));
        var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Post(() =>
        {
            try { tcs.SetResult(func()); }
            catch (Exception e) { tcs.SetException(e); }
        });
        if (!tcs.Task.Wait(InvokeTimeout)) throw new TimeoutException(_thread.Name);
        return tcs.Task.GetAwaiter().GetResult();
    }

    private void Run()
    {
        _threadId = Native.GetCurrentThreadId();
        Native.PeekMessageW(out _, 0, 0, 0, 0); // makes sure the thread has a message queue
        _started.Set();
        while (Native.GetMessageW(out var msg, 0, 0, 0) > 0)
        {
            if (msg.hwnd == 0 && msg.message == WmInvoke)
            {
                while (_queue.TryDequeue(out var action))
                {
                    try { action(); }
                    catch (Exception e) { AppLog.App.Warning("{Thread} work failed: {Error}", _thread.Name, e.GetType().Name); }
                }
                continue;
            }
            Native.TranslateMessage(ref msg);
            Native.DispatchMessageW(ref msg);
        }
    }

    public void Dispose()
    {
        if (_stopped) return;
        _stopped = true;
        Native.PostThreadMessageW(_threadId, Native.WM_QUIT, 0, 0);
        if (!IsCurrent) _thread.Join(TimeSpan.FromSeconds(2));
    }
}
