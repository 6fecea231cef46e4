using QuavaLia.Core.Storage;
using QuavaLia.Core.Sync;
using QuavaLia.Tests.TestSupport;

namespace QuavaLia.Tests.Sync;

public class FileRelayTests
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    [Fact]
    public async Task AFileSentFromOneDeviceArrivesOnceOnTheOtherAndIsListed()
    {
        var email = OpsServerHost.NewEmail();
        using var a = new ClientDevice("Desk").WireCrossDevice();
        using var b = new ClientDevice("Laptop").WireCrossDevice();
        await a.SignInAsync(email);
        await b.SignInAsync(email);
        await Task.WhenAll(a.Started, b.Started, b.LinkReady).WaitAsync(Wait);
        var received = new TaskCompletionSource<ReceivedFile>(TaskCreationOptions.RunContinuationsAsynchronously);
        b.FileTransfer.FileReceived += f => received.TrySetResult(f);
        var bytes = Enumerable.Range(0, 70_000).Select(i => (byte)(i * 7)).ToArray();
        var path = Path.Combine(a.Paths.Root, "Quarterly notes.pdf");
        File.WriteAllBytes(path, bytes);

        var outcome = await a.NewTransferBatch().SendAsync(path, b.DeviceId, "windows", _ => { });

        Assert.Equal((TransferSendStatus.Sent, "relay"), (outcome.Status, outcome.Route));
        var file = await received.Task.WaitAsync(Wait);
        Assert.Equal(Path.Combine(b.Downloads, "Quarterly notes.pdf"), file.Path);
        Assert.Equal(bytes, File.ReadAllBytes(file.Path));
        Assert.Equal((bytes.LongLength, a.DeviceId, "Desk"), (file.Size, file.FromDeviceId, file.FromDeviceName));
        var record = Assert.Single(b.TransferHistory.Records);
        Assert.Equal((TransferDirection.Recv, "Quarterly notes.pdf", bytes.LongLength, "Desk", "application/pdf"),
            (record.Direction, record.Name, record.Size, record.PeerName, record.Mime));

        await b.FileTransfer.PullAsync();
        Assert.Single(b.TransferHistory.Records);
        Assert.Single(Directory.GetFiles(b.Downloads));
    }
}
