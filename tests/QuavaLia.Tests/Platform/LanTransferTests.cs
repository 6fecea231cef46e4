/*
 * Sends files between two devices of one account over loopback. LanPair signs both devices in,
 * starts B's TCP receiver and registers both. LoopbackLan answers discovery from an in-memory port
 * table. The tests cover a full batch send, a made-up ticket refused with 403, and a ticket
 * refused on its second use.
 */
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Sync;
using QuavaLia.Platform.SystemIntegration;
using QuavaLia.Tests.TestSupport;

namespace QuavaLia.Tests.Platform;

public class LanTransferTests
{
    /// <summary>
    /// Bounds every wait on discovery or receipt, so a lost transfer fails instead of hanging.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    [Fact]
    public async Task AFileSentThroughABatchLandsInThePeersDownloadsOverTheLan()
    {
        using var pair = await LanPair.StartAsync();
        // 600,000 random bytes and a name with non-ASCII characters and a space check that both
        // content and name arrive unchanged.
        var bytes = new byte[600_000];
        Random.Shared.NextBytes(bytes);
        var path = pair.WriteFile("会议 notes.bin", bytes);
        // The receipt task is created before the send, so the event can't fire before anyone
        // listens.
        var received = pair.NextReceived();
        var relay = new FileTransferClient(pair.A.Api, pair.A.Identity, () => pair.A.Account.IsSignedIn, () => pair.A.Downloads);

        var outcome = await new FileSendBatch(pair.A.Api, relay, pair.Lan, pair.A.DeviceId)
            .SendAsync(path, pair.B.DeviceId, "windows", _ => { });

        // The send must complete as Sent over "lan", not through another route.
        Assert.Equal(new FileSendOutcome(TransferSendStatus.Sent, "lan", true, null), outcome);
        var file = await received.WaitAsync(Wait);
        Assert.Equal(Path.Combine(pair.B.Downloads, "会议 notes.bin"), file.Path);
        Assert.Equal(bytes.Length, file.Size);
        Assert.Equal(pair.A.DeviceId, file.FromDeviceId);
        Assert.Equal(bytes, File.ReadAllBytes(file.Path));
    }

    [Fact]
    public async Task ABogusTicketIsRefusedWith403AndNothingLands()
    {
        using var pair = await LanPair.StartAsync();
        var path = pair.WriteFile("a.txt", "hello"u8.ToArray());
        // The peer is looked up directly so LanSender can be called with a made-up ticket,
        // skipping the batch.
        var peer = await pair.Lan.FindAsync(pair.B.DeviceId, Wait);

        var e = await Assert.ThrowsAsync<LanSendException>(
            () => LanSender.SendAsync(peer!, pair.A.DeviceId, "bogus", path, "a.txt", 5));

        Assert.Equal(403, e.Status);
        // Passes when B's downloads folder doesn't exist or holds no files.
        Assert.False(Directory.Exists(pair.B.Downloads) && Directory.EnumerateFiles(pair.B.Downloads).Any());
    }

    [Fact]
    public async Task ATicketCarriesOneUploadOnly()
    {
        using var pair = await LanPair.StartAsync();
        var path = pair.WriteFile("a.txt", "hello"u8.ToArray());
        var peer = await pair.Lan.FindAsync(pair.B.DeviceId, Wait);
        // A real ticket from the server for A to B. The second send below reuses it.
        var ticket = await pair.A.Api.RequestLanTicketAsync(pair.A.DeviceId, pair.B.DeviceId);
        var received = pair.NextReceived();

        await LanSender.SendAsync(peer!, pair.A.DeviceId, ticket, path, "a.txt", 5);
        await received.WaitAsync(Wait);
        var e = await Assert.ThrowsAsync<LanSendException>(
            () => LanSender.SendAsync(peer!, pair.A.DeviceId, ticket, path, "a.txt", 5));

        Assert.Equal(403, e.Status);
        // Only the first upload landed.
        Assert.Single(Directory.EnumerateFiles(pair.B.Downloads));
    }

    /// <summary>Two devices of one account, signed in and registered; B receives over a
    /// <see cref="TcpLanListener"/> as the App's signed-in start sets it up.</summary>
    private sealed class LanPair : IDisposable
    {
        private readonly DeviceRegistry _aDevices;
        private readonly DeviceRegistry _bDevices;

        private LanPair(ClientDevice a, ClientDevice b)
        {
            A = a;
            B = b;
            _aDevices = new DeviceRegistry(a.Api, a.Identity, () => a.Account.IsSignedIn);
            _bDevices = new DeviceRegistry(b.Api, b.Identity, () => b.Account.IsSignedIn);
            // B's receiver writes into B's downloads folder. Lan is already set here because
            // property initializers run before the constructor body.
            Receiver = new LanReceiver(b.Api, b.Identity, new TcpLanListener(), Lan, () => b.Downloads);
        }

        public ClientDevice A { get; }
        public ClientDevice B { get; }
        public LanReceiver Receiver { get; }
        public LoopbackLan Lan { get; } = new();

        public static async Task<LanPair> StartAsync()
        {
            var email = OpsServerHost.NewEmail();
            // Both devices sign in with one email, so they belong to one account.
            var pair = new LanPair(new ClientDevice("Desk"), new ClientDevice("Laptop"));
            await pair.A.SignInAsync(email);
            await pair.B.SignInAsync(email);
            // The receiver must start. Its result is stored on B's registry before either device
            // registers.
            pair._bDevices.DirectTransfer = pair.Receiver.Start(pair._bDevices.LocalName);
            Assert.True(pair._bDevices.DirectTransfer);
            await pair._aDevices.EnsureRegisteredAsync();
            await pair._bDevices.EnsureRegisteredAsync();
            return pair;
        }

        public string WriteFile(string name, byte[] bytes)
        {
            // The outbox sits under A's root. CreateDirectory does nothing if it already exists.
            var dir = Directory.CreateDirectory(Path.Combine(A.Paths.Root, "outbox")).FullName;
            var path = Path.Combine(dir, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        public Task<ReceivedFile> NextReceived()
        {
            var tcs = new TaskCompletionSource<ReceivedFile>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The handler stays subscribed. TrySetResult means a later file does nothing to a task
            // that is already complete.
            Receiver.FileReceived += f => tcs.TrySetResult(f);
            return tcs.Task;
        }

        public void Dispose()
        {
            // The receiver stops first, then the registries are disposed, then both devices.
            Receiver.Stop();
            _aDevices.Dispose();
            _bDevices.Dispose();
            A.Dispose();
            B.Dispose();
        }
    }

    /// <summary>LAN discovery on this machine only: a registered receiver is found at 127.0.0.1 on its port.</summary>
    private sealed class LoopbackLan : ILanDiscovery
    {
        /// <summary>
        /// Maps a device id to its listening port. The lock guards the map, since registration and
        /// lookup may run on different threads.
        /// </summary>
        private readonly Dictionary<string, int> _ports = new();

        public bool Register(string instanceName, int port, string deviceId)
        {
            // Registering again overwrites the device's port. Registration always reports success.
            lock (_ports) _ports[deviceId] = port;
            return true;
        }

        public void Unregister()
        {
            // Unregistering clears every registered device, not just one.
            lock (_ports) _ports.Clear();
        }

        public Task<LanPeer?> FindAsync(string deviceId, TimeSpan timeout, CancellationToken ct = default)
        {
            lock (_ports)
                return Task.FromResult(_ports.TryGetValue(deviceId, out var port) ? new LanPeer("127.0.0.1", port) : null);
        }
    }
}
