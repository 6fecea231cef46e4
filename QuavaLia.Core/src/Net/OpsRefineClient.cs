/*
 * Sends a text-refinement request as a streamed POST and returns the refined text; a separate
 * helper retries any async operation. RefineAsync refreshes the bearer token, runs one attempt,
 * and only on an Unauthorized result asks for a healed token and tries once more. Each attempt
 * builds the JSON body with BuildBody, reads the response line by line into an SseAccumulator,
 * reports the growing text through onDelta, and turns exceptions into failure results through
 * Classify instead of throwing. RetryPolicy.RunAsync repeats a caller's operation up to three more
 * times with doubling delays while IsTransient accepts the exception.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using QuavaLia.Core.Abstractions;

namespace QuavaLia.Core.Net;

/// <summary>
/// 文字精修客户端：POST 精修流端点，按 SSE 逐行解析（见 <see cref="SseAccumulator"/>）。
/// 请求字段（缺省字段不上送）：rawText / task / style / targetLang / sceneMode /
/// appBundle / dictionaryHints / contextBefore·contextAfter / selectedText / stream / clientVersion。
/// 端内变长的上下文由调用方装配后经 <see cref="RefineRequest"/> 透传上来，这里只管 HTTP/SSE + 错误分类。
/// 令牌策略：EnsureFresh → 401 时自愈刷新，拿到新令牌则重试一次。
/// </summary>
public sealed class OpsRefineClient : IRefineService
{
    private readonly OpsHttp _http;
    private readonly Func<string> _token;
    /// <summary>
    /// The budget applies to each single attempt, including the whole stream read, so a healed
    /// retry gets a fresh 60 seconds.
    /// </summary>
    internal TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);

    /// <summary>dictionaryHints 条数上限。</summary>
    public const int MaxDictionaryHints = 80;

    public OpsRefineClient(OpsHttp http, Func<string> token)
    {
        _http = http;
        _token = token;
    }

    /// <summary>先确保令牌新鲜；401 时自愈刷新，令牌有变则重试一次。</summary>
    public async Task<RefineResult> RefineAsync(RefineRequest request, Action<string> onDelta,
        CancellationToken ct = default)
    {
        await _http.Auth.EnsureFreshAsync(_token(), ct).ConfigureAwait(false);
        // The delegate is read again after the refresh rather than reusing the value passed in, so
        // the request uses whatever the delegate returns now.
        var token = _token();
        // A missing token ends the call as Unauthorized without any network request.
        if (string.IsNullOrEmpty(token)) return new RefineResult("", AsrFailure.Unauthorized, null);
        var result = await RefineOnceAsync(request, onDelta, token, ct).ConfigureAwait(false);
        // Success and every other failure return as they are; only Unauthorized leads to the heal
        // path.
        if (result.Failure != AsrFailure.Unauthorized) return result;
        // WaitAsync lets the caller stop waiting even though HealAsync gets no token; cancelling
        // here throws out of RefineAsync instead of returning a result.
        var healed = await _http.Auth.HealAsync(token).WaitAsync(ct).ConfigureAwait(false);
        // The same token would get the same 401, so the first result is returned; the retry below
        // happens at most once.
        if (string.IsNullOrEmpty(healed) || healed == token) return result;
        return await RefineOnceAsync(request, onDelta, healed, ct).ConfigureAwait(false);
    }

    private async Task<RefineResult> RefineOnceAsync(RefineRequest request, Action<string> onDelta,
        string token, CancellationToken ct)
    {
        using var cts = new CancellationTokenSource(Timeout);
        // Either the timeout or the caller's token cancels the linked token, and both show up as
        // OperationCanceledException, which Classify maps to Timeout.
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, ct);
        HttpRequestMessage? req = null;
        HttpResponseMessage? resp = null;
        try
        {
            var uri = _http.Resolve(_http.Endpoints.RefineStream);
            req = _http.PinnedRequest(uri, HttpMethod.Post);
            req.Headers.Add("accept", "text/event-stream");
            req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            req.Content = new StringContent(BuildBody(request, _http.Version.HeaderValue).ToJsonString(),
                Encoding.UTF8, "application/json");
            // Completing at headers lets events be read as they arrive instead of after the whole
            // body is buffered.
            resp = await _http.Streaming.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, linked.Token)
                .ConfigureAwait(false);
            // A non-success status never reaches SSE parsing; the result carries the error code,
            // the Retry-After seconds and the raw status.
            if (!resp.IsSuccessStatusCode)
                return new RefineResult("", await _http.ErrorAsync(resp, linked.Token).ConfigureAwait(false), null,
                    _http.RetryAfterSecondsOf(resp)) { HttpStatus = (int)resp.StatusCode };            // Retry-After
            await using var stream = await resp.Content.ReadAsStreamAsync(linked.Token).ConfigureAwait(false);
            using var reader = new StreamReader(stream, Encoding.UTF8);
            var acc = new SseAccumulator();
            while (true)
            {
                var line = await reader.ReadLineAsync(linked.Token).ConfigureAwait(false);
                if (line is null) break;
                // onDelta receives the whole text so far, not the piece just added: deltas "Hel"
                // then "lo" give "Hel" then "Hello".
                if (acc.Feed(line)) onDelta?.Invoke(acc.Full);
            }
            // A stream that ends without [DONE] still counts as success with whatever text was
            // gathered.
            return new RefineResult(acc.Result, AsrFailure.None);
        }
        catch (Exception e)
        {
            return new RefineResult("", Classify(e));
        }
        finally
        {
            // Both messages are disposed on every path; resp stays null when SendAsync threw.
            req?.Dispose();
            resp?.Dispose();
        }
    }

    /// <summary>纯构造：请求体 JSON —— 端内变长上下文透传，缺省字段不上送；
    /// targetLang / sceneMode 非空时上送。</summary>
    internal static JsonObject BuildBody(RefineRequest r, string clientVersion)
    {
        // These fields are always sent; any task other than Translate is sent as "dictate".
        var body = new JsonObject
        {
            ["rawText"] = r.RawText,
            ["task"] = r.Task == RefineTask.Translate ? "translate" : "dictate",
            ["style"] = r.Style,
            ["stream"] = true,
            ["clientVersion"] = clientVersion,
        };
        // TargetLang and SceneMode are sent whenever non-null, even when empty, while the string
        // fields below also skip empty values.
        if (r.TargetLang != null) body["targetLang"] = r.TargetLang;
        if (r.SceneMode != null) body["sceneMode"] = r.SceneMode;
        if (!string.IsNullOrEmpty(r.AppBundle)) body["appBundle"] = r.AppBundle;
        // Only the first 80 hints are sent in their order, so 100 hints become 80.
        if (r.DictionaryHints.Count > 0)
            body["dictionaryHints"] = new JsonArray(r.DictionaryHints.Take(MaxDictionaryHints)
                .Select(h => (JsonNode?)h).ToArray());
        if (!string.IsNullOrEmpty(r.ContextBefore)) body["contextBefore"] = r.ContextBefore;
        if (!string.IsNullOrEmpty(r.ContextAfter)) body["contextAfter"] = r.ContextAfter;
        if (!string.IsNullOrEmpty(r.SelectedText)) body["selectedText"] = r.SelectedText;
        return body;
    }

    private static NetFault Classify(Exception e) => e switch
    {
        OperationCanceledException => NetFault.Timeout,
        HttpRequestException { HttpRequestError: HttpRequestError.NameResolutionError
            or HttpRequestError.ConnectionError } => NetFault.CannotReach,
        _ => NetFault.Other,
    };

    /// <summary>读取响应体；I/O 断开、传输错误或取消时返回空串。</summary>
    private static async Task<string> SafeReadAsync(HttpResponseMessage resp, CancellationToken ct)
    {
        try { return await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false); }
        catch (Exception e) when (e is IOException or HttpRequestException or OperationCanceledException) { return ""; }
    }
}

/// <summary>
/// 退避策略：delay = 0.3 * 2^attempt（0.3/0.6/1.2s），最多 3 次重试。
/// 可重试：超时 / 取消（调用方未取消时）/ OpsException 与 HttpRequestException 的 408、429、5xx /
/// 无状态码的 HttpRequestException（未知、DNS、连接、代理隧道、响应提前结束）/ SocketException / IOException，
/// 其余看内层异常。
/// </summary>
public static class RetryPolicy
{
    public const int MaxRetries = 3;
    public const double BaseDelaySeconds = 0.3;

    public static TimeSpan BackoffFor(int attempt) =>
        TimeSpan.FromSeconds(BaseDelaySeconds * Math.Pow(2, attempt));

    public static async Task<T> RunAsync<T>(
        Func<CancellationToken, Task<T>> body,
        CancellationToken ct = default,
        Func<TimeSpan, CancellationToken, Task>? delay = null)
    {
        delay ??= Task.Delay;
        // attempt counts failures so far: delays of 0.3, 0.6 and 1.2 seconds follow failures 0, 1
        // and 2, and a fourth failure propagates.
        var attempt = 0;
        while (true)
        {
            try { return await body(ct).ConfigureAwait(false); }
            catch (Exception e) when (attempt < MaxRetries && IsTransient(e, ct))
            {
                // Cancelling ct during the wait makes the default Task.Delay throw, ending the
                // loop.
                await delay(BackoffFor(attempt), ct).ConfigureAwait(false);
            }
            // Reached only after a caught failure, because success returns from inside the try.
            attempt++;
        }
    }

    public static bool IsTransient(Exception e, CancellationToken ct = default)
    {
        // Checked first so the caller's own cancellation is never retried; an
        // OperationCanceledException with ct untouched must come from another source, such as a
        // timeout.
        if (ct.IsCancellationRequested) return false; // 用户取消永不重试
        switch (e)
        {
            case OperationCanceledException:
                return true;
            case TimeoutException:
                return true;
            case OpsException ops:
                return IsTransientStatus(ops.Status);
            case HttpRequestException http:
                // When a status code is present it alone decides, by the same rule as
                // OpsException.
                if (http.StatusCode is { } status) return IsTransientStatus((int)status);
                return http.HttpRequestError is HttpRequestError.Unknown or HttpRequestError.NameResolutionError
                    or HttpRequestError.ConnectionError
                    or HttpRequestError.ProxyTunnelError or HttpRequestError.ResponseEnded;
            case System.Net.Sockets.SocketException:
            case IOException:
                return true;
            default:
                // Wrappers are unwrapped recursively, so an exception whose inner exception is an
                // IOException counts as transient.
                return e.InnerException is not null && IsTransient(e.InnerException, ct);
        }
    }

    /// <summary>408 / 429 / 5xx 为退避重试。</summary>
    public static bool IsTransientStatus(int status) => status switch
    {
        408 or 429 => true,
        >= 500 and < 600 => true,
        _ => false,
    };
}
