// A stand-in for the vendor's ops backend: the device link and ASR WebSockets and the refine SSE stream.
// It recognises no speech and runs no language model: the transcript is computed from the audio received
// (its duration), the refined text from the request (the raw text tidied, or marked with the target language).
using System.Globalization;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace OpsServer;

internal static partial class Streams
{
    private const int BytesPerSecond = 32000;            // 16 kHz mono s16le
    private const int PartialEveryBytes = BytesPerSecond / 2;

    public static void Map(WebApplication app, RouteGroupBuilder api, OpsState state)
    {
        // Cast to Delegate: a RequestDelegate would drop the returned result.
        app.Map("/v1/devices/link", (Delegate)((HttpContext ctx) => LinkAsync(ctx, state)));
        app.Map("/v1/asr/stream", (Delegate)((HttpContext ctx) => AsrAsync(ctx, state)));
        api.MapPost("/refine/stream", (Delegate)((HttpContext ctx) => RefineAsync(ctx, state)));
    }

    /// <summary>Tells the account's open device links matching <paramref name="which"/> that something is there.</summary>
    public static async Task SignalAsync(OpsState state, Account a, Func<string, bool> which, string type)
    {
        List<WsPeer> peers;
        lock (state.Gate) peers = a.Links.Where(l => which(l.DeviceId)).ToList();
        foreach (var p in peers) await p.SendAsync($$"""{"type":"{{type}}"}""");
    }

    private static async Task<IResult> LinkAsync(HttpContext ctx, OpsState state)
    {
        if (!ctx.WebSockets.IsWebSocketRequest) return OpsServerApp.Err(400, "WEBSOCKET_REQUIRED", "Connect with a WebSocket.");
        var deviceId = ctx.Request.Query["deviceId"].ToString();
        Account? a;
        bool revoked;
        lock (state.Gate)
        {
            a = state.ByToken(OpsServerApp.Bearer(ctx));
            revoked = a is not null && OpsServerApp.IsRevoked(a, ctx, deviceId);
        }
        if (a is null) return OpsServerApp.Err(401, "UNAUTHORIZED", "Please sign in again.");
        if (revoked) return OpsServerApp.Err(403, "DEVICE_REVOKED", "This device was removed from the account.");
        if (deviceId.Length == 0) return OpsServerApp.Err(400, "INVALID_DEVICE", "deviceId is required.");

        using var ws = await ctx.WebSockets.AcceptWebSocketAsync();
        var peer = new WsPeer(ws, deviceId);
        lock (state.Gate) a.Links.Add(peer);
        try
        {
            while (await ReceiveAsync(ws, ctx.RequestAborted) is { } msg)
            {
                if (msg.Type != WebSocketMessageType.Text) continue;
                var type = OpsState.Str(Parse(msg.Data), "type");
                lock (state.Gate)
                    if (a.Devices.FirstOrDefault(d => d.Id == deviceId) is { } d) d.LastSeen = DateTimeOffset.UtcNow;
                if (type == "hello") await peer.SendAsync("""{"type":"ready"}""");
                else if (type == "ping") await peer.SendAsync("""{"type":"pong"}""");
            }
            await CloseAsync(ws);
        }
        catch (Exception e) when (e is WebSocketException or OperationCanceledException) { }
        finally
        {
            lock (state.Gate) a.Links.Remove(peer);
        }
        return Results.Empty;
    }

    /// <summary>ASR relay (start → started, binary PCM → partial, finish → final + finished). A newer session of
    /// the same account preempts the older one; an exhausted quota refuses the start.</summary>
    private static async Task<IResult> AsrAsync(HttpContext ctx, OpsState state)
    {
        if (!ctx.WebSockets.IsWebSocketRequest) return OpsServerApp.Err(400, "WEBSOCKET_REQUIRED", "Connect with a WebSocket.");
        Account? a;
        lock (state.Gate) a = state.ByToken(OpsServerApp.Bearer(ctx));
        using var ws = await ctx.WebSockets.AcceptWebSocketAsync();
        var peer = new WsPeer(ws, OpsServerApp.Fingerprint(ctx) ?? "");
        long bytes = 0, partialAt = 0;
        bool started = false;
        try
        {
            while (await ReceiveAsync(ws, ctx.RequestAborted) is { } msg)
            {
                if (peer.Preempted) break;
                if (msg.Type == WebSocketMessageType.Binary)
                {
                    if (!started) continue;
                    bytes += msg.Data.Length;
                    if (bytes - partialAt >= PartialEveryBytes)
                    {
                        partialAt = bytes;
                        await peer.SendAsync(Event("partial", Transcript(bytes)));
                    }
                    continue;
                }
                var action = OpsState.Str(Parse(msg.Data), "action");
                if (action == "start" && !started)
                {
                    if (a is null) { await peer.SendAsync(Error("UNAUTHORIZED", "Please sign in again.")); break; }
                    WsPeer? older = null;
                    bool exhausted;
                    lock (state.Gate)
                    {
                        OpsState.Roll(a);
                        exhausted = a.RemainingChars <= 0;
                        if (!exhausted) { older = a.Asr; a.Asr = peer; }
                    }
                    if (exhausted) { await peer.SendAsync(Error("QUOTA_EXCEEDED", "quota exceeded")); break; }
                    if (older is not null)
                    {
                        older.Preempted = true;
                        await older.SendAsync(Error("DEVICE_PREEMPTED", "Dictation started on another device."));
                    }
                    started = true;
                    await peer.SendAsync("""{"event":"started"}""");
                }
                else if (action == "finish" && started)
                {
                    lock (state.Gate) if (a!.Asr == peer) a.Asr = null;
                    if (bytes > 0) await peer.SendAsync(Event("final", Transcript(bytes)));
                    await peer.SendAsync("""{"event":"finished"}""");
                }
            }
            await CloseAsync(ws);
        }
        catch (Exception e) when (e is WebSocketException or OperationCanceledException) { }
        finally
        {
            if (a is not null) lock (state.Gate) if (a.Asr == peer) a.Asr = null;
        }
        return Results.Empty;
    }

