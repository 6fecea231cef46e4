using QuavaLia.Core.Net;
using QuavaLia.Tests.TestSupport;

namespace QuavaLia.Tests.Sync;

public class ClipboardRelayTests
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    [Fact]
    public async Task TextCopiedOnOneDeviceLandsOnTheOtherAfterTheSignalAndDoesNotComeBack()
    {
        var email = OpsServerHost.NewEmail();
        using var a = new ClientDevice("Desk").WireCrossDevice();
        using var b = new ClientDevice("Laptop").WireCrossDevice();
        a.Preferences.CrossDevicePaste = b.Preferences.CrossDevicePaste = true;
        await a.SignInAsync(email);
        await b.SignInAsync(email);
        await Task.WhenAll(a.Started, b.Started, a.LinkReady, b.LinkReady).WaitAsync(Wait);
        var onB = new TaskCompletionSource<OpsClipboardItem>(TaskCreationOptions.RunContinuationsAsynchronously);
        b.ClipboardWritten += item => onB.TrySetResult(item);
        var onA = false;
        a.ClipboardWritten += _ => onA = true;

        a.Copy("Meet at noon, room 4.");

        var item = await onB.Task.WaitAsync(Wait);
        Assert.Equal(a.DeviceId, item.FromDeviceId);
        Assert.Equal("Meet at noon, room 4.", b.ClipboardText);
        var entry = b.ClipboardHistory.Entries[0];
        Assert.Equal(("Meet at noon, room 4.", "Desk"), (entry.Text, entry.FromName));
        Assert.Null(await a.ClipboardRelay.PullAsync());
        Assert.False(onA);
    }
}
