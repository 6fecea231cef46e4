/*
 * Records that System.Text.Json fills from the bodies of the ops API endpoints, mapping each
 * property to its exact camelCase JSON name. OpsUser, OpsEntitlement and OpsUsageSummary nest
 * inside both the /me and /verify responses, so both replies share one shape for profile,
 * entitlement and usage. Properties are init-only, and most are nullable, so a field the server
 * leaves out reads as null instead of a default value.
 */
using System.Text.Json.Serialization;

namespace QuavaLia.Core.Net;

// ---------- 通用用户资料（/me、/verify 共用）----------

public sealed record OpsUser
{
    [JsonPropertyName("id")]
    public string? Id { get; init; }

    [JsonPropertyName("primaryEmail")]
    public string? PrimaryEmail { get; init; }

    [JsonPropertyName("nickname")]
    public string? Nickname { get; init; }
}

// ---------- GET /api/v1/ops/referral/lookup?code=XXX ----------

public sealed record OpsReferralLookup
{
    [JsonPropertyName("valid")]
    public bool Valid { get; init; }

    [JsonPropertyName("inviterName")]
    public string? InviterName { get; init; }
}

// ---------- GET /api/v1/ops/usage/summary ----------

public sealed record OpsUsageSummary
{
    [JsonPropertyName("activeDays")]
    public double ActiveDays { get; init; }

    [JsonPropertyName("durationSec")]
    public double DurationSec { get; init; }

    [JsonPropertyName("dictationCount")]
    public double DictationCount { get; init; }

    [JsonPropertyName("charCount")]
    public double CharCount { get; init; }

    [JsonPropertyName("avgCharsPerMinute")]
    public double AvgCharsPerMinute { get; init; }
}

// ---------- GET /api/v1/ops/me ----------

public sealed record OpsMeResponse
{
    [JsonPropertyName("user")]
    public OpsUser? User { get; init; }

    [JsonPropertyName("entitlement")]
    public OpsEntitlement? Entitlement { get; init; }

    [JsonPropertyName("usage")]
    public OpsUsageSummary? Usage { get; init; }

    /// <summary>
    /// The nullable bool keeps an absent field (null) apart from an explicit false.
    /// </summary>
    [JsonPropertyName("emailBound")]
    public bool? EmailBound { get; init; }
}

// ---------- POST /api/v1/ops/auth/verify ----------

public sealed record OpsVerifyResponse
{
    [JsonPropertyName("ok")]
    public bool Ok { get; init; }

    [JsonPropertyName("accessToken")]
    public string? AccessToken { get; init; }

    [JsonPropertyName("user")]
    public OpsUser? User { get; init; }

    [JsonPropertyName("entitlement")]
    public OpsEntitlement? Entitlement { get; init; }

    [JsonPropertyName("usage")]
    public OpsUsageSummary? Usage { get; init; }

    [JsonPropertyName("emailBound")]
    public bool? EmailBound { get; init; }

    /// <summary>
    /// This carries the result of binding a referral code during verify; its Ok and Status describe
    /// the binding, not the login.
    /// </summary>
    [JsonPropertyName("referral")]
    public OpsReferralBind? Referral { get; init; }
}

public sealed record OpsReferralBind
{
    [JsonPropertyName("ok")]
    public bool Ok { get; init; }

    [JsonPropertyName("status")]
    public string? Status { get; init; }

    [JsonPropertyName("inviterName")]
    public string? InviterName { get; init; }

    [JsonPropertyName("rewardDays")]
    public int? RewardDays { get; init; }

    [JsonPropertyName("code")]
    public string? Code { get; init; }

    [JsonPropertyName("message")]
    public string? Message { get; init; }
}

// ---------- GET /api/v1/ops/referral/rules ----------

public sealed record OpsReferralRules
{
    /// <summary>
    /// Each rule is nullable, so a rule the server omits stays null rather than becoming 0.
    /// </summary>
    [JsonPropertyName("qualifyChars")]
    public int? QualifyChars { get; init; }

    [JsonPropertyName("rewardDays")]
    public int? RewardDays { get; init; }

    [JsonPropertyName("inviteeRewardDays")]
    public int? InviteeRewardDays { get; init; }

    [JsonPropertyName("friendsPerReward")]
    public int? FriendsPerReward { get; init; }

    [JsonPropertyName("yearlyCapRewards")]
    public int? YearlyCapRewards { get; init; }

    [JsonPropertyName("bindWindowDays")]
    public int? BindWindowDays { get; init; }
}
