using System.Diagnostics;
using System.IO.Pipes;
using System.Security.Cryptography;
using System.Text;
using QuavaLia.Core.Diagnostics;

namespace QuavaLia.Platform.SystemIntegration;

/// <summary>
/// One running instance per user and session. The lock is an exclusively opened file in the temp folder
/// (no thread affinity; the OS drops it when a process dies). A second instance asks the first to come
/// forward over a current-user-only named pipe (a Unix domain socket outside Windows).
/// </summary>
public sealed class SingleInstance : IDisposable
{
    private const uint ASFW_ANY = unchecked((uint)-1);
    private static readonly TimeSpan RetryInterval = TimeSpan.FromMilliseconds(100);
    private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(1);

    private readonly string _pipeName;
    private readonly CancellationTokenSource _cts = new();
    private FileStream? _lock;

    private SingleInstance(string name, FileStream? lockFile)
    {
        _pipeName = name;
        _lock = lockFile;
    }

    public bool IsPrimary => _lock is not null;

    public static SingleInstance Acquire() => Acquire(TimeSpan.Zero);

    /// <summary>Waits up to <paramref name="wait"/> for a previous instance to let go.</summary>
    public static SingleInstance Acquire(TimeSpan wait) => Acquire(wait, DefaultName());

    internal static SingleInstance Acquire(TimeSpan wait, string name)
    {
        var path = Path.Combine(Path.GetTempPath(), name + ".lock");
        var deadline = DateTime.UtcNow + wait;
        while (true)
        {
            try
            {
                return new SingleInstance(name, new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None));
            }
            catch (IOException) when (DateTime.UtcNow < deadline)
            {
                Thread.Sleep(RetryInterval);
            }
            catch (IOException)
            {
                return new SingleInstance(name, null);
            }
        }
    }

    /// <summary>Asks the primary instance to activate; gives up after about a second.</summary>
    public void SignalPrimary()
    {
        try
        {
            if (OperatingSystem.IsWindows()) Native.AllowSetForegroundWindow(ASFW_ANY);
            using var pipe = new NamedPipeClientStream(".", _pipeName, PipeDirection.Out, PipeOptions.CurrentUserOnly);
            pipe.Connect(ConnectTimeout);
            pipe.WriteByte(1);
            pipe.Flush();
        }
        catch (Exception e)
        {
            AppLog.App.Warning("signalling the running instance failed: {Error}", e.GetType().Name);
        }
    }

    /// <summary>Serves activation requests until disposed; <paramref name="onActivate"/> runs on a pool thread.</summary>
    public void ListenForActivation(Action onActivate) => _ = ListenAsync(onActivate, _cts.Token);

    public void Dispose()
    {
        _cts.Cancel();
        _lock?.Dispose();
        _lock = null;
    }

    private async Task ListenAsync(Action onActivate, CancellationToken ct)
    {
        var buffer = new byte[1];
        while (!ct.IsCancellationRequested)
        {
            try
            {
                await using var server = new NamedPipeServerStream(_pipeName, PipeDirection.In, 1,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly);
                await server.WaitForConnectionAsync(ct).ConfigureAwait(false);
                if (await server.ReadAsync(buffer, ct).ConfigureAwait(false) > 0) onActivate();
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception e)
            {
                AppLog.App.Warning("activation channel failed: {Error}", e.GetType().Name);
                try { await Task.Delay(TimeSpan.FromSeconds(1), ct).ConfigureAwait(false); }
                catch (OperationCanceledException) { return; }
            }
        }
    }

    /// <summary>Per user and session; short, because outside Windows the pipe becomes a socket path.</summary>
    private static string DefaultName()
    {
        using var self = Process.GetCurrentProcess();
        var scope = $"{Environment.UserDomainName}\\{Environment.UserName}\\{self.SessionId}";
        return "QuavaLia-" + Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(scope)))[..16];
    }
}
