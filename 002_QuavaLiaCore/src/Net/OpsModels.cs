using System.Text.Json.Serialization;
namespace QuavaLia.Core.Net;

/// <summary>Server table <c>ops_quotas</c> view (usage in chars).</summary>
public sealed class OpsQuota
{
    public string? PlanType { get; init; }
    public bool Unlimited { get; init; }
    public string? PeriodKind { get; init; }
    /// <summary>Character limit of the current period.</summary>
    public int? PeriodLimitChars { get; init; }
    /// <summary>Weekly character limit.</summary>
    public int? WeeklyLimitChars { get; init; }
    public int? UsedChars { get; init; }
    public int? RemainingChars { get; init; }
    public int? TodayChars { get; init; }
    public string? WeekStart { get; init; }
    public string? PeriodStart { get; init; }
    public bool? FreeAccessEnded { get; init; }
    public string? FreeAccessEndsAt { get; init; }
    public int? FreeDaysLeft { get; init; }
    /// <summary>True while free days remain.</summary>
    [JsonIgnore] public bool HasRemaining => FreeDaysLeft is > 0;
    /// <summary>period_over AND zero remaining — the only right to block.</summary>
    [JsonIgnore] public bool FreePeriodOver => !HasRemaining && FreeAccessEnded == true;
}

/// <summary>Server ops/me response (<c>plan_type</c> product source; plus <c>token</c> renewal).</summary>
public sealed class OpsMeResponse
{
    public string? PlanType { get; init; }
}

/// <summary>Parse GET /client/user/card body (spec 020); viewProbe=1 for Web, extra fields missed, ok=false→null.</summary>
public sealed class OpsVerifyResponse
{
    public bool Ok { get; init; }
    public string Code { get; init; } = "";
    /// <summary>JWT plaintext returned on verify (viewProbe=1 requires). Only after consent UI;stored in plaintext local db.</summary>
    public string? Token { get; init; }
}

/// <summary>Own card list response.</summary>
public sealed class OpsCardsResponse
{
    public string? Plan { get; init; }
    public OpsCardGrant[] Cards { get; init; } = [];
}

/// <summary>One subday grant (product_plus/pro, days, source, starts_at/expires_at/created_at).</summary>
public sealed class OpsCardGrant
{
    public string Plan { get; init; } = "";
    public int Days { get; init; }
    public string Source { get; init; } = "";
    public string? Note { get; init; }
    public string? StartsAt { get; init; }
    public string? ExpiresAt { get; init; }
    public string? CreatedAt { get; init; }
}

/// <summary>Dual-device list response.</summary>
public sealed class OpsDevicesResponse
{
    public string? Self { get; init; }
    public string Plan { get; init; } = "free";
    public int Slots { get; init; }
    public OpsDeviceItem[] Devices { get; init; } = [];
}

public sealed class OpsClipboardTakeResponse
{
    public string? Content { get; init; }
}

public sealed class OpsTransfersResponse
{
    public OpsTransferItem[] Items { get; init; } = [];
}

/// <summary>Server <c>ops_referrals</c> list.</summary>
public sealed class OpsReferralOverview
{
    public string? Code { get; init; }
    public string ShareUrl { get; init; } = "";
    public int RewardDays { get; init; }
    public OpsReferralItem[] Inviter { get; init; } = [];
    public OpsReferralItem? Invited { get; init; }
}

/// <summary>One binding row.</summary>
public sealed class OpsReferralItem
{
    /// <summary><c>pending</c>/<c>face</c>。</summary>
    public string Status { get; init; } = "pending";
    /// <summary>Invite code (client localized only).</summary>
    public string? Code { get; init; }
    public string? InviterName { get; init; }
    public int RewardDays { get; init; }
    /// <summary><c>YYYY-MM-DD</c> half-open (server owns, end-exclusive today).</summary>
    public string? GrantedUntil { get; init; }
    public DateTimeOffset? BoundAt { get; init; }
}

