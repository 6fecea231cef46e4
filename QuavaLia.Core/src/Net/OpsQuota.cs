namespace QuavaLia.Core.Net;

/// <summary>
/// 玩家用量视图(服务端 quota 接口)。
/// 客户端按 <see cref="Unlimited"/> 与剩余量判定用量可用性,不看任何特定套餐。
/// </summary>
public sealed record OpsQuota
{
    /// <summary>套餐名(字符串)。</summary>
    public string? PlanType { get; init; }

    /// <summary>true=不限量;false=套餐配额。</summary>
    public bool Unlimited { get; init; }

    /// <summary>套餐周期类型(如 rolling/calendar)。</summary>
    public string? PeriodKind { get; init; }

    /// <summary>周期上限;无则为 null。</summary>
    public int? PeriodLimitChars { get; init; }

    /// <summary>自然周上限;无则为 null。</summary>
    public int? WeeklyLimitChars { get; init; }

    /// <summary>本周期已用 token。</summary>
    public int? UsedChars { get; init; }

    /// <summary>本周期剩余 token。</summary>
    public int? RemainingChars { get; init; }

    /// <summary>入参 <paramref name="remaining"/> 写入 <see cref="RemainingChars"/> 的 copy。</summary>
    public OpsQuota WithRemainingChars(int remaining) => this with { RemainingChars = remaining };

    /// <summary>今日已用 token。</summary>
    public int? TodayChars { get; init; }

    /// <summary>当前周期起始本地日期。</summary>
    public string? WeekStart { get; init; }

    /// <summary>周期起点。</summary>
    public string? PeriodStart { get; init; }

    /// <summary>免费期过期标志(服务端 free_access_ended)。</summary>
    public bool? FreeAccessEnded { get; init; }

    public string? FreeAccessEndsAt { get; init; }
    /// <summary>免费期剩余天数,null=未知。</summary>
    public int? FreeDaysLeft { get; init; }

    /// <summary>用量可用:不限量或剩余 >0。</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool HasRemaining => Unlimited || RemainingChars is > 0;

    /// <summary>免费期是否已过:只信服务端 free_access_ended,不自己合成。</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool FreePeriodOver => FreeAccessEnded == true;
}
