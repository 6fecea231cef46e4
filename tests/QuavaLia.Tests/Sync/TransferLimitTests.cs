using QuavaLia.Core.Net;
using QuavaLia.Core.Sync;
using QuavaLia.Tests.TestSupport;

namespace QuavaLia.Tests.Sync;

/// <summary>A file over the cloud limit is not uploaded: a desktop peer is told to use the LAN, a phone that it
/// cannot take it.</summary>
public class TransferLimitTests
{
    [Theory]
    [InlineData("windows", TransferSendStatus.OverLanLimit)]
    [InlineData("android", TransferSendStatus.TooLargeOpenPhone)]
    public async Task AFileOverTheCloudLimitIsNotUploaded(string toPlatform, TransferSendStatus expected)
    {
        var email = OpsServerHost.NewEmail();
        using var a = new ClientDevice("Desk").WireCrossDevice();
        using var b = new ClientDevice("Phone").WireCrossDevice();
        await a.SignInAsync(email);
        await b.SignInAsync(email);
        await Task.WhenAll(a.Started, b.Started).WaitAsync(TimeSpan.FromSeconds(10));
        var path = Path.Combine(a.Paths.Root, "film.mp4");
        using (var f = File.Create(path)) f.SetLength(OpsApi.TransferMaxBytes + 1);

        var outcome = await a.NewTransferBatch().SendAsync(path, b.DeviceId, toPlatform, _ => { });

        Assert.Equal((expected, false), (outcome.Status, outcome.Attempted));
        Assert.Empty(await b.Api.ListTransfersAsync(b.DeviceId));
    }
}
