/*
 * Holds the ops service client plumbing: one message handler, by default with certificate-pinned
 * validation, backs three HttpClients that differ only in timeout, and the endpoint selector,
 * device identity and app version are shared by every request. Stamp and Headers build one set of
 * bearer, identity and version headers, used for both HTTP requests and WebSocket connections.
 * WebSocketUri turns an endpoint base into a ws/wss address. RaiseUnauthorized logs and passes the
 * failed token to Unauthorized subscribers. OpsException turns non-2xx responses and unreadable
 * replies into typed errors, and ToFailure maps those onto speech-session failure reasons.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.WebSockets;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Diagnostics;

namespace QuavaLia.Core.Net;

/// <summary>
/// 运维服务 HTTP 客户端:双端点 + 身份/版本头 + 证书钉扎 +
/// 三档超时(普通 30s / 长连接永不超时 / 转写 1h)。
/// </summary>
public sealed partial class OpsHttp : IDisposable
{
    /// <summary>X-Platform 头的平台号。</summary>
    public const string Platform = "windows";

    /// <summary>
    /// A single handler shared by all three clients. It is kept here so that Dispose can release it
    /// after them.
    /// </summary>
    private readonly HttpMessageHandler _handler;

    public OpsHttp(
        OpsEndpoint endpoint,
        IDeviceIdentity device,
        AppVersion version,
        HttpMessageHandler? handler = null,
        TimeProvider? time = null)
    {
        Endpoint = endpoint;
        Auth = new AuthRenewal(this, time);
        _handler = handler ?? new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = CertificatePinning.HttpCallback,
        };

        Device = device;
        Version = version;

        // disposeHandler is false so that disposing one client cannot tear down the handler the
        // other two still use.
        Api = new HttpClient(_handler, false) { Timeout = TimeSpan.FromSeconds(30) };
        Streaming = new HttpClient(_handler, false) { Timeout = Timeout.InfiniteTimeSpan };
        Transfer = new HttpClient(_handler, false) { Timeout = TimeSpan.FromHours(1) };
    }

    public OpsEndpoint Endpoint { get; }
    public IDeviceIdentity Device { get; }
    public AppVersion Version { get; }

    /// <summary>登录/注册响应 token 的唯一落点(auth 管线的取舍理由见 <see cref="AuthRenewal"/>)。</summary>
    public AuthRenewal Auth { get; }

    /// <summary>WebSocket 连接工厂(测试替身注入点)。</summary>
    internal Func<IWsConnection> WebSocketFactory { get; set; } = () => new ClientWsConnection();

    /// <summary>账密失效通知(401)。auth 失效等同登录态失效。</summary>
    public event Action<string? /* failedToken */>? Unauthorized;

    internal HttpClient Api { get; }
    internal HttpClient Streaming { get; }
    internal HttpClient Transfer { get; }

    internal void RaiseUnauthorized(string? failedToken)
    {
        AppLog.App.Warning("ops: 凭证失效,登录态清除");
        Unauthorized?.Invoke(failedToken);
    }

    /// <summary>给请求打 Authorization/身份头。</summary>
    /// <remarks>
    /// Authorization 走强类型 AuthenticationHeaderValue。
    /// 其余头用 TryAddWithoutValidation(自定义头名形状校验可能拒)。
    /// </remarks>
    public void Stamp(HttpRequestMessage req, string? token)
    {
        foreach (var (name, value) in Headers(token))
        {
            // Authorization is built from the raw token rather than from the dictionary's "Bearer
            // ..." string. The key exists only when the token is non-empty.
            if (name == "Authorization")
                req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            else
                req.Headers.TryAddWithoutValidation(name, value);
        }
    }

    /// <summary>供 HTTP 与 WebSocket 统一使用的身份/版本头。</summary>
    public IReadOnlyDictionary<string, string> Headers(string? token)
    {
        var dict = new Dictionary<string, string>();
        // A null or empty token sends no Authorization header at all.
        if (!string.IsNullOrEmpty(token))
            dict["Authorization"] = "Bearer " + token;

        var fp = Device.Fingerprint;
        // With an empty fingerprint, neither the fingerprint nor the platform header is sent.
        if (!string.IsNullOrEmpty(fp))
        {
            dict["X-Device-Fingerprint"] = fp;
            // 与 X-Device-Fingerprint 成对发送(都在同一个非空判断内)。
            dict["X-Platform"] = Platform;
        }
        // The version header is sent on every request, with or without a token or fingerprint.
        dict["X-App-Version"] = Version.HeaderValue;
        if (!string.IsNullOrEmpty(Device.DeviceModel))
            dict["X-Device-Model"] = Device.DeviceModel;
        // 必须显式设 UA:裸 .NET 默认 UA 会被运维端限流器按「无 UA」共享同一个桶;带应用 UA 才独立限流。
        dict["User-Agent"] = Version.UserAgent;
        return dict;
    }

    /// <summary>把端点的 scheme 换成 wss(流式转写走 WebSocket)。</summary>
    public static Uri WebSocketUri(Uri @base, string path, string? query = null)
    {
        var builder = new UriBuilder(@base)
        {
            Scheme = @base.Scheme == Uri.UriSchemeHttp ? "ws" : "wss",
            Path = path,
            Query = query ?? ""
        };
        // https 的默认端口是 443,wss 同理——去掉显式的 :443,让 URI 走默认端口。
        if (builder.Port == 443) builder.Port = -1;
        return builder.Uri;
    }

    public void Dispose()
    {
        // The clients are disposed before the handler they share.
        Api.Dispose();
        Streaming.Dispose();
        Transfer.Dispose();
        _handler.Dispose();
    }
}

