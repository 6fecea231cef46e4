/*
 * Walks one referral from both sides. The inviter's code is looked up and bound by a friend, and
 * each side sees the other. The friend then dictates enough characters to qualify, sees one
 * pending reward, and marks it seen. Forced refreshes are used so each check reads fresh server
 * state.
 */
using OpsServer;
using QuavaLia.Tests.TestSupport;

namespace QuavaLia.Tests.Net;

public class ReferralTests
{
    [Fact]
    public async Task AFriendLooksUpAndBindsACodeBothSeeItAndTheRewardIsSeenOnce()
    {
        using var inviter = new ClientDevice();
        using var friend = new ClientDevice();
        var inviterEmail = OpsServerHost.NewEmail();
        var friendEmail = OpsServerHost.NewEmail();
        await inviter.SignInAsync(inviterEmail);
        await friend.SignInAsync(friendEmail);
        await inviter.Referral.RefreshAsync(force: true);
        var code = inviter.Referral.Overview!.Code;
        // The inviter's expected display name is the local part of their email.
        var inviterName = inviterEmail[..inviterEmail.IndexOf('@')];

        Assert.Equal(inviterName, (await friend.Referral.LookupAsync(code)).InviterName);
        // An unknown code is reported as not valid rather than thrown.
        Assert.False((await friend.Referral.LookupAsync("IO01IO01")).Valid);

        var bound = await friend.Referral.BindAsync(code);
        Assert.True(bound.Ok);
        Assert.Equal(inviterName, friend.Referral.Overview!.InvitedBy!.Name);
        Assert.False(friend.Referral.Overview.CanBind);
        await inviter.Referral.RefreshAsync(force: true);
        Assert.Equal(friendEmail[..friendEmail.IndexOf('@')], Assert.Single(inviter.Referral.Overview!.Friends).Name);

        // Commits exactly the qualifying character count and waits for the background report, so
        // the server can grant the reward before the refresh.
        friend.Account.CommitDictation(OpsState.QualifyChars);
        await friend.Account.WhenIdleAsync().WaitAsync(TimeSpan.FromSeconds(10));
        await friend.Referral.RefreshAsync(force: true);
        Assert.Single(friend.Referral.PendingReward);
        friend.Referral.MarkRewardSeen();
        // Marking the reward seen is reported in the background. The test waits for that report
        // before refreshing, so the server no longer lists it as unseen.
        await friend.Referral.WhenSeenReportedAsync().WaitAsync(TimeSpan.FromSeconds(10));
        await friend.Referral.RefreshAsync(force: true);
        Assert.Empty(friend.Referral.PendingReward);
        Assert.Empty(friend.Referral.Overview!.Unseen);
    }
}
