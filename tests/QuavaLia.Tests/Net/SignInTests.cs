/*
 * Covers email-code sign-in against the test server, where the access token is kept in the
 * device's secret store. A good code signs in as a free account, a wrong code is refused, an
 * expired token is renewed on its 401, and a revoked token signs the account out but keeps the
 * email.
 */
using QuavaLia.Core.Account;
using QuavaLia.Core.Net;
using QuavaLia.Tests.TestSupport;

namespace QuavaLia.Tests.Net;

public class SignInTests
{
    [Fact]
    public async Task EmailCodeSignsInKeepsTheTokenAndReadsTheAccount()
    {
        using var device = new ClientDevice();
        var email = OpsServerHost.NewEmail();

        await device.SignInAsync(email);

        Assert.True(device.Account.IsSignedIn);
        // The token in memory and the one in the secret store must match. Signing out below
        // removes the stored one.
        Assert.Equal(device.Account.AccessToken, device.Secrets.Get(AccountStore.TokenSecretName));
        Assert.Equal("free", device.Account.TierName);
        Assert.True(device.Account.Quota!.HasRemaining);
        Assert.False(device.Account.IsPaid);

        device.Account.SignOut();
        Assert.False(device.Account.IsSignedIn);
        Assert.Null(device.Secrets.Get(AccountStore.TokenSecretName));
    }

    [Fact]
    public async Task AWrongCodeIsRefused()
    {
        using var device = new ClientDevice();
        var email = OpsServerHost.NewEmail();
        // ignoreCooldown lets this fresh email get a code without waiting.
        await device.Account.SendLoginCodeAsync(email, ignoreCooldown: true);
        // The last issued code plus one, modulo a million and padded to six digits, always differs
        // from it. For example, "999999" becomes "000000".
        var wrong = ((int.Parse(OpsServerHost.State.LastCode(email)!) + 1) % 1_000_000).ToString("D6");

        var e = await Assert.ThrowsAsync<OpsException>(() => device.Account.VerifyLoginCodeAsync(email, wrong));

        Assert.Equal("INVALID_CODE", e.Code);
        Assert.False(device.Account.IsSignedIn);
        Assert.Null(device.Secrets.Get(AccountStore.TokenSecretName));
    }

    [Fact]
    public async Task AnExpiredTokenIsRenewedOnIts401AndTheCallGoesThrough()
    {
        using var device = new ClientDevice();
        var email = OpsServerHost.NewEmail();
        await device.SignInAsync(email);
        var old = device.Account.AccessToken!;
        // With the token expired, FetchMeAsync meets a 401, renews the token and retries. The new
        // token is also saved to the secret store.
        OpsServerHost.State.ExpireToken(old);

        var me = await device.Api.FetchMeAsync();

        Assert.Equal(email, me.User!.PrimaryEmail);
        Assert.True(device.Account.IsSignedIn);
        Assert.NotEqual(old, device.Account.AccessToken);
        Assert.Equal(device.Account.AccessToken, device.Secrets.Get(AccountStore.TokenSecretName));
    }

    [Fact]
    public async Task ARefusedRenewalSignsOutAndKeepsTheEmail()
    {
        using var device = new ClientDevice();
        var email = OpsServerHost.NewEmail();
        await device.SignInAsync(email);
        // With the token revoked, renewal is refused. The call throws an unauthorized error, the
        // stored token is cleared, and the email is kept.
        OpsServerHost.State.RevokeToken(device.Account.AccessToken!);

        var e = await Assert.ThrowsAsync<OpsException>(() => device.Api.FetchMeAsync());

        Assert.True(e.IsUnauthorized);
        Assert.False(device.Account.IsSignedIn);
        Assert.Null(device.Secrets.Get(AccountStore.TokenSecretName));
        Assert.Equal(email, device.Account.Email);
    }
}
