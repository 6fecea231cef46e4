using QuavaLia.Tests.TestSupport;

namespace QuavaLia.Tests.Sync;

public class ProfileSyncTests
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    [Fact]
    public async Task ATermAndAPhraseAddedOnOneDeviceReachTheOtherAndSoDoesTheirDeletion()
    {
        var email = OpsServerHost.NewEmail();
        using var a = new ClientDevice("Desk").WireCrossDevice();
        using var b = new ClientDevice("Laptop").WireCrossDevice();
        await a.SignInAsync(email);
        await b.SignInAsync(email);
        await Task.WhenAll(a.Started, b.Started).WaitAsync(Wait);
        a.ProfileSync.PushDebounce = TimeSpan.FromMilliseconds(50);

        await EditAsync(a, () => a.Dictionary.AddManual("Kubernetes"));
        await EditAsync(a, () => a.Phrases.Add("Best regards, Ana"));
        await SyncAsync(b);
        Assert.Contains(b.Dictionary.Terms, t => t.Term == "Kubernetes");
        Assert.Contains("Best regards, Ana", b.Phrases.Phrases);

        await EditAsync(a, () => a.Dictionary.RemoveMatching("Kubernetes"));
        await EditAsync(a, () => a.Phrases.Remove("Best regards, Ana"));
        await SyncAsync(b);
        Assert.DoesNotContain(b.Dictionary.Terms, t => t.Term == "Kubernetes");
        Assert.DoesNotContain("Best regards, Ana", b.Phrases.Phrases);
    }

    /// <summary>A local edit, then the debounced push it causes.</summary>
    private static Task EditAsync(ClientDevice device, Action edit)
    {
        var pushed = device.Wire.Next(HttpMethod.Post, "/v1/profile");
        edit();
        return pushed.WaitAsync(Wait);
    }

    /// <summary>What the other device runs on sign-in and on a reconnect.</summary>
    private static async Task SyncAsync(ClientDevice device)
    {
        await device.ProfileSync.SyncDictionaryAsync();
        await device.ProfileSync.PullPhrasesAsync(force: true);
    }
}