    private static string Transcript(long bytes) =>
        string.Create(CultureInfo.InvariantCulture, $"{bytes / (double)BytesPerSecond:0.0} seconds of audio");

    private static string Event(string name, string text) => JsonSerializer.Serialize(new { @event = name, text });

    private static string Error(string code, string message) => JsonSerializer.Serialize(new { @event = "error", code, message });

    /// <summary>Refine over SSE: a few delta chunks, then finalText, then [DONE].</summary>
    private static async Task<IResult> RefineAsync(HttpContext ctx, OpsState state)
    {
        JsonObject? body;
        try { body = await JsonNode.ParseAsync(ctx.Request.Body, cancellationToken: ctx.RequestAborted) as JsonObject; }
        catch (JsonException) { body = null; }
        var raw = OpsState.Str(body, "rawText")?.Trim();
        if (string.IsNullOrEmpty(raw)) return OpsServerApp.Err(400, "EMPTY_TEXT", "rawText is empty.");
        var a = OpsServerApp.Acc(ctx);
        bool exhausted;
        lock (state.Gate)
        {
            OpsState.Roll(a);
            exhausted = a.RemainingChars <= 0;
        }
        if (exhausted)
        {
            ctx.Response.Headers.RetryAfter = "3600";
            return OpsServerApp.Err(429, "QUOTA_EXCEEDED", "quota exceeded");
        }

        var text = Tidy(raw);
        if (OpsState.Str(body, "task") == "translate")
            text = $"[{OpsState.Str(body, "targetLang") ?? "en"}] {text}";
        ctx.Response.ContentType = "text/event-stream";
        ctx.Response.Headers.CacheControl = "no-cache";
        foreach (var chunk in Chunks(text, 3))
            await DataAsync(ctx, JsonSerializer.Serialize(new { choices = new[] { new { delta = new { content = chunk } } } }));
        await DataAsync(ctx, JsonSerializer.Serialize(new { finalText = text }));
        await DataAsync(ctx, "[DONE]");
        return Results.Empty;
    }

    /// <summary>Collapses whitespace, drops spaces before punctuation, capitalises the first letter and ends the
    /// sentence.</summary>
    internal static string Tidy(string raw)
    {
        var t = SpaceBeforePunctuation().Replace(Whitespace().Replace(raw, " ").Trim(), "$1");
        t = char.ToUpperInvariant(t[0]) + t[1..];
        if (!".!?。！？…".Contains(t[^1])) t += t[^1] >= '\u2E80' ? "。" : ".";
        return t;
    }

    private static IEnumerable<string> Chunks(string s, int parts)
    {
        var elements = new List<string>();
        var e = StringInfo.GetTextElementEnumerator(s);
        while (e.MoveNext()) elements.Add(e.GetTextElement());
        var size = Math.Max(1, (elements.Count + parts - 1) / parts);
        for (var i = 0; i < elements.Count; i += size) yield return string.Concat(elements.Skip(i).Take(size));
    }

    private static async Task DataAsync(HttpContext ctx, string payload)
    {
        await ctx.Response.WriteAsync("data: " + payload + "\n\n", ctx.RequestAborted);
        await ctx.Response.Body.FlushAsync(ctx.RequestAborted);
    }

    private static async Task<(WebSocketMessageType Type, byte[] Data)?> ReceiveAsync(WebSocket ws, CancellationToken ct)
    {
        var buffer = new byte[16384];
        using var message = new MemoryStream();
        while (true)
        {
            var r = await ws.ReceiveAsync(buffer, ct);
            if (r.MessageType == WebSocketMessageType.Close) return null;
            message.Write(buffer, 0, r.Count);
            if (r.EndOfMessage) return (r.MessageType, message.ToArray());
        }
    }

    private static async Task CloseAsync(WebSocket ws)
    {
        try { await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None); }
        catch (Exception e) when (e is WebSocketException or ObjectDisposedException or InvalidOperationException) { }
    }

    private static JsonObject? Parse(byte[] data)
    {
        try { return JsonNode.Parse(Encoding.UTF8.GetString(data)) as JsonObject; }
        catch (JsonException) { return null; }
    }

    [GeneratedRegex(@"\s+")]
    private static partial Regex Whitespace();

    [GeneratedRegex(@"\s+([,.!?;:，。！？；：])")]
    private static partial Regex SpaceBeforePunctuation();
}
