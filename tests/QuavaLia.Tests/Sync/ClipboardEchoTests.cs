using QuavaLia.Tests.TestSupport;

namespace QuavaLia.Tests.Sync;

/// <summary>What a device uploads after it received text: not the received text itself (no echo), nothing
/// empty or over the size cap, but any new text.</summary>
public class ClipboardEchoTests
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    [Theory]
    [InlineData("Meet at noon.", 1, false)]
    [InlineData("", 1, false)]
    [InlineData("x", 8193, false)]
    [InlineData("x", 8192, true)]
    [InlineData("Meet at one.", 1, true)]
    public async Task OnlyNewTextWithinTheCapGoesBack(string text, int repeat, bool uploads)
    {
        var email = OpsServerHost.NewEmail();
        using var a = new ClientDevice("Desk").WireCrossDevice();
        using var b = new ClientDevice("Laptop").WireCrossDevice();
        a.Preferences.CrossDevicePaste = b.Preferences.CrossDevicePaste = true;
        await a.SignInAsync(email);
        await b.SignInAsync(email);
        await Task.WhenAll(a.Started, b.Started, b.LinkReady).WaitAsync(Wait);
        var onB = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        b.ClipboardWritten += _ => onB.TrySetResult();
        a.Copy("Meet at noon.");
        await onB.Task.WaitAsync(Wait);
        var copied = string.Concat(Enumerable.Repeat(text, repeat));

        Assert.Equal(uploads, await b.ClipboardRelay.UploadAsync(copied));
        Assert.Equal(uploads ? copied : null, (await a.Api.TakeClipboardAsync(a.DeviceId))?.Content);
    }
}
