namespace QuavaLia.Core.Net;

/// <summary>
/// 玩家会员权益视图(服务端 entitlement 接口)。
/// </summary>
public sealed record OpsEntitlement
{
    /// <summary>guest | member | trial | vip。</summary>
    public string? Tier { get; init; }

    /// <summary>套餐类型(trial7 / monthly / yearly / lifetime)。</summary>
    public string? PlanType { get; init; }

    public string? Status { get; init; }
    public string? ExpiresAt { get; init; }

    public bool? TrialUsed { get; init; }
    public bool? TrialCanStart { get; init; }

    /// <summary>服务端判定本设备的试用是否已被占用。</summary>
    public bool? TrialDeviceUsed { get; init; }

    /// <summary>试用需先提供邮箱。</summary>
    public bool? TrialNeedsEmail { get; init; }
}
