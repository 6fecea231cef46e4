// A stand-in for the vendor's ops backend: the app and its REST routes.
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Http.Features;

namespace OpsServer;

public static class OpsServerApp
{
    internal const long TransferMaxBytes = 52428800L;

    /// <summary>Builds the stand-in. Tests pass <c>--urls http://127.0.0.1:0</c>, start it, read the bound
    /// address from <c>app.Urls</c> and the state from <c>app.Services.GetRequiredService&lt;OpsState&gt;()</c>.</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        builder.Services.AddSingleton<OpsState>();
        builder.Services.ConfigureHttpJsonOptions(o =>
            o.SerializerOptions.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull);

        var app = builder.Build();
        var state = app.Services.GetRequiredService<OpsState>();
        app.UseWebSockets(new WebSocketOptions { KeepAliveInterval = TimeSpan.FromSeconds(30) });
        MapAuth(app, state);

        var api = app.MapGroup("/v1").AddEndpointFilter(async (ic, next) =>
        {
            var ctx = ic.HttpContext;
            Account? acc;
            lock (state.Gate)
            {
                acc = state.ByToken(Bearer(ctx));
                if (acc is not null && IsRevoked(acc, ctx, ctx.Request.Query["deviceId"])) return Revoked();
            }
            if (acc is null) return Err(401, "UNAUTHORIZED", "Please sign in again.");
            ctx.Items[typeof(Account)] = acc;
            return await next(ic);
        });
        MapAccount(api, state);
        MapDevices(api, state);
        MapSync(api, state);
        Streams.Map(app, api, state);
        return app;
    }

    private static void MapAuth(WebApplication app, OpsState state)
    {
        app.MapPost("/v1/auth/email/send-code", (SendCodeReq body) =>
        {
            var email = body.Email?.Trim() ?? "";
            if (!email.Contains('@')) return Err(400, "INVALID_EMAIL", "Please enter a valid e-mail address.");
            string code;
            lock (state.Gate) code = state.SendCode(email);
            // Stand-in for the mail: the code goes to the console.
            Console.WriteLine($"[ops] sign-in code for {email}: {code}");
            return Results.Json(new { ok = true });
        });

        app.MapPost("/v1/auth/email/verify", (VerifyReq body, HttpContext ctx) =>
        {
            var email = body.Email?.Trim() ?? "";
            lock (state.Gate)
            {
                if (!state.TakeCode(email, body.Code?.Trim() ?? ""))
                    return Err(400, "INVALID_CODE", "The code is wrong or has expired.");
                var a = state.AccountFor(email);
                if (Fingerprint(ctx) is { } fp) a.Revoked.Remove(fp); // signing in again re-admits a removed device
                var referral = string.IsNullOrWhiteSpace(body.InviteCode) ? null : state.Bind(a, body.InviteCode);
                return Results.Json(new
                {
                    ok = true, accessToken = state.MintToken(a), user = OpsState.User(a),
                    entitlement = OpsState.Entitlement(), usage = OpsState.Usage(a), emailBound = true, referral,
                });
            }
        });

        app.MapPost("/v1/auth/refresh", (HttpContext ctx) =>
        {
            lock (state.Gate)
            {
                // Old tokens stay valid: a refresh racing other requests must not sign the user out.
                return state.Refresh(Bearer(ctx)) is { } token
                    ? Results.Json(new { accessToken = token })
                    : Err(401, "UNAUTHORIZED", "Please sign in again.");
            }
        });

        app.MapGet("/v1/referrals/lookup", (string? code) =>
        {
            lock (state.Gate)
                return state.ByReferralCode(code ?? "") is { } inviter
                    ? Results.Json(new { valid = true, inviterName = inviter.Nickname })
                    : Results.Json(new { valid = false });
        });
    }

    private static void MapAccount(RouteGroupBuilder api, OpsState state)
    {
        api.MapGet("/me", (HttpContext ctx) =>
        {
            var a = Acc(ctx);
            lock (state.Gate)
                return Results.Json(new
                {
                    user = OpsState.User(a), entitlement = OpsState.Entitlement(), usage = OpsState.Usage(a), emailBound = true,
                });
        });

        api.MapGet("/quota", (HttpContext ctx) =>
        {
            lock (state.Gate) return Results.Json(OpsState.Quota(Acc(ctx)));
        });

        api.MapPost("/asr/report", (AsrReportReq body, HttpContext ctx) =>
        {
            if (body.CharCount <= 0) return Err(400, "INVALID_COUNT", "charCount must be positive.");
            lock (state.Gate)
            {
                var a = Acc(ctx);
                state.Report(a, body.DurationSec, body.CharCount);
                return Results.Json(new { ok = true, remainingChars = a.RemainingChars });
            }
        });

        // Billing stand-in: no cards, and every redemption is refused.
        api.MapGet("/cards", () => Results.Json(new { cards = Array.Empty<object>() }));
        api.MapPost("/cards/redeem", (RedeemReq _) =>
            Err(400, "CARD_INVALID", "This gift card code is invalid or has already been used."));
        api.MapPost("/cards/{id}/activate", (string id) => Err(404, "CARD_NOT_FOUND", "Gift card not found."));
        api.MapDelete("/cards/{id}", (string id) => Err(404, "CARD_NOT_FOUND", "Gift card not found."));

        api.MapGet("/referrals/me", (HttpContext ctx) =>
        {
            lock (state.Gate) return Results.Json(OpsState.Overview(Acc(ctx)));
        });

        api.MapPost("/referrals/bind", (CodeReq body, HttpContext ctx) =>
        {
            lock (state.Gate) return Results.Json(state.Bind(Acc(ctx), body.Code ?? ""));
        });

        api.MapPost("/referrals/seen", (SeenReq body, HttpContext ctx) =>
        {
            lock (state.Gate) Acc(ctx).Unseen.RemoveAll(u => body.Ids?.Contains(u.Id) == true);
            return Results.Json(new { ok = true });
        });

        api.MapPost("/feedback", (FeedbackReq body, HttpContext ctx) =>
        {
            if (string.IsNullOrWhiteSpace(body.Content)) return Err(400, "INVALID_CONTENT", "Feedback is empty.");
            lock (state.Gate)
            {
                var id = state.NextId("fb_");
                state.AddFeedback(new FeedbackEntry(id, Acc(ctx).Email, body.Category ?? "other", body.Content,
                    body.Contact, body.AppVersion, body.Platform));
                return Results.Json(new { id });
            }
        });
    }

    private static void MapDevices(RouteGroupBuilder api, OpsState state)
    {
        api.MapPost("/devices/register", (RegisterReq body, HttpContext ctx) =>
        {
            var name = body.Name?.Trim() ?? "";
            if (string.IsNullOrEmpty(body.DeviceId)) return Err(400, "INVALID_DEVICE", "deviceId is required.");
            if (name.Length is 0 or > 64) return Err(400, "INVALID_NAME", "Device names are 1 to 64 characters.");
            lock (state.Gate)
            {
                var a = Acc(ctx);
                if (a.Revoked.Contains(body.DeviceId)) return Revoked();
                var d = a.Devices.FirstOrDefault(x => x.Id == body.DeviceId);
                if (d is null)
                    a.Devices.Add(d = new Device { Id = body.DeviceId, Platform = body.Platform ?? "windows", Name = name });
                d.DirectTransfer = body.Capabilities?.DirectTransfer == true;
                d.LastSeen = DateTimeOffset.UtcNow;
                return Results.Json(OpsState.DeviceList(a));
            }
        });

        api.MapPost("/devices/heartbeat", (DeviceIdReq body, HttpContext ctx) =>
        {
            lock (state.Gate)
            {
                var a = Acc(ctx);
                if (a.Revoked.Contains(body.DeviceId ?? "")) return Revoked();
                if (a.Devices.FirstOrDefault(x => x.Id == body.DeviceId) is not { } d) return NoDevice();
                d.LastSeen = DateTimeOffset.UtcNow;
                return Results.Json(OpsState.DeviceList(a));
            }
        });

        api.MapGet("/devices", (HttpContext ctx) =>
        {
            lock (state.Gate) return Results.Json(OpsState.DeviceList(Acc(ctx)));
        });

        api.MapPost("/devices/{deviceId}/rename", (string deviceId, NameReq body, HttpContext ctx) =>
        {
            var name = body.Name?.Trim() ?? "";
            if (name.Length is 0 or > 64) return Err(400, "INVALID_NAME", "Device names are 1 to 64 characters.");
            lock (state.Gate)
            {
                var a = Acc(ctx);
                if (a.Devices.FirstOrDefault(x => x.Id == deviceId) is not { } d) return NoDevice();
                d.Name = name;
                return Results.Json(OpsState.DeviceList(a));
            }
        });

        api.MapDelete("/devices/{deviceId}", (string deviceId, HttpContext ctx) =>
        {
            List<WsPeer> links;
            IResult result;
            lock (state.Gate)
            {
                var a = Acc(ctx);
                if (a.Devices.RemoveAll(x => x.Id == deviceId) == 0) return NoDevice();
                a.Revoked.Add(deviceId);
                links = a.Links.Where(l => l.DeviceId == deviceId).ToList();
                result = Results.Json(OpsState.DeviceList(a));
            }
            foreach (var l in links) l.Socket.Abort();
            return result;
        });
    }

    private static void MapSync(RouteGroupBuilder api, OpsState state)
    {
        api.MapPost("/clipboard", (ClipboardReq body, HttpContext ctx) =>
        {
            if (string.IsNullOrEmpty(body.DeviceId) || string.IsNullOrEmpty(body.Content))
                return Err(400, "INVALID_CLIPBOARD", "deviceId and content are required.");
            Account a;
            lock (state.Gate)
            {
                a = Acc(ctx);
                if (a.Revoked.Contains(body.DeviceId)) return Revoked();
                a.Clipboard = (body.Content, body.DeviceId, state.Stamp());
            }
            _ = Streams.SignalAsync(state, a, id => id != body.DeviceId, "clipboard");
            return Results.Json(new { ok = true });
        });

        api.MapGet("/clipboard", (string? deviceId, HttpContext ctx) =>
        {
            lock (state.Gate)
            {
                // Never echoed back to the device that put it.
                return Acc(ctx).Clipboard is { } c && c.FromDeviceId != deviceId
                    ? Results.Json(new { item = new { content = c.Content, fromDeviceId = c.FromDeviceId, createdAt = c.CreatedAt } })
                    : Results.Json(new { });
            }
        });

        api.MapPost("/transfers", async (HttpContext ctx) =>
        {
            var h = ctx.Request.Headers;
            string from = h["deviceId"].ToString(), to = h["toDeviceId"].ToString();
            var filename = Uri.UnescapeDataString(h["filename"].ToString());
            if (from.Length == 0 || to.Length == 0 || filename.Length == 0)
                return Err(400, "INVALID_TRANSFER", "deviceId, toDeviceId and filename are required.");
            if (!long.TryParse(h["size"], NumberStyles.None, CultureInfo.InvariantCulture, out var size) || size > TransferMaxBytes)
                return Err(413, "TOO_LARGE", "Files over 50 MB cannot go through the cloud.");
            var a = Acc(ctx);
            lock (state.Gate)
            {
                if (a.Revoked.Contains(from)) return Revoked();
                if (a.Devices.All(d => d.Id != to)) return NoDevice();
            }
            ctx.Features.Get<IHttpMaxRequestBodySizeFeature>()!.MaxRequestBodySize = TransferMaxBytes;
            using var buffer = new MemoryStream();
            await ctx.Request.Body.CopyToAsync(buffer, ctx.RequestAborted);
            if (buffer.Length != size) return Err(400, "SIZE_MISMATCH", "The body does not match the size header.");
            string id;
            lock (state.Gate)
            {
                id = state.NextId("t_");
                var mime = h["mime"].ToString();
                state.Transfers.Add(new Transfer
                {
                    Id = id, Account = a, FromDeviceId = from, ToDeviceId = to, Filename = filename,
                    Mime = mime.Length > 0 ? mime : "application/octet-stream", Content = buffer.ToArray(),
                });
            }
            _ = Streams.SignalAsync(state, a, d => d == to, "transfer");
            return Results.Json(new { id });
        });

        api.MapGet("/transfers", (string? deviceId, HttpContext ctx) =>
        {
            if (string.IsNullOrEmpty(deviceId)) return Err(400, "INVALID_DEVICE", "deviceId is required.");
            lock (state.Gate)
            {
                var a = Acc(ctx);
                var items = state.Transfers.Where(t => t.Account == a && t.ToDeviceId == deviceId && !t.Delivered)
                    .Select(t => new { id = t.Id, fromDeviceId = t.FromDeviceId, filename = t.Filename, size = t.Content.LongLength })
                    .ToList();
                return Results.Json(new { items });
            }
        });

        api.MapGet("/transfers/{id}/content", async (string id, string? deviceId, HttpContext ctx) =>
        {
            Transfer? t;
            lock (state.Gate)
                t = state.Transfers.FirstOrDefault(x => x.Id == id && x.Account == Acc(ctx) && x.ToDeviceId == deviceId && !x.Delivered);
            if (t is null) return Err(404, "TRANSFER_NOT_FOUND", "This file is no longer available.");
            ctx.Response.ContentType = t.Mime;
            ctx.Response.ContentLength = t.Content.LongLength;
            await ctx.Response.Body.WriteAsync(t.Content, ctx.RequestAborted);
            // Downloaded once: it leaves the list and its bytes go.
            lock (state.Gate)
            {
                t.Delivered = true;
                t.Content = [];
                state.Transfers.Remove(t);
            }
            return Results.Empty;
        });

        api.MapPost("/transfers/lan-ticket", (LanTicketReq body, HttpContext ctx) =>
        {
            if (string.IsNullOrEmpty(body.DeviceId) || string.IsNullOrEmpty(body.ToDeviceId))
                return Err(400, "INVALID_DEVICE", "deviceId and toDeviceId are required.");
            lock (state.Gate)
            {
                var a = Acc(ctx);
                if (a.Revoked.Contains(body.DeviceId)) return Revoked();
                if (a.Devices.All(d => d.Id != body.ToDeviceId)) return NoDevice();
                var expires = DateTimeOffset.UtcNow + OpsState.TicketTtl;
                var ticket = OpsState.RandomHex(16);
                foreach (var old in state.Tickets.Where(kv => kv.Value.Expires < DateTimeOffset.UtcNow).Select(kv => kv.Key).ToList())
                    state.Tickets.Remove(old);
                state.Tickets[ticket] = new LanTicket(a, body.DeviceId, body.ToDeviceId, expires);
                return Results.Json(new { ticket, expiresAt = expires.ToUnixTimeMilliseconds() });
            }
        });

        api.MapPost("/transfers/lan-ticket/verify", (LanVerifyReq body, HttpContext ctx) =>
        {
            lock (state.Gate)
            {
                var a = Acc(ctx);
                // Single use: a ticket is gone after its first verification, valid or not.
                if (body.Ticket is null || !state.Tickets.Remove(body.Ticket, out var t) || t.Account != a
                    || t.ToDeviceId != body.DeviceId || t.Expires < DateTimeOffset.UtcNow)
                    return Err(403, "TICKET_INVALID", "The transfer ticket is invalid or has expired.");
                return Results.Json(new
                {
                    ok = true, fromDeviceId = t.FromDeviceId, nonce = OpsState.RandomHex(16),
                    expiresAt = t.Expires.ToUnixTimeMilliseconds(),
                });
            }
        });

        api.MapGet("/profile", (HttpContext ctx) =>
        {
            lock (state.Gate)
            {
                var a = Acc(ctx);
                var doc = new JsonObject { ["data"] = a.Profile.DeepClone() };
                if (a.ProfileUpdatedAt is { } at) doc["updatedAt"] = at;
                return Results.Json(doc);
            }
        });

        api.MapPost("/profile", async (HttpContext ctx) =>
        {
            JsonObject? data;
            try { data = (await JsonNode.ParseAsync(ctx.Request.Body, cancellationToken: ctx.RequestAborted))?["data"] as JsonObject; }
            catch (System.Text.Json.JsonException) { data = null; }
            if (data is null) return Err(400, "INVALID_PROFILE", "The body must be {\"data\":{...}}.");
            lock (state.Gate)
            {
                var a = Acc(ctx);
                state.MergeProfile(a, data);
                return Results.Json(new JsonObject { ["data"] = a.Profile.DeepClone(), ["updatedAt"] = a.ProfileUpdatedAt });
            }
        });
    }

    // ── Helpers ─────────────────────────────────────────────────────────────

    internal static IResult Err(int status, string code, string message, string? reason = null) =>
        Results.Json(new { error = new { code, message, details = reason is null ? null : new { reason } } }, statusCode: status);

    private static IResult Revoked() => Err(403, "DEVICE_REVOKED", "This device was removed from the account.");

    private static IResult NoDevice() => Err(404, "DEVICE_NOT_FOUND", "No such device on this account.");

    internal static Account Acc(HttpContext ctx) => (Account)ctx.Items[typeof(Account)]!;

    internal static string? Bearer(HttpContext ctx)
    {
        var h = ctx.Request.Headers.Authorization.ToString();
        return h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? h[7..].Trim() : null;
    }

    internal static string? Fingerprint(HttpContext ctx) =>
        ctx.Request.Headers["X-Device-Fingerprint"].ToString() is { Length: > 0 } fp ? fp : null;

    /// <summary>A call from, or on behalf of, a device removed from the account. Caller holds the lock.</summary>
    internal static bool IsRevoked(Account a, HttpContext ctx, string? deviceId) =>
        (Fingerprint(ctx) is { } fp && a.Revoked.Contains(fp)) || (deviceId is { Length: > 0 } && a.Revoked.Contains(deviceId));

    internal sealed record SendCodeReq(string? Email, string? Purpose);
    internal sealed record VerifyReq(string? Email, string? Code, string? Purpose, string? InviteCode);
    internal sealed record AsrReportReq(int DurationSec, int CharCount);
    internal sealed record RedeemReq(string? Code);
    internal sealed record CodeReq(string? Code);
    internal sealed record SeenReq(string[]? Ids);
    internal sealed record FeedbackReq(string? Category, string? Content, string? Contact, string? AppVersion, string? Platform);
    internal sealed record CapabilitiesReq(bool DirectTransfer);
    internal sealed record RegisterReq(string? DeviceId, string? Platform, string? Name, CapabilitiesReq? Capabilities);
    internal sealed record DeviceIdReq(string? DeviceId);
    internal sealed record NameReq(string? Name);
    internal sealed record ClipboardReq(string? DeviceId, string? Content);
    internal sealed record LanTicketReq(string? DeviceId, string? ToDeviceId);
    internal sealed record LanVerifyReq(string? DeviceId, string? Ticket);
}
