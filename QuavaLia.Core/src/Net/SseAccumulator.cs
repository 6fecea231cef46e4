/*
 * Builds refined text from server-sent-event lines fed one at a time by the client. Feed reads
 * each "data:" line, appends the first choice's delta content, records any finalText, and after
 * [DONE] ignores every later line. Result prefers finalText over the appended deltas and trims
 * both.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace QuavaLia.Core.Net;

/// <summary>
/// SSE 精修流顺序型状态机：
/// <c>data: {"choices":[{"delta":{"content":""}}]}</c> 逐条增量拼接；<c>data: [DONE]</c>（"data:" 与载荷之间
/// 空格可有可无）终止；<c>data: {"finalText":"..."}</c> 为交付内容（<c>Result</c> 优先于拼接增量）。
/// 流中断（无 <c>[DONE]</c>）降级用已拼接增量。
/// 纯本地处理。
/// </summary>
public sealed class SseAccumulator
{
    private readonly StringBuilder _full = new();

    /// <summary>已累计的增量文本（实时预览用）。</summary>
    public string Full => _full.ToString();

    /// <summary>交付内容（<c>Result</c> 优先取它）。</summary>
    public string? FinalText { get; private set; }

    public bool IsDone { get; private set; }

    /// <summary>终态文本：交付内容优先，否则取增量（修剪空白；可能为空 = 成功但无内容）。</summary>
    public string Result => (FinalText ?? Full).Trim();

    /// <summary>处理一行 SSE；有增量返回 true。</summary>
    public bool Feed(string line)
    {
        // Lines without the prefix, such as event:, id:, comments and blanks, are skipped.
        if (IsDone || !line.StartsWith("data:", StringComparison.Ordinal)) return false;
        // Trim makes "data: [DONE]" and "data:[DONE]" match alike.
        var payload = line[5..].Trim();
        if (payload == "[DONE]") { IsDone = true; return false; }
        JsonObject? obj;
        // Malformed JSON or a non-object payload such as an array is dropped without ending the
        // stream.
        try { obj = JsonNode.Parse(payload) as JsonObject; }
        catch (JsonException) { return false; }
        if (obj is null) return false;
        var changed = false;
        // Only choices[0] is read; null or non-string content fails TryGetValue and appends
        // nothing.
        if (obj["choices"] is JsonArray { Count: > 0 } choices &&
            choices[0]?["delta"]?["content"] is JsonValue dv &&
            dv.TryGetValue<string>(out var delta))
        {
            _full.Append(delta);
            changed = true;
        }
        // A later finalText replaces an earlier one, and setting it does not return true, so
        // onDelta is not fired for it.
        if (obj["finalText"] is JsonValue fv && fv.TryGetValue<string>(out var final))
            FinalText = final;
        return changed;
    }
}
