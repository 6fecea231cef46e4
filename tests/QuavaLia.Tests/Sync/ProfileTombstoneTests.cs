using QuavaLia.Tests.TestSupport;

namespace QuavaLia.Tests.Sync;

/// <summary>Deletions travel as tombstones: a device still holding a deleted entry does not bring it back,
/// and adding it again later does.</summary>
public class ProfileTombstoneTests
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    [Theory]
    [InlineData("dictionary")]
    [InlineData("phrases")]
    public async Task ADeletionIsNotUndoneByAnOlderCopyButARealReAddComesBack(string kind)
    {
        var email = OpsServerHost.NewEmail();
        using var a = new ClientDevice("Desk").WireCrossDevice();
        using var b = new ClientDevice("Laptop").WireCrossDevice();
        await a.SignInAsync(email);
        await b.SignInAsync(email);
        await Task.WhenAll(a.Started, b.Started).WaitAsync(Wait);
        a.ProfileSync.PushDebounce = b.ProfileSync.PushDebounce = TimeSpan.FromMilliseconds(50);
        await EditAsync(a, kind, add: "Kubernetes");
        await SyncAsync(b, kind);
        Assert.Contains("Kubernetes", Items(b, kind));

        await EditAsync(a, kind, remove: "Kubernetes");
        await EditAsync(b, kind, add: "Helm");
        await SyncAsync(b, kind);
        await SyncAsync(a, kind);
        Assert.Equal(["Helm"], Items(a, kind));
        Assert.Equal(["Helm"], Items(b, kind));

        await EditAsync(b, kind, add: "Kubernetes");
        await SyncAsync(a, kind);
        Assert.Contains("Kubernetes", Items(a, kind));
    }

    private static Task EditAsync(ClientDevice device, string kind, string? add = null, string? remove = null)
    {
        var pushed = device.Wire.Next(HttpMethod.Post, "/v1/profile");
        if (kind == "dictionary")
        {
            if (add is not null) device.Dictionary.AddManual(add);
            else device.Dictionary.RemoveMatching(remove!);
        }
        else if (add is not null) device.Phrases.Add(add);
        else device.Phrases.Remove(remove!);
        return pushed.WaitAsync(Wait);
    }

    private static Task SyncAsync(ClientDevice device, string kind) => kind == "dictionary"
        ? device.ProfileSync.SyncDictionaryAsync()
        : device.ProfileSync.PullPhrasesAsync(force: true);

    private static List<string> Items(ClientDevice device, string kind) => kind == "dictionary"
        ? device.Dictionary.Terms.Select(t => t.Term).Order().ToList()
        : device.Phrases.Phrases.Order().ToList();
}
