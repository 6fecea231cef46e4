/*
 * Covers quota accounting for a signed-in account. A committed dictation lowers the count locally
 * at once and on the server after a background report. A quota emptied on the server blocks
 * dictation once refreshed, and a card the server doesn't accept unlocks nothing.
 */
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Net;
using QuavaLia.Tests.TestSupport;

namespace QuavaLia.Tests.Net;

public class QuotaTests
{
    [Fact]
    public async Task ADictationsCharactersLowerTheQuotaOnTheServerAndInTheStore()
    {
        using var device = new ClientDevice();
        var email = OpsServerHost.NewEmail();
        await device.SignInAsync(email);
        var before = device.Account.Quota!.RemainingChars!.Value;

        // The local quota drops at once, before the server has been told.
        device.Account.CommitDictation(120);
        Assert.Equal(before - 120, device.Account.Quota!.RemainingChars);
        // The server report runs in the background. WhenIdleAsync waits for it, bounded at ten
        // seconds.
        await device.Account.WhenIdleAsync().WaitAsync(TimeSpan.FromSeconds(10));

        Assert.Equal(before - 120, OpsServerHost.State.RemainingChars(email));
        Assert.Equal(before - 120, device.Account.Quota!.RemainingChars);
        Assert.Equal(120, device.Account.Quota.UsedChars);
    }

    [Fact]
    public async Task AnExhaustedQuotaShowsTheFreeWallAndNoCardUnlocksIt()
    {
        using var device = new ClientDevice();
        var email = OpsServerHost.NewEmail();
        await device.SignInAsync(email);

        OpsServerHost.State.SetRemainingChars(email, 0);
        // The quota is emptied on the server first, and the refresh then pulls that state into the
        // local account.
        await device.Account.RefreshAsync();

        Assert.False(device.Account.CanDictateNow());
        Assert.Equal(QuotaWallKind.Free, device.Account.CurrentWallKind());
        // A redeem the server refuses throws with the code CARD_INVALID, and the account stays
        // unpaid and blocked.
        var e = await Assert.ThrowsAsync<OpsException>(() => device.Account.RedeemCardAsync("GIFT-2024-ABCD"));
        Assert.Equal("CARD_INVALID", e.Code);
        Assert.False(device.Account.IsPaid);
        Assert.False(device.Account.CanDictateNow());
    }
}