/// <summary>运维服务调用错误:服务端 { "error": { "code", "message" } } 的强类型化。</summary>
/// <param name="kind">错误类别。</param>
/// <param name="status">HTTP 状态码(连接级错误为 0)。</param>
/// <param name="code">服务端错误码(如 TRIAL_DEVICE_USED)。</param>
/// <param name="serverMessage">服务端 message(可能为空)。</param>
/// <param name="reason">服务端 details.reason(如 FREE_PERIOD_ENDED)。</param>
public sealed class OpsException(
    OpsErrorKind kind, int status, string? code, string? serverMessage, string? reason)
    : Exception(serverMessage ?? (kind == OpsErrorKind.BadResponse ? "bad response" : $"HTTP {status}"))
{
    public OpsErrorKind Kind { get; } = kind;
    public int Status { get; } = status;
    public string? Code { get; } = code;
    public string? ServerMessage { get; } = serverMessage;
    public string? Reason { get; } = reason;

    /// <summary>响应不可解读(含无法解析为约定 JSON 形状)。</summary>
    public static OpsException BadResponse() => new(OpsErrorKind.BadResponse, 0, null, null, null);

    /// <summary>试用设备码已被其它设备认领。不可续试/更换。</summary>
    public bool IsTrialDeviceUsed => Code == "TRIAL_DEVICE_USED";

    /// <summary>试用账号/用户已用过一次。</summary>
    public bool IsTrialAlreadyUsed => Code == "TRIAL_ALREADY_USED";

    /// <summary>网关鉴权失效(JWT 过期/token 已删/401)。</summary>
    public bool IsUnauthorized => Status == 401;
    /// <summary>
    /// Any of three signals counts: status 429, code QUOTA_EXCEEDED, or a quota-like message, so a
    /// 403 whose message mentions quota still qualifies.
    /// </summary>
    public bool IsQuotaExceeded => Status == 429 || Code == "QUOTA_EXCEEDED" || IsQuotaText(ServerMessage);

    /// <summary>免费期结束。服务端 details.reason = FREE_PERIOD_ENDED。</summary>
    public bool IsFreePeriodEnded => Reason == "FREE_PERIOD_ENDED";

    /// <summary>账号在其它设备登录,本会话被顶号。服务端 DEVICE_PREEMPTED。</summary>
    public bool IsDevicePreempted => Code == "DEVICE_PREEMPTED";

    /// <summary>当前设备已被服务端禁用。服务端 DEVICE_REVOKED。</summary>
    public bool IsDeviceRevoked => Code == "DEVICE_REVOKED";
    /// <summary>
    /// 把运维服务错误归类成语音会话失败原因。
    /// </summary>
    public AsrFailure ToFailure()
    {
        // Order sets priority: a 401 carrying DEVICE_PREEMPTED maps to Preempted, and a 429 with
        // reason FREE_PERIOD_ENDED maps to FreePeriodEnded rather than QuotaExceeded.
        if (IsDevicePreempted)
            return AsrFailure.Preempted;
        if (IsUnauthorized)
            return AsrFailure.Unauthorized;
        if (IsFreePeriodEnded)
            return AsrFailure.FreePeriodEnded;
        if (IsQuotaExceeded)
            return AsrFailure.QuotaExceeded;
        return AsrFailure.Server;
    }

    /// <summary>从非 2xx 响应解读错误;响应体解不动时不带细节。</summary>
    public static OpsException FromResponse(int status, string body)
    {
        string? code = null;
        string? message = null;
        string? reason = null;
        // A blank body leaves code, message and reason null, so the exception message falls back
        // to "HTTP {status}".
        if (!string.IsNullOrWhiteSpace(body))
        {
            try
            {
                var error = System.Text.Json.Nodes.JsonNode.Parse(body)?["error"] as System.Text.Json.Nodes.JsonObject;
                // When "error" is missing or is not an object, the details stay null just as for
                // an empty body.
                if (error is not null)
                {
                    code = AsString(error["code"]);
                    message = AsString(error["message"]);
                    reason = AsString(error["details"]?["reason"]);
                }
            }
            catch (System.Text.Json.JsonException)
            {
                // 解不动就按无细节处理
            }
        }

        // Only the two trial codes give TrialConflict; every other non-2xx response, with or
        // without a code, is Rejected.
        var kind = code == "TRIAL_DEVICE_USED" || code == "TRIAL_ALREADY_USED"
            ? OpsErrorKind.TrialConflict
            : OpsErrorKind.Rejected;
        return new OpsException(kind, status, code, message, reason);
    }

    /// <summary>message 含额度/用尽/用完、quota 或 rate_limit 时视为限流文案。</summary>
    public static bool IsQuotaText(string? text)
    {
        if (string.IsNullOrEmpty(text)) return false;
        // The Chinese keywords are matched ordinally as written, while "quota" and "rate_limit"
        // ignore ASCII case.
        if (text.Contains("额度") || text.Contains("用尽") || text.Contains("用完"))
            return true;
        return text.Contains("quota", StringComparison.OrdinalIgnoreCase)
               || text.Contains("rate_limit", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Only JSON string values come through: a numeric code or an object yields null.
    /// </summary>
    private static string? AsString(System.Text.Json.Nodes.JsonNode? node) =>
        node is System.Text.Json.Nodes.JsonValue v && v.TryGetValue<string>(out var s) ? s : null;
}
