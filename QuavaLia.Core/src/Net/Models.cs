/*
 * Plain records that System.Text.Json maps to and from network payloads for cards, devices,
 * clipboard items and file transfers; each list response wraps its collection in one property, and
 * IsPending is the only computed member.
 */
using System.Text.Json.Serialization;

namespace QuavaLia.Core.Net;

/// <summary>卡片模型。</summary>
public sealed record OpsCard
{
    public string Id { get; set; } = "";
    public string Code { get; set; } = "";
    public int GrantDays { get; init; }
    public string Status { get; set; } = "";
    public string? Tier { get; init; }
    public string? RedeemedAt { get; init; }
    public string? ExpiresAt { get; init; }

    /// <summary>
    /// JsonIgnore keeps IsPending out of serialized output; the comparison is case-sensitive, so a
    /// Status of "Pending" gives false.
    /// </summary>
    [JsonIgnore]
    public bool IsPending => Status == "pending";
}

public sealed record OpsCardsResponse
{
    public List<OpsCard> Cards { get; set; } = new();
}

public sealed record OpsCardGrant
{
    public string Tier { get; init; }
    public int GrantDays { get; init; }
    public string? ExpiresAt { get; init; }
}

public sealed record OpsDevice
{
    public string DeviceId { get; set; } = "";
    public string Platform { get; set; } = "";
    public string Name { get; set; } = "";
    public bool Online { get; init; }
}

public sealed record OpsDevicesResponse
{
    /// <summary>
    /// Unlike Cards, Devices has no initializer, so it stays null when the payload omits it.
    /// </summary>
    public List<OpsDevice> Devices { get; init; }
}

public sealed record OpsClipboardItem
{
    public string Content { get; set; } = "";
    public string FromDeviceId { get; set; } = "";
    public string CreatedAt { get; set; } = "";
}

public sealed record OpsClipboardTakeResponse
{
    public OpsClipboardItem? Item { get; init; }
}

public sealed record OpsTransferItem
{
    public string Id { get; set; } = "";
    public string FromDeviceId { get; set; } = "";
    public string Filename { get; set; } = "";
    /// <summary>
    /// Size is a long, so sizes past the int limit of about 2 GB still fit.
    /// </summary>
    public long Size { get; init; }
}

public sealed record OpsTransfersResponse
{
    public List<OpsTransferItem>? Items { get; init; }
}

public sealed record OpsIdResponse
{
    public string Id { get; init; }
}
