using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using OpsServer;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Account;
using QuavaLia.Core.Diagnostics;
using QuavaLia.Core.Net;
using QuavaLia.Core.Storage;

namespace QuavaLia.Tests.TestSupport;

/// <summary>The stand-in backend, hosted once per test run on 127.0.0.1 with a free port. The client is
/// pointed at it the way the program is: through <c>config/.env</c> and <see cref="OpsEndpoint.LoadOverrides"/>.</summary>
public static class OpsServerHost
{
    private static readonly Lazy<(WebApplication App, Uri Base)> Started = new(() =>
    {
        var app = OpsServerApp.Build(["--urls", "http://127.0.0.1:0"]);
        app.StartAsync().GetAwaiter().GetResult();
        var baseUri = new Uri(app.Urls.First());
        using var root = new TempRoot();
        File.WriteAllText(root.Paths.EnvFile, $"OPS_BASE_URL={baseUri}\nOPS_BACKUP_URL={baseUri}\n");
        OpsEndpoint.LoadOverrides(root.Paths.EnvFile);
        return (app, baseUri);
    });

    public static Uri Base => Started.Value.Base;
    public static OpsState State => Started.Value.App.Services.GetRequiredService<OpsState>();

    /// <summary>A new e-mail address, so each test has an account of its own.</summary>
    public static string NewEmail() => $"u{Guid.NewGuid():N}@example.com";
}

/// <summary>One client device: the Core network objects as AppServices joins them, with its own identity
/// and secret store.</summary>
public sealed partial class ClientDevice : IDisposable
{
    public ClientDevice(string name = "Test PC", TimeProvider? time = null)
    {
        _ = OpsServerHost.Base;
        Root = new TempRoot();
        Identity = new TestIdentity("fp-" + Guid.NewGuid().ToString("N")[..16], name);
        Endpoint = new OpsEndpoint(null);
        Http = new OpsHttp(Endpoint, Identity, AppVersion.Current, Wire, time);
        Api = new OpsApi(Http, () => Account!.AccessToken);
        Account = new AccountStore(Api, Secrets);
    }

    public TempRoot Root { get; }
    public AppPaths Paths => Root.Paths;
    public TestIdentity Identity { get; }
    public MemorySecrets Secrets { get; } = new();
    /// <summary>The HTTP handler under <see cref="Http"/>: lets a test wait for a request's answer.</summary>
    public WireTap Wire { get; } = new();
    public OpsEndpoint Endpoint { get; }
    public OpsHttp Http { get; }
    public OpsApi Api { get; }
    public AccountStore Account { get; }

    /// <summary>Signs in by e-mail code, reading the code the stand-in issued.</summary>
    public async Task SignInAsync(string email, string? inviteCode = null)
    {
        await Account.SendLoginCodeAsync(email, ignoreCooldown: true);
        await Account.VerifyLoginCodeAsync(email, OpsServerHost.State.LastCode(email)!, inviteCode);
    }

    public void Dispose()
    {
        DisposeCrossDevice();
        Http.Dispose();
        Root.Dispose();
    }
}

public sealed record TestIdentity(string Fingerprint, string DeviceName) : IDeviceIdentity
{
    public string DeviceCode => Fingerprint[^6..];
    public string DeviceModel => "Test";
}

public sealed class MemorySecrets : ISecretStore
{
    private readonly Dictionary<string, string> _values = new();
    public string? Get(string name) { lock (_values) return _values.GetValueOrDefault(name); }
    public void Set(string name, string value) { lock (_values) _values[name] = value; }
    public void Delete(string name) { lock (_values) _values.Remove(name); }
}
