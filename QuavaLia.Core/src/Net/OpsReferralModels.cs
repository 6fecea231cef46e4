/*
 * Data shapes for a referral overview: stats, invited friends, the inviter, unseen notices and
 * rules. OpsReferralOverview adds two computed values, ignored by JSON, that fall back to defaults
 * when the rules are absent.
 */
namespace QuavaLia.Core.Net;

using System.Text.Json;
using System.Text.Json.Serialization;

public sealed record OpsReferralStats
{
    public int Registered { get; init; }

    public int Qualified { get; init; }

    public int Progress { get; init; }

    public int RewardedDays { get; init; }

    public int RemainingThisYear { get; init; }
}

public sealed record OpsReferralFriend
{
    public string Id { get; set; } = "";

    public string Name { get; set; } = "";

    public string BoundAt { get; init; }

    public int Chars { get; init; } = 0;

    public string Status { get; set; } = "";

    public string VoidReason { get; init; }

    public string QualifiedAt { get; init; }

    public bool? Claimed { get; init; } = null;
}

public sealed record OpsReferralInvitedBy
{
    public string Name { get; set; } = "";

    public int? Chars { get; init; } = null;

    public string Status { get; init; }

    public int RewardDays { get; init; } = 0;
}

public sealed record OpsReferralUnseen
{
    public string Id { get; set; } = "";

    public string Role { get; init; }

    public string FriendName { get; init; }

    public int Days { get; init; } = 0;
}

public sealed record OpsReferralOverview
{
    public bool Enabled { get; init; }

    public string Code { get; set; } = "";

    public string Link { get; set; } = "";

    public OpsReferralRules? Rules { get; init; }

    public OpsReferralStats Stats { get; set; } = new();

    public List<OpsReferralFriend> Friends { get; set; } = [];

    public OpsReferralInvitedBy? InvitedBy { get; init; }

    public bool CanBind { get; init; }

    public string BindDeadline { get; init; }

    public List<OpsReferralUnseen> Unseen { get; set; } = [];

    [JsonIgnore]
    public int FriendsPerReward => Math.Max(1, Rules?.FriendsPerReward ?? 3);

    [JsonIgnore]
    public int QualifyChars => Math.Max(1, Rules?.QualifyChars ?? 6000);
}
