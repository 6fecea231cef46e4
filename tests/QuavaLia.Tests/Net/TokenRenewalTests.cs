/*
 * Each test signs in a fresh device and then makes its token stale or revoked on the server, or
 * ages it with a fake clock. The server's refresh count, sign-in events and renewal events show
 * how many renewals happened.
 */
using QuavaLia.Core.Net;
using QuavaLia.Tests.TestSupport;

namespace QuavaLia.Tests.Net;

/// <summary>A stale token is refreshed once, whatever number of calls meet its 401; a refused refresh signs out
/// and that token is not offered for refresh again.</summary>
public class TokenRenewalTests
{
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task CallsThatMeetTheSame401ShareOneRefresh(bool refused)
    {
        using var device = new ClientDevice();
        var email = OpsServerHost.NewEmail();
        await device.SignInAsync(email);
        var old = device.Account.AccessToken!;
        var signOuts = 0;
        // Counts sign-in changes. In the refused case exactly one is expected.
        device.Account.SignedInChanged += () => signOuts++;
        if (refused) OpsServerHost.State.RevokeToken(old);
        else OpsServerHost.State.ExpireToken(old);

        await device.Account.RefreshAsync();
        // A second API built on the captured old token stands for a late caller. The refresh count
        // must stay at one. The late call succeeds after a renewal but throws after a refusal.
        var late = await Record.ExceptionAsync(() => new OpsApi(device.Http, () => old).FetchQuotaAsync());

        Assert.Equal(1, OpsServerHost.State.RefreshCount(email));
        Assert.Equal((!refused, refused ? 1 : 0, refused), (device.Account.IsSignedIn, signOuts, late is OpsException));
    }

    [Fact]
    public async Task AWeekOldTokenIsRenewedBeforeTheServerRefusesIt()
    {
        // A fake clock lets the test age the token without waiting.
        var time = new FakeTime(DateTimeOffset.UtcNow);
        using var device = new ClientDevice(time: time);
        await device.SignInAsync(OpsServerHost.NewEmail());
        // Continuations run asynchronously, so completing the source inside the Renewed handler
        // doesn't run the awaiting test code inline.
        var renewed = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        device.Http.Auth.Renewed += (_, fresh) => renewed.TrySetResult(fresh);

        // Moving the clock forward exactly RenewAfter makes the next call renew the token ahead of
        // any 401.
        time.Now += AuthRenewal.RenewAfter;
        await device.Api.FetchQuotaAsync();

        Assert.Equal(await renewed.Task.WaitAsync(TimeSpan.FromSeconds(10)), device.Account.AccessToken);
    }
}