/// <summary>One transfer item (file or upload).</summary>
public sealed class OpsTransferItem
{
    public string Id { get; init; } = "";
    public string Key { get; init; } = "";
    public string Name { get; init; } = "";
    public long BytesTotal { get; init; }
    public long BytesUploaded { get; init; }
    public string Status { get; init; } = "";
    public string? FinalDeviceId { get; init; }
    public string? FinalDeviceName { get; init; }
    public string? FinalDevicePlatform { get; init; }
}

/// <summary>Server creates returns id response.</summary>
public sealed class OpsIdResponse
{
    [JsonPropertyName("id")] public string Id { get; init; } = "";
}

/// <summary>POST /lan/ticket response: LAN ticket. code/hashKey appear only here; stored locally in plaintext (with card token).</summary>
public sealed class OpsLanTicket
{
    public string Code { get; init; } = "";
    public string HashKey { get; init; } = "";
    public long ExpiresAt { get; init; }
    public int Ttl { get; init; }
}

/// <summary>POST /lan/verify response: ok + code (ok=false → code null, on card invalidation)。</summary>
public sealed class OpsLanVerifyResponse
{
    public bool Ok { get; init; }
    public string? Code { get; init; }
}

public sealed class LanTicketBody { }

public sealed class LanVerifyBody
{
    [JsonPropertyName("hash")] public string Hash { get; init; } = "";
}

public sealed class SendCodeBody
{
    [JsonPropertyName("email")] public string Email { get; init; } = "";
}

public sealed class VerifyBody
{
    [JsonPropertyName("email")] public string Email { get; init; } = "";
    [JsonPropertyName("code")] public string Code { get; init; } = "";
    [JsonPropertyName("name")] public string DeviceName { get; init; } = "";
    /// <summary>Support master-device handover WebSocket; first bind must be false。</summary>
    [JsonPropertyName("claimHandover")] public bool? ClaimHandover { get; init; }
}

public sealed class AsrReportBody
{
    [JsonPropertyName("chars")] public int Chars { get; init; }
    [JsonPropertyName("backend")] public string Backend { get; init; } = "";
    [JsonPropertyName("audioSeconds")] public double? AudioSeconds { get; init; }
}

public sealed class RedeemBody
{
    [JsonPropertyName("code")] public string Code { get; init; } = "";
}

public sealed class RegisterDeviceBody
{
    [JsonPropertyName("name")] public string Name { get; init; } = "";
    [JsonPropertyName("claimHandover")] public bool? ClaimHandover { get; init; }
}

public sealed class DeviceIdBody
{
    [JsonPropertyName("deviceId")] public string DeviceId { get; init; } = "";
}

public sealed class RenameBody
{
    [JsonPropertyName("deviceId")] public string DeviceId { get; init; } = "";
    [JsonPropertyName("name")] public string Name { get; init; } = "";
}

public sealed class ClipboardPutBody
{
    [JsonPropertyName("content")] public string Content { get; init; } = "";
}

public sealed class FeedbackBody
{
    [JsonPropertyName("category")] public string Category { get; init; } = "";
    [JsonPropertyName("message")] public string Message { get; init; } = "";
}

/// <summary>POST /referrals/bind Body: only <c>code</c> (inviter bound by the device card JWT).</summary>
public sealed class ReferralBindBody
{
    [JsonPropertyName("code")] public string Code { get; init; } = "";
}

/// <summary>Bind response: ok/status/inviterName/rewardDays/code/message (field/reason missed)。</summary>
public sealed class OpsReferralBind
{
    public bool Ok { get; init; }
    /// <summary>bound/already/taken/invalid/self。</summary>
    public string? Status { get; init; }
    public string? InviterName { get; init; }
    public int? RewardDays { get; init; }
    /// <summary>invalid_code/self/blocked_inviter/blocked_invited/... (invalid code in here)。</summary>
    public string? Code { get; init; }
    public string? Message { get; init; }
}

/// <summary>POST /referrals/seen Body: <c>face</c> (<c>invited</c>/<c>inviter</c>)。</summary>
public sealed class ReferralSeenBody
{
    [JsonPropertyName("face")] public string Face { get; init; } = "";
}

public sealed class EmptyBody { }
