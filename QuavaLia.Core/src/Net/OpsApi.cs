/*
 * A client for a remote service's v1 JSON endpoints: email login, referrals, account and quota,
 * cards, devices, a clipboard relay, file transfers, LAN tickets, a synced profile and feedback.
 * Most public methods build a request body, pass it to PostAsync or GetAsync, and decode the
 * returned string with a source-generated type from OpsJsonContext. Those calls all end in
 * SendAsync, which gets a fresh token for authenticated calls and retries once after a 401.
 * SendOnceAsync picks the base address, stamps headers, sends through the shared OpsHttp API
 * client and passes every response to its auth component. File transfers skip that path and stream
 * through OpsHttp's separate Transfer client, while profile responses are read with JsonNode and
 * tolerate missing or mistyped fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace QuavaLia.Core.Net;

public sealed class OpsApi
{
    /// <summary>
    /// Equals 50 × 1024 × 1024 bytes, the 50 MB size the download's comment refers to.
    /// </summary>
    public const long TransferMaxBytes = 52428800L;

    private readonly OpsHttp _http;
    /// <summary>
    /// Supplies the current access token. It is called on every request rather than cached, so a
    /// token replaced after a refresh is picked up by the next call.
    /// </summary>
    private readonly Func<string?> _token;

    public OpsApi(OpsHttp http, Func<string?> token)
    {
        _http = http;
        _token = token;
    }

    public OpsHttp Http => _http;

    public Task SendLoginCodeAsync(string email, CancellationToken ct = default) =>
        PostAsync(
            "v1/auth/email/send-code",
            new SendCodeBody(email, "login"),
            OpsJsonContext.Default.SendCodeBody,
            false,
            ct);

    public async Task<OpsVerifyResponse> VerifyLoginCodeAsync(
        string email, string code, string? inviteCode = null, CancellationToken ct = default)
    {
        // A null, empty or whitespace-only invite code is sent as null rather than as an empty
        // string, and any other code is sent trimmed.
        var invite = inviteCode?.Trim();
        var body = await PostAsync(
            "v1/auth/email/verify",
            new VerifyBody(email, code, "login", string.IsNullOrEmpty(invite) ? null : invite),
            OpsJsonContext.Default.VerifyBody, false, ct).ConfigureAwait(false);
        var result = Deserialize(body, OpsJsonContext.Default.OpsVerifyResponse);
        // An empty body yields a null result, which also fails this check, so callers only receive
        // a response that carries a non-empty access token.
        if (string.IsNullOrEmpty(result?.AccessToken)) throw OpsException.BadResponse();
        return result;
    }

    public async Task<OpsReferralLookup> LookupReferralAsync(string code, CancellationToken ct = default)
    {
        // Sent without authentication, and the code is escaped so characters such as & or = cannot
        // add query parameters.
        var body = await SendAsync(
            HttpMethod.Get, "v1/referrals/lookup?code=" + Uri.EscapeDataString(code), null, false, ct)
            .ConfigureAwait(false);
        // A blank body gives a default lookup object instead of an error, unlike the referral
        // overview and bind calls, which throw BadResponse.
        return Deserialize(body, OpsJsonContext.Default.OpsReferralLookup) ?? new OpsReferralLookup();
    }

    public async Task<OpsReferralOverview> FetchReferralOverviewAsync(CancellationToken ct = default)
    {
        var body = await GetAsync("v1/referrals/me", ct).ConfigureAwait(false);
        return Deserialize(body, OpsJsonContext.Default.OpsReferralOverview) ?? throw OpsException.BadResponse();
    }

    public async Task<OpsReferralBind> BindReferralAsync(string code, CancellationToken ct = default)
    {
        var body = await PostAsync(
            "v1/referrals/bind",
            new ReferralBindBody(code.Trim()),
            OpsJsonContext.Default.ReferralBindBody, true, ct).ConfigureAwait(false);
        return Deserialize(body, OpsJsonContext.Default.OpsReferralBind) ?? throw OpsException.BadResponse();
    }

    public async Task MarkReferralSeenAsync(IReadOnlyList<string> ids, CancellationToken ct = default)
    {
        // An empty list sends no request.
        if (ids.Count == 0) return;
        // Failures from the service, the network or cancellation, including the caller's own
        // cancellation, are swallowed so marking items seen never interrupts the caller. Any other
        // exception still propagates.
        try
        {
            await PostAsync(
                "v1/referrals/seen", new ReferralSeenBody(ids.ToArray()),
                OpsJsonContext.Default.ReferralSeenBody, true, ct).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is OpsException or HttpRequestException or OperationCanceledException)
        { }
    }

    public async Task<OpsMeResponse> FetchMeAsync(CancellationToken ct = default)
    {
        var body = await GetAsync("v1/me", ct).ConfigureAwait(false);
        return Deserialize(body, OpsJsonContext.Default.OpsMeResponse) ?? throw OpsException.BadResponse();
    }

    public async Task<OpsQuota> FetchQuotaAsync(CancellationToken ct = default)
    {
        var body = await GetAsync("v1/quota", ct).ConfigureAwait(false);
        return Deserialize(body, OpsJsonContext.Default.OpsQuota) ?? throw OpsException.BadResponse();
    }

    public async Task ReportCommittedCharsAsync(int chars, CancellationToken ct = default)
    {
        // Zero or negative counts send nothing.
        if (chars <= 0) return;
        // Every failure is swallowed except an OperationCanceledException raised while ct itself
        // is cancelled. A cancellation from another source, such as a client timeout, is swallowed
        // too.
        try
        {
            await PostAsync(
                "v1/asr/report", new AsrReportBody(0, chars),
                OpsJsonContext.Default.AsrReportBody, true, ct).ConfigureAwait(false);
        }
        catch (Exception ex) when (!(ex is OperationCanceledException && ct.IsCancellationRequested))
        { }
    }

    public async Task<IReadOnlyList<OpsCard>> FetchCardsAsync(CancellationToken ct = default)
    {
        var body = await GetAsync("v1/cards", ct).ConfigureAwait(false);
        // A blank body and a missing card list both yield an empty list.
        return Deserialize(body, OpsJsonContext.Default.OpsCardsResponse)?.Cards ?? new List<OpsCard>();
    }

    public async Task<OpsCardGrant> RedeemCardAsync(string code, CancellationToken ct = default)
    {
        var body = await PostAsync("v1/cards/redeem", new RedeemBody(code),
            OpsJsonContext.Default.RedeemBody, true, ct).ConfigureAwait(false);
        // A blank body yields an empty grant rather than an error.
        return Deserialize(body, OpsJsonContext.Default.OpsCardGrant) ?? new OpsCardGrant();
    }

    public async Task<OpsCardGrant> ActivateCardAsync(string id, CancellationToken ct = default)
    {
        // The id goes through Seg, so a slash or question mark in it stays inside one path
        // segment.
        var body = await PostAsync(
            "v1/cards/" + Seg(id) + "/activate", new EmptyBody(),
            OpsJsonContext.Default.EmptyBody, true, ct).ConfigureAwait(false);
        return Deserialize(body, OpsJsonContext.Default.OpsCardGrant) ?? new OpsCardGrant();
    }

    public Task DeleteCardAsync(string id, CancellationToken ct = default)
        => SendAsync(HttpMethod.Delete, "v1/cards/" + Seg(id), null, true, ct);

    public async Task<IReadOnlyList<OpsDevice>> RegisterDeviceAsync(
        string deviceId, string name, bool directTransfer = false, CancellationToken ct = default)
    {
        // Capabilities are included only when directTransfer is true, and otherwise the field is
        // null. The response is decoded by Devices, as for heartbeat and listing.
        var body = await PostAsync(
            "v1/devices/register",
            new RegisterDeviceBody(deviceId, OpsHttp.Platform, name,
                directTransfer ? new DeviceCapabilitiesBody(true) : null),
            OpsJsonContext.Default.RegisterDeviceBody, true, ct).ConfigureAwait(false);
        return Devices(body);
    }

    public async Task<IReadOnlyList<OpsDevice>> HeartbeatDeviceAsync(
        string deviceId, CancellationToken ct = default)
    {
        var body = await PostAsync(
            "v1/devices/heartbeat", new DeviceIdBody(deviceId),
            OpsJsonContext.Default.DeviceIdBody, true, ct).ConfigureAwait(false);
        return Devices(body);
    }

    public async Task<IReadOnlyList<OpsDevice>> FetchDevicesAsync(CancellationToken ct = default)
        => Devices(await GetAsync("v1/devices", ct).ConfigureAwait(false));

    public Task RenameDeviceAsync(string deviceId, string name, CancellationToken ct = default)
        => PostAsync("v1/devices/" + Seg(deviceId) + "/rename", new RenameBody(name),
            OpsJsonContext.Default.RenameBody, true, ct);

    public Task RemoveDeviceAsync(string deviceId, CancellationToken ct = default)
        => SendAsync(HttpMethod.Delete, "v1/devices/" + Seg(deviceId), null, true, ct);

    public Task PutClipboardAsync(string deviceId, string content, CancellationToken ct = default)
        => PostAsync("v1/clipboard", new ClipboardPutBody(deviceId, content),
            OpsJsonContext.Default.ClipboardPutBody, true, ct);

    public async Task<OpsClipboardItem?> TakeClipboardAsync(string deviceId, CancellationToken ct = default)
    {
        var body = await GetAsync("v1/clipboard?deviceId=" + Uri.EscapeDataString(deviceId), ct)
            .ConfigureAwait(false);
        // A blank body and a missing item both leave item null.
        var item = Deserialize(body, OpsJsonContext.Default.OpsClipboardTakeResponse)?.Item;
        return item is { Content.Length: > 0 } ? item : null; // empty item == nothing queued
    }

    public async Task<IReadOnlyList<OpsTransferItem>> ListTransfersAsync(
        string deviceId, CancellationToken ct = default)
    {
        var body = await GetAsync("v1/transfers?deviceId=" + Uri.EscapeDataString(deviceId), ct)
            .ConfigureAwait(false);
        var items = Deserialize(body, OpsJsonContext.Default.OpsTransfersResponse)?.Items
            ?? new List<OpsTransferItem>();
        // Entries without an id are dropped, so every returned item has a non-empty Id.
        return items.Where(i => !string.IsNullOrEmpty(i.Id)).ToList();
    }

    /// Stream a transfer straight to disk. Never buffered: files can be 50 MB.
    public async Task DownloadTransferAsync(
        string id, string deviceId, string destinationPath, CancellationToken ct = default)
    {
        // The base address is chosen per call, as in SendOnceAsync, but the request goes through
        // the Transfer client and is not retried after a 401.
        var baseUri = _http.Endpoint.PickRequestBase();
        using var req = new HttpRequestMessage(
            HttpMethod.Get,
            new Uri(baseUri, "v1/transfers/" + Seg(id) + "/content?deviceId=" + Uri.EscapeDataString(deviceId)));
        var token = await FreshTokenAsync(ct).ConfigureAwait(false);
        _http.Stamp(req, token);
        // ResponseHeadersRead returns as soon as the headers arrive, so the body is copied from
        // the network stream to the file without being held in memory.
        using var resp = await _http.Transfer.SendAsync(
            req, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
        // The auth component sees the response before the status check, so it receives failed
        // responses as well.
        _http.Auth.Adopt(resp, token);
        if (!resp.IsSuccessStatusCode)
        {
            // The error body is read only on failure, to build the exception, and no file has been
            // created at this point.
            var body = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            throw Rejected(OpsException.FromResponse((int)resp.StatusCode, body), token);
        }
        try
        {
            await using var src = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            // FileMode.Create truncates any existing file at the destination, and the last
            // argument enables asynchronous I/O.
            await using var dst = new FileStream(
                destinationPath, FileMode.Create, FileAccess.Write, FileShare.None, 81920, true);
            await src.CopyToAsync(dst, ct).ConfigureAwait(false);
        }
        catch
        {
            // Any failure during the copy, cancellation included, removes the partial file before
            // the original exception is rethrown.
            TryDelete(destinationPath);
            throw;
        }
    }

    /// <summary>
    /// A read-only wrapper that forwards reads to the upload's file stream and reports what
    /// fraction of the declared total has been read. Seeking, writing and setting Position are not
    /// supported.
    /// </summary>
    private sealed class ProgressReadStream : Stream
    {
        private readonly Stream _inner;
        /// <summary>
        /// The size declared by the caller, which Length reports instead of the inner stream's
        /// length.
        /// </summary>
        private readonly long _total;
        private readonly IProgress<double>? _progress;
        private long _read;

        public ProgressReadStream(Stream inner, long total, IProgress<double>? progress)
        {
            _inner = inner;
            _total = total;
            _progress = progress;
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => _total;
        public override long Position { get => _read; set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        public override int Read(byte[] buffer, int offset, int count) => Report(_inner.Read(buffer, offset, count));

        public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken ct = default)
            => Report(await _inner.ReadAsync(buffer, ct).ConfigureAwait(false));

        /// <summary>
        /// Forwards to the Memory overload, so each byte read is counted once whichever overload
        /// the caller uses.
        /// </summary>
        public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken ct)
            => ReadAsync(buffer.AsMemory(offset, count), ct).AsTask();

        /// <summary>
        /// Progress is the running byte count over the total, capped at 1.0. With a total of 200,
        /// reads of 50 and then 150 report 0.25 and then 1.0. A zero total, or a zero-byte read at
        /// end of stream, reports nothing.
        /// </summary>
        private int Report(int n)
        {
            _read += n;
            if (_total > 0 && n > 0) _progress?.Report(Math.Min(1.0, _read / (double)_total));
            return n;
        }
    }

    public async Task<string> UploadTransferAsync(
        string filePath,
        string filename,
        long size,
        string mime,
        string toDeviceId,
        string deviceId,
        IProgress<double>? progress = null,
        CancellationToken ct = default)
    {
        var baseUri = _http.Endpoint.PickRequestBase();
        // The file is opened before the token is fetched, so a missing or locked file throws
        // before any network call.
        await using var file = new FileStream(
            filePath, FileMode.Open, FileAccess.Read, FileShare.Read, 81920, true);
        using var req = new HttpRequestMessage(HttpMethod.Post, new Uri(baseUri, "v1/transfers"));
        var token = await FreshTokenAsync(ct).ConfigureAwait(false);
        _http.Stamp(req, token);
        // Transfer metadata travels in request headers, and the filename is percent-escaped so
        // non-ASCII names survive as header text.
        req.Headers.TryAddWithoutValidation("deviceId", deviceId);
        req.Headers.TryAddWithoutValidation("toDeviceId", toDeviceId);
        req.Headers.TryAddWithoutValidation("filename", Uri.EscapeDataString(filename));
        req.Headers.TryAddWithoutValidation("size", size.ToString(CultureInfo.InvariantCulture));
        req.Headers.TryAddWithoutValidation("mime", mime);
        // size must equal the number of bytes the file yields, because it is also sent as
        // Content-Length and drives the progress fraction.
        var content = new StreamContent(
            new ProgressReadStream(file, size, progress), 81920);
        content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/octet-stream");
        content.Headers.ContentLength = size; // exact length, no chunking
        req.Content = content;
        using var resp = await _http.Transfer.SendAsync(req, ct).ConfigureAwait(false);
        _http.Auth.Adopt(resp, token);
        // The body is read before the status check so that an error response's text goes into the
        // exception.
        var body = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        if (!resp.IsSuccessStatusCode)
            throw Rejected(OpsException.FromResponse((int)resp.StatusCode, body), token);
        // Returns an empty string when the body is blank or has no id.
        return Deserialize(body, OpsJsonContext.Default.OpsIdResponse)?.Id ?? "";
    }

    public async Task<string> RequestLanTicketAsync(string deviceId, string toDeviceId, CancellationToken ct = default)
    {
        var body = await PostAsync(
            "v1/transfers/lan-ticket", new LanTicketBody(deviceId, toDeviceId),
            OpsJsonContext.Default.LanTicketBody, true, ct).ConfigureAwait(false);
        // A missing, empty or undecodable ticket is reported as BadResponse.
        return Deserialize(body, OpsJsonContext.Default.OpsLanTicket)?.Ticket is { Length: > 0 } t
            ? t : throw OpsException.BadResponse();
    }

    public async Task<OpsLanVerifyResponse> VerifyLanTicketAsync(
        string deviceId, string ticket, CancellationToken ct = default)
    {
        var body = await PostAsync(
            "v1/transfers/lan-ticket/verify", new LanVerifyBody(deviceId, ticket),
            OpsJsonContext.Default.LanVerifyBody, true, ct).ConfigureAwait(false);
        return Deserialize(body, OpsJsonContext.Default.OpsLanVerifyResponse) ?? throw OpsException.BadResponse();
    }

    public async Task<OpsProfileSnapshot> FetchProfileAsync(CancellationToken ct = default)
        => ParseProfile(await GetAsync("v1/profile", ct).ConfigureAwait(false));

    /// Push the merged default incl. `dictTombstones` inside the body's `data`
    /// envelope. Returns `updatedAt`.
    public async Task<string?> PushProfileDictAsync(JsonObject data, CancellationToken ct = default)
    {
        // ParseObject reads a malformed or non-object response as null, so updatedAt is then null
        // rather than an error. A non-success status still throws from SendOnceAsync.
        var doc = ParseObject(await PostJsonAsync(
            "v1/profile", new JsonObject { ["data"] = data }, ct).ConfigureAwait(false));
        return StringAt(doc, "updatedAt");
    }

    /// Push the merged phrase list inside the `data` envelope; returns the
    /// phrase list echoed by the server (or `sent` when absent) with `updatedAt`.
    public async Task<(IReadOnlyList<string> Phrases, string? UpdatedAt)> PushPhrasesAsync(
        JsonObject data, IReadOnlyList<string> sent, CancellationToken ct = default)
    {
        var doc = ParseObject(await PostJsonAsync(
            "v1/profile", new JsonObject { ["data"] = data }, ct).ConfigureAwait(false));
        // When the response has a phrases array, its string entries are used, and otherwise a copy
        // of sent. For example, an echo of ["a", 1, "b"] gives ["a", "b"].
        var echoed = doc?["data"]?["phrases"] is JsonArray arr ? Strings(arr) : sent.ToList();
        return (echoed, StringAt(doc, "updatedAt"));
    }

    public async Task<string?> SubmitFeedbackAsync(
        string category, string content, string? contact, CancellationToken ct = default)
    {
        // A null, empty or whitespace-only contact is sent as null, and the client version header
        // value and the platform are added to every report.
        var body = await PostAsync(
            "v1/feedback",
            new FeedbackBody(category, content,
                string.IsNullOrWhiteSpace(contact) ? null : contact,
                _http.Version.HeaderValue, OpsHttp.Platform),
            OpsJsonContext.Default.FeedbackBody, true, ct).ConfigureAwait(false);
        // Null when the body is blank or has no id.
        return Deserialize(body, OpsJsonContext.Default.OpsIdResponse)?.Id;
    }

    /// Tolerant profile decode: non-string phrase entries are dropped and a
    /// malformed document reads as empty instead of throwing.
    internal static OpsProfileSnapshot ParseProfile(string? body)
    {
        var doc = ParseObject(body);
        // A missing or non-object data member is read as an empty object, so every field below
        // falls back to empty.
        var data = doc?["data"] as JsonObject ?? new JsonObject();
        var dict = new List<ProfileDictEntry>();
        // Only objects with a non-empty string word become entries, and auto and freq are null
        // when absent or of the wrong JSON type. For example,
        // [{"word":"a","freq":"3"},{"word":""},5] yields one entry, word a, with auto and freq
        // both null, since "3" is a string.
        if (data["dict"] is JsonArray dictArr)
            foreach (var node in dictArr)
                if (node is JsonObject o && StringAt(o, "word") is { Length: > 0 } word)
                    dict.Add(new ProfileDictEntry(word, BoolAt(o, "auto"), IntAt(o, "freq")));
        var phrases = data["phrases"] as JsonArray is { } arr ? Strings(arr) : new List<string>();
        // data is deep-cloned so the snapshot holds its own tree, detached from doc. The tombstone
        // maps keep only string values.
        return new OpsProfileSnapshot(
            (JsonObject)data.DeepClone(),
            StringAt(doc, "updatedAt"),
            dict,
            StringMap(data["dictTombstones"]),
            phrases,
            StringMap(data["phraseTombstones"]));
    }

    // ── Decoding ────────────────────────────────────────────────────────────

    private static IReadOnlyList<OpsDevice> Devices(string body)
    {
        // A blank body or a missing list gives an empty list, and devices without an id are
        // dropped.
        var r = Deserialize(body, OpsJsonContext.Default.OpsDevicesResponse);
        return r?.Devices?.Where(d => !string.IsNullOrEmpty(d.DeviceId)).ToList() ?? new List<OpsDevice>();
    }

    private static T? Deserialize<T>(string body, System.Text.Json.Serialization.Metadata.JsonTypeInfo<T> info)
    {
        // A blank body gives default, and each caller decides whether that becomes an empty value
        // or BadResponse. Malformed JSON always becomes BadResponse.
        if (string.IsNullOrWhiteSpace(body)) return default;
        try { return JsonSerializer.Deserialize(body, info); }
        catch (JsonException) { throw OpsException.BadResponse(); }
    }

    private static JsonObject? ParseObject(string? body)
    {
        if (string.IsNullOrWhiteSpace(body)) return null;
        // A body whose root is an array or a plain value, or that fails to parse, is read as null.
        try { return JsonNode.Parse(body) as JsonObject; }
        catch (JsonException) { return null; }
    }

    /// <summary>
    /// Keeps only string values; numbers, booleans, nested arrays or objects and JSON nulls are
    /// dropped.
    /// </summary>
    private static List<string> Strings(JsonArray arr)
        => arr.OfType<JsonValue>().Select(v => v.TryGetValue<string>(out var s) ? s : null)
              .Where(s => s != null).Select(s => s!).ToList();

    private static Dictionary<string, string> StringMap(JsonNode? node)
    {
        var map = new Dictionary<string, string>();
        // A missing or non-object node gives an empty map, and entries whose value is not a string
        // are skipped.
        if (node is not JsonObject obj) return map;
        foreach (var (key, value) in obj)
            if (value is JsonValue v && v.TryGetValue<string>(out var s)) map[key] = s;
        return map;
    }

    private static string? StringAt(JsonObject? o, string key)
        => o?[key] is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;

    private static bool? BoolAt(JsonObject? o, string key)
        => o?[key] is JsonValue v && v.TryGetValue<bool>(out var b) ? b : null;

    private static int? IntAt(JsonObject? o, string key)
        => o?[key] is JsonValue v && v.TryGetValue<int>(out var i) ? i : null;

    /// <summary>
    /// Escapes a value for use as a single URL path segment.
    /// </summary>
    private static string Seg(string s) => Uri.EscapeDataString(s);

    // ── Transport ───────────────────────────────────────────────────────────

    private Task<string> GetAsync(string path, CancellationToken ct)
        => SendAsync(HttpMethod.Get, path, null, true, ct);

    /// <summary>
    /// Serializes with the source-generated type info, and auth chooses whether a token is
    /// attached.
    /// </summary>
    private Task<string> PostAsync<T>(
        string path, T body, System.Text.Json.Serialization.Metadata.JsonTypeInfo<T> info,
        bool auth, CancellationToken ct)
        => SendAsync(HttpMethod.Post, path, JsonSerializer.Serialize(body, info), auth, ct);

    /// <summary>
    /// Always authenticated; the profile pushes use it because they build their body as a
    /// JsonObject.
    /// </summary>
    private Task<string> PostJsonAsync(string path, JsonObject body, CancellationToken ct)
        => SendAsync(HttpMethod.Post, path, body.ToJsonString(), true, ct);

    private async Task<string> SendAsync(HttpMethod method, string path, string? json, bool auth, CancellationToken ct)
    {
        // Unauthenticated calls carry a null token, so the 401 handler below never applies to
        // them.
        var token = auth ? await FreshTokenAsync(ct).ConfigureAwait(false) : null;
        try
        {
            return await SendOnceAsync(method, path, json, token, ct).ConfigureAwait(false);
        }
        // A 401 may mean the token went stale: re-mint (joining a refresh
        // already in flight), then retry once with the new token.
        catch (OpsException ex) when (ex.IsUnauthorized && !string.IsNullOrEmpty(token))
        {
            var healed = await _http.Auth.HealAsync(token!).WaitAsync(ct).ConfigureAwait(false);
            // If healing yields no token or the same one, the original 401 is rethrown. Otherwise
            // the request is sent once more, and a failure there propagates without further
            // retries.
            if (string.IsNullOrEmpty(healed) || healed == token) throw;
            return await SendOnceAsync(method, path, json, healed, ct).ConfigureAwait(false);
        }
    }

    private async Task<string?> FreshTokenAsync(CancellationToken ct)
    {
        // The token is read again after EnsureFreshAsync instead of reusing the first value, so a
        // token replaced during the freshness check is the one sent.
        await _http.Auth.EnsureFreshAsync(_token(), ct).ConfigureAwait(false);
        return _token();
    }

    /// Starts a background heal of the token when an authenticated request
    /// was rejected as unauthorized.
    private OpsException Rejected(OpsException e, string? token)
    {
        // The heal runs without being awaited, and returning the same exception lets callers write
        // throw Rejected(...).
        if (e.IsUnauthorized && !string.IsNullOrEmpty(token)) _ = _http.Auth.HealAsync(token!);
        return e;
    }

    private async Task<string> SendOnceAsync(
        HttpMethod method, string path, string? json, string? token, CancellationToken ct)
    {
        // An empty path is refused before any request is built.
        if (path.Length == 0) throw OpsException.BadResponse();
        var baseUri = _http.Endpoint.PickRequestBase();
        // Paths have no leading slash, so they resolve beneath the base URI's path when that path
        // ends with a slash.
        using var req = new HttpRequestMessage(method, new Uri(baseUri, path));
        _http.Stamp(req, token);
        if (json != null)
            req.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

        using var resp = await _http.Api.SendAsync(req, ct).ConfigureAwait(false);
        // Adopt runs before the status is checked, so it sees failed responses too.
        _http.Auth.Adopt(resp, token);
        var body = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        return resp.IsSuccessStatusCode
            ? body
            : throw Rejected(OpsException.FromResponse((int)resp.StatusCode, body), token);
    }

    private static void TryDelete(string path)
    {
        // Only I/O and access errors are ignored here, and any other exception from the delete
        // propagates.
        try { File.Delete(path); }
        catch (IOException) { } // best-effort cleanup — never mask the real error
        catch (UnauthorizedAccessException) { }
    }
}
