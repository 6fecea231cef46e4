using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace QuavaLia.Core.Net;

/// <summary>局域网整机迁移口令（<c>GET /api/ops/lan/ticket</c>），<b>仅存内存</b>、不入库。</summary>
public sealed record OpsLanTicket
{
    public string Ticket { get; init; } = "";

    /// <summary>毫秒时间戳，过期后拆包校验失败。</summary>
    public long ExpiresAt { get; init; }
}

/// <summary>老机本机验收后返回的证明（<c>POST /api/ops/lan/verify</c>）。</summary>
public sealed record OpsLanVerifyResponse
{
    public bool Ok { get; init; }

    /// <summary>老机 <c>DeviceId</c>；新机 Finish 时须与此一致。</summary>
    public string FromDeviceId { get; init; } = "";

    /// <summary>用口令 HMAC 盖章，毫秒时间戳，防旧包重放。</summary>
    public string Nonce { get; init; } = "";

    public long ExpiresAt { get; init; }
}

/// <summary>
/// 个人字典 / 热词单条。与旧 C# 行为对齐：<c>auto</c> 仅当原始 JSON 为 <c>true</c> 时视为附带词；
/// <c>freq</c> 仅缺省或非法值回落为 3，显式 <c>0</c> 保留。
/// </summary>
public sealed record ProfileDictEntry(
    string Word,
    bool? Auto,
    int? Freq);

public sealed record OpsProfileSnapshot(
    JsonObject Raw,
    string UpdatedAt,
    IReadOnlyList<ProfileDictEntry> Dict,
    IReadOnlyDictionary<string, string> DictTombstones,
    IReadOnlyList<string> Phrases,
    IReadOnlyDictionary<string, string> PhraseTombstones);

// —— HTTP 请求体（兑换码、验证码、ASR 上报）

internal sealed record SendCodeBody(string Email, string Purpose);

internal sealed record VerifyBody(string Email, string Code, string Purpose, string? InviteCode = null);

internal sealed record AsrReportBody(int DurationSec, int CharCount);

internal sealed record RedeemBody(string Code);
