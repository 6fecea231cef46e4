using System.Net;
using System.Net.Sockets;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Diagnostics;

namespace QuavaLia.Platform.SystemIntegration;

/// <summary>
/// The LAN transfer listener: TCP on every interface (dual-stack where the OS has IPv6) and an ephemeral
/// port, one handler call per connection on the thread pool, at most <see cref="MaxConnections"/> at once.
/// </summary>
public sealed class TcpLanListener : ILanListener
{
    internal const int MaxConnections = 8;

    private readonly object _gate = new();
    private TcpListener? _listener;
    private CancellationTokenSource? _cts;

    /// <summary>Binds and starts accepting; returns the port, or 0 when it cannot bind.</summary>
    public int Start(Func<Stream, CancellationToken, Task> onConnection)
    {
        lock (_gate)
        {
            StopLocked();
            try
            {
                var listener = Bind();
                var cts = new CancellationTokenSource();
                _listener = listener;
                _cts = cts;
                _ = AcceptLoopAsync(listener, onConnection, cts.Token);
                return ((IPEndPoint)listener.LocalEndpoint).Port;
            }
            catch (SocketException e)
            {
                AppLog.App.Warning("LAN listener bind failed: {Error}", e.SocketErrorCode);
                return 0;
            }
        }
    }

    public void Stop()
    {
        lock (_gate) StopLocked();
    }

    private void StopLocked()
    {
        _cts?.Cancel();
        _cts?.Dispose();
        _cts = null;
        _listener?.Stop();
        _listener = null;
    }

    private static TcpListener Bind()
    {
        if (Socket.OSSupportsIPv6)
        {
            var dual = new TcpListener(IPAddress.IPv6Any, 0);
            try
            {
                dual.Server.DualMode = true;
                dual.Start();
                return dual;
            }
            catch (SocketException)
            {
                dual.Server.Dispose();
            }
        }
        var v4 = new TcpListener(IPAddress.Any, 0);
        v4.Start();
        return v4;
    }

    private static async Task AcceptLoopAsync(TcpListener listener, Func<Stream, CancellationToken, Task> onConnection, CancellationToken ct)
    {
        using var slots = new SemaphoreSlim(MaxConnections);
        var running = new List<Task>();
        while (!ct.IsCancellationRequested)
        {
            TcpClient client;
            try
            {
                client = await listener.AcceptTcpClientAsync(ct).ConfigureAwait(false);
            }
            catch (Exception e) when (e is OperationCanceledException or SocketException or ObjectDisposedException)
            {
                break;
            }
            if (!slots.Wait(0))
            {
                client.Dispose();
                continue;
            }
            running.RemoveAll(t => t.IsCompleted);
            running.Add(Task.Run(async () =>
            {
                try
                {
                    using (client)
                    {
                        client.NoDelay = true;
                        await onConnection(client.GetStream(), ct).ConfigureAwait(false);
                    }
                }
                catch (Exception e)
                {
                    AppLog.App.Warning("LAN connection failed: {Error}", e.GetType().Name);
                }
                finally
                {
                    slots.Release();
                }
            }, CancellationToken.None));
        }
        await Task.WhenAll(running).ConfigureAwait(false);
    }
}
