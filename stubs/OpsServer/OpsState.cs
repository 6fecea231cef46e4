// A stand-in for the vendor's ops backend: its whole state, in memory, behind one lock.
using System.Buffers.Text;
using System.Globalization;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace OpsServer;

/// <summary>In-memory state of the stand-in. One instance per built app (a DI singleton); tests reach it
/// through <c>app.Services.GetRequiredService&lt;OpsState&gt;()</c>.</summary>
public sealed class OpsState
{
    /// <summary>The free plan's weekly character quota.</summary>
    public const int WeeklyLimitChars = 20000;
    public const int QualifyChars = 6000, RewardDays = 30, InviteeRewardDays = 30,
        FriendsPerReward = 3, YearlyCapRewards = 12, BindWindowDays = 7;
    internal const int MaxPhrases = 120;
    internal static readonly TimeSpan CodeTtl = TimeSpan.FromMinutes(10);
    internal static readonly TimeSpan TicketTtl = TimeSpan.FromSeconds(60);
    internal static readonly TimeSpan OnlineWindow = TimeSpan.FromSeconds(90);
    private static readonly TimeSpan Beijing = TimeSpan.FromHours(8);

    internal readonly object Gate = new();
    private readonly Dictionary<string, Account> _byEmail = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, Account> _byToken = new(StringComparer.Ordinal);
    private readonly Dictionary<string, SentCode> _codes = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> _expired = new(StringComparer.Ordinal), _revoked = new(StringComparer.Ordinal);
    internal readonly Dictionary<string, LanTicket> Tickets = new(StringComparer.Ordinal);
    internal readonly List<Transfer> Transfers = [];
    private readonly List<FeedbackEntry> _feedback = [];
    private DateTimeOffset _lastStamp = DateTimeOffset.MinValue;
    private int _seq;

    // ── Test hooks ──────────────────────────────────────────────────────────

    /// <summary>The last sign-in code sent to <paramref name="email"/>, or null.</summary>
    public string? LastCode(string email)
    {
        lock (Gate) return _codes.TryGetValue(email.Trim(), out var c) ? c.Code : null;
    }

    /// <summary>Sets the remaining weekly quota of the account of <paramref name="email"/> (created if new).</summary>
    public void SetRemainingChars(string email, int remaining)
    {
        lock (Gate)
        {
            var a = AccountFor(email.Trim());
            Roll(a);
            a.RemainingChars = Math.Max(0, remaining);
            a.UsedChars = Math.Max(0, WeeklyLimitChars - a.RemainingChars);
        }
    }

    /// <summary>The remaining weekly quota of the account of <paramref name="email"/>, or null if unknown.</summary>
    public int? RemainingChars(string email)
    {
        lock (Gate)
        {
            if (!_byEmail.TryGetValue(email.Trim(), out var a)) return null;
            Roll(a);
            return a.RemainingChars;
        }
    }

    /// <summary>The API refuses <paramref name="token"/> with 401, as for an expired token; the refresh route still
    /// renews it.</summary>
    public void ExpireToken(string token)
    {
        lock (Gate) _expired.Add(token);
    }

    /// <summary><paramref name="token"/> is refused everywhere, the refresh route included.</summary>
    public void RevokeToken(string token)
    {
        lock (Gate) _revoked.Add(token);
    }

    /// <summary>How many token refreshes the account of <paramref name="email"/> was granted or refused.</summary>
    public int RefreshCount(string email)
    {
        lock (Gate) return _byEmail.TryGetValue(email.Trim(), out var a) ? a.Refreshes : 0;
    }

    /// <summary>Feedback received so far.</summary>
    public IReadOnlyList<FeedbackEntry> Feedback { get { lock (Gate) return _feedback.ToList(); } }

    // ── Accounts and tokens ─────────────────────────────────────────────────

    internal string SendCode(string email)
    {
        var code = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6", CultureInfo.InvariantCulture);
        _codes[email] = new SentCode(code, DateTimeOffset.UtcNow + CodeTtl);
        return code;
    }

    /// <summary>Consumes the code; true when it is the one last sent and still valid.</summary>
    internal bool TakeCode(string email, string code)
    {
        if (!_codes.TryGetValue(email, out var sent) || sent.Used || sent.Code != code
            || sent.Expires < DateTimeOffset.UtcNow) return false;
        _codes[email] = sent with { Used = true };
        return true;
    }

    internal bool HasAccount(string email) => _byEmail.ContainsKey(email);

    internal Account AccountFor(string email)
    {
        if (_byEmail.TryGetValue(email, out var a)) return a;
        string code;
        do code = RandomString("ABCDEFGHJKLMNPQRSTUVWXYZ23456789", 8);
        while (_byEmail.Values.Any(x => x.ReferralCode == code));
        var at = email.IndexOf('@');
        a = new Account
        {
            Id = "u_" + ++_seq, Email = email, Nickname = at > 0 ? email[..at] : email,
            CreatedAt = DateTimeOffset.UtcNow, ReferralCode = code,
        };
        Roll(a);
        return _byEmail[email] = a;
    }

    internal Account? ByReferralCode(string code) =>
        _byEmail.Values.FirstOrDefault(a => a.ReferralCode == code.Trim().ToUpperInvariant());

    internal string MintToken(Account a)
    {
        var iat = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        var token = B64("""{"alg":"none","typ":"JWT"}""") + "."
            + B64($$"""{"sub":"{{a.Id}}","iat":{{iat}},"jti":"{{RandomHex(8)}}"}""") + "." + RandomHex(16);
        _byToken[token] = a;
        return token;
    }

    internal Account? ByToken(string? token) =>
        token is { Length: > 0 } && !_expired.Contains(token) && !_revoked.Contains(token)
        && _byToken.TryGetValue(token, out var a) ? a : null;

    /// <summary>A new token for a known one, expired or not; null for an unknown or revoked token.</summary>
    internal string? Refresh(string? token)
    {
        if (token is not { Length: > 0 } || !_byToken.TryGetValue(token, out var a)) return null;
        a.Refreshes++;
        return _revoked.Contains(token) ? null : MintToken(a);
    }

    // ── Quota and usage ─────────────────────────────────────────────────────

    /// <summary>Starts a new quota week (Monday, UTC+8) or a new day when the calendar moved on.</summary>
    internal static void Roll(Account a)
    {
        var local = DateTimeOffset.UtcNow.ToOffset(Beijing).Date;
        var week = local.AddDays(-(((int)local.DayOfWeek + 6) % 7)).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        var today = local.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        if (a.WeekStart != week) { a.WeekStart = week; a.UsedChars = 0; a.RemainingChars = WeeklyLimitChars; }
        if (a.Today != today) { a.Today = today; a.TodayChars = 0; }
    }

    internal static object Quota(Account a)
    {
        Roll(a);
        return new
        {
            planType = "free", unlimited = false, periodKind = "calendar",
            periodLimitChars = WeeklyLimitChars, weeklyLimitChars = WeeklyLimitChars,
            usedChars = a.UsedChars, remainingChars = a.RemainingChars, todayChars = a.TodayChars,
            weekStart = a.WeekStart, periodStart = a.WeekStart, freeAccessEnded = false,
        };
    }

    internal void Report(Account a, int durationSec, int chars)
    {
        Roll(a);
        a.UsedChars += chars;
        a.TodayChars += chars;
        a.RemainingChars = Math.Max(0, a.RemainingChars - chars);
        a.TotalChars += chars;
        a.DurationSec += Math.Max(0, durationSec);
        a.DictationCount++;
        a.ActiveDays.Add(a.Today);
        if (a.InvitedBy is { } inviter && !a.Qualified && a.TotalChars >= QualifyChars) Qualify(a, inviter);
    }

    internal static object Usage(Account a) => new
    {
        activeDays = a.ActiveDays.Count, durationSec = a.DurationSec, dictationCount = a.DictationCount,
        charCount = a.TotalChars,
        avgCharsPerMinute = a.DurationSec > 0 ? Math.Round(a.TotalChars * 60.0 / a.DurationSec, 1) : 0,
    };

    internal static object User(Account a) => new { id = a.Id, primaryEmail = a.Email, nickname = a.Nickname };

    /// <summary>Billing stand-in: every account is on the free, unpaid plan.</summary>
    internal static object Entitlement() => new
    {
        tier = "free", status = "active", trialUsed = false, trialCanStart = false,
        trialDeviceUsed = false, trialNeedsEmail = false,
    };

    // ── Referrals ───────────────────────────────────────────────────────────

    internal object Bind(Account a, string rawCode)
    {
        var inviter = ByReferralCode(rawCode);
        if (inviter is null)
            return new { ok = false, status = "invalid", code = "invalid_code", message = "This invite code does not exist." };
        if (inviter == a)
            return new { ok = false, status = "self", code = "self", message = "You cannot use your own invite code." };
        if (a.InvitedBy is not null)
            return new { ok = false, status = "already", message = "An invite code is already bound to this account." };
        if (DateTimeOffset.UtcNow > a.BindDeadline)
            return new { ok = false, status = "expired", message = "The time to enter an invite code has passed." };
        a.InvitedBy = inviter;
        a.BoundAt = DateTimeOffset.UtcNow;
        inviter.Friends.Add(a);
        if (a.TotalChars >= QualifyChars) Qualify(a, inviter);
        return new { ok = true, status = "bound", inviterName = inviter.Nickname, rewardDays = InviteeRewardDays };
    }

    /// <summary>The invitee reached the qualifying usage. Rewards are recorded for the overview; the
    /// billing stand-in grants no membership for them.</summary>
    private void Qualify(Account invitee, Account inviter)
    {
        invitee.Qualified = true;
        invitee.QualifiedAt = DateTimeOffset.UtcNow;
        invitee.Unseen.Add(new Unseen("rw_" + ++_seq, "invitee", inviter.Nickname, InviteeRewardDays));
        var waiting = inviter.Friends.Where(f => f.Qualified && !f.Rewarded).ToList();
        if (waiting.Count < FriendsPerReward || inviter.Rewards >= YearlyCapRewards) return;
        foreach (var f in waiting.Take(FriendsPerReward)) f.Rewarded = true;
        inviter.Rewards++;
        inviter.Unseen.Add(new Unseen("rw_" + ++_seq, "inviter", invitee.Nickname, RewardDays));
    }

    internal static object Overview(Account a) => new
    {
        enabled = true,
        code = a.ReferralCode,
        link = "https://quavalia.example/r/" + a.ReferralCode,
        rules = new
        {
            qualifyChars = QualifyChars, rewardDays = RewardDays, inviteeRewardDays = InviteeRewardDays,
            friendsPerReward = FriendsPerReward, yearlyCapRewards = YearlyCapRewards, bindWindowDays = BindWindowDays,
        },
        stats = new
        {
            registered = a.Friends.Count,
            qualified = a.Friends.Count(f => f.Qualified),
            progress = a.Friends.Count(f => f.Qualified && !f.Rewarded),
            rewardedDays = a.Rewards * RewardDays,
            remainingThisYear = YearlyCapRewards - a.Rewards,
        },
        friends = a.Friends.Select(f => new
        {
            id = f.Id, name = f.Nickname, boundAt = Iso(f.BoundAt), chars = (int)Math.Min(int.MaxValue, f.TotalChars),
            status = f.Rewarded ? "rewarded" : "pending",
            qualifiedAt = f.QualifiedAt is { } q ? Iso(q) : null,
        }).ToList(),
        invitedBy = a.InvitedBy is { } by
            ? new { name = by.Nickname, chars = (int?)(int)Math.Min(int.MaxValue, a.TotalChars),
                status = a.Qualified ? "rewarded" : "pending", rewardDays = InviteeRewardDays }
            : null,
        canBind = a.InvitedBy is null && DateTimeOffset.UtcNow <= a.BindDeadline,
        bindDeadline = Iso(a.BindDeadline),
        unseen = a.Unseen.Select(u => new { id = u.Id, role = u.Role, friendName = u.FriendName, days = u.Days }).ToList(),
    };

    // ── Devices ─────────────────────────────────────────────────────────────

    internal static object DeviceList(Account a) => new
    {
        devices = a.Devices.Select(d => new
        {
            deviceId = d.Id, platform = d.Platform, name = d.Name,
            online = a.Links.Any(l => l.DeviceId == d.Id) || DateTimeOffset.UtcNow - d.LastSeen < OnlineWindow,
        }).ToList(),
    };

    // ── Profile sync ────────────────────────────────────────────────────────

    /// <summary>Merges a push into the stored profile. Lists are unions (the sent order first); the
    /// <c>*Removed</c> directives delete and leave a tombstone; a sent entry whose tombstone is newer than
    /// the push's <c>basedOn</c> was deleted elsewhere and stays deleted; other keys are replaced.</summary>
    internal void MergeProfile(Account a, JsonObject data)
    {
        var now = Stamp();
        var stored = a.Profile;
        var basedOn = Str(data, "basedOn");
        foreach (var (key, value) in data)
            if (key is not ("dict" or "phrases" or "dictRemoved" or "phrasesRemoved" or "basedOn")
                && !key.EndsWith("Tombstones", StringComparison.Ordinal))
                stored[key] = value?.DeepClone();

        var dictTomb = Tombstones(stored, "dictTombstones");
        if (data["dict"] is JsonArray sentDict)
        {
            var merged = new List<(string Key, JsonNode Node)>();
            foreach (var node in sentDict)
            {
                if (node is not JsonObject o || Str(o, "word") is not { Length: > 0 } word) continue;
                var key = WordKey(word);
                if (!Keep(dictTomb, key, basedOn)) continue;
                merged.RemoveAll(m => m.Key == key);
                merged.Add((key, o.DeepClone()));
            }
            if (stored["dict"] is JsonArray old)
                foreach (var node in old)
                    if (node is JsonObject o && Str(o, "word") is { } w && merged.All(m => m.Key != WordKey(w)))
                        merged.Add((WordKey(w), o.DeepClone()));
            stored["dict"] = new JsonArray(merged.Select(m => m.Node).ToArray());
        }
        if (data["dictRemoved"] is JsonArray dictRemoved && stored["dict"] is JsonArray dict)
            foreach (var w in Strings(dictRemoved))
            {
                var key = WordKey(w);
                foreach (var gone in dict.Where(n => n is JsonObject o && Str(o, "word") is { } x && WordKey(x) == key).ToList())
                    dict.Remove(gone);
                dictTomb[key] = now;
            }

        var phraseTomb = Tombstones(stored, "phraseTombstones");
        if (data["phrases"] is JsonArray sentPhrases)
        {
            var merged = Strings(sentPhrases).Select(p => p.Trim()).Where(p => p.Length > 0 && Keep(phraseTomb, p, basedOn))
                .Distinct().ToList();
            if (stored["phrases"] is JsonArray old)
                merged.AddRange(Strings(old).Where(p => !merged.Contains(p)));
            stored["phrases"] = new JsonArray(merged.Take(MaxPhrases).Select(p => (JsonNode?)p).ToArray());
        }
        if (data["phrasesRemoved"] is JsonArray phrasesRemoved)
            foreach (var p in Strings(phrasesRemoved).Select(p => p.Trim()))
            {
                if (stored["phrases"] is JsonArray list)
                    foreach (var gone in list.Where(n => n is JsonValue v && v.TryGetValue<string>(out var s) && s.Trim() == p).ToList())
                        list.Remove(gone);
                phraseTomb[p] = now;
            }

        if (dictTomb.Count > 0) stored["dictTombstones"] = dictTomb;
        if (phraseTomb.Count > 0) stored["phraseTombstones"] = phraseTomb;
        a.ProfileUpdatedAt = now;
    }

    /// <summary>A sent entry is kept unless its tombstone is newer than the sender's last sync; kept, it
    /// loses the tombstone (it was added again).</summary>
    private static bool Keep(JsonObject tomb, string key, string? basedOn)
    {
        if (tomb[key] is not JsonValue v || !v.TryGetValue<string>(out var ts)) return true;
        if (basedOn is not null && string.CompareOrdinal(ts, basedOn) > 0) return false;
        tomb.Remove(key);
        return true;
    }

    private static JsonObject Tombstones(JsonObject stored, string key)
    {
        var map = stored[key] as JsonObject ?? new JsonObject();
        stored.Remove(key);
        return map;
    }

    private static string WordKey(string w) => w.Trim().ToLowerInvariant();

    private static IEnumerable<string> Strings(JsonArray arr) =>
        arr.OfType<JsonValue>().Select(v => v.TryGetValue<string>(out var s) ? s : null).OfType<string>();

    internal static string? Str(JsonObject? o, string key) =>
        o?[key] is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;

    // ── Misc ────────────────────────────────────────────────────────────────

    internal void AddFeedback(FeedbackEntry entry) => _feedback.Add(entry);

    internal string NextId(string prefix) => prefix + ++_seq;

    /// <summary>A fixed-width UTC timestamp, strictly increasing across calls (the client compares them as strings).</summary>
    internal string Stamp()
    {
        var now = DateTimeOffset.UtcNow;
        if (now <= _lastStamp) now = _lastStamp.AddMilliseconds(1);
        _lastStamp = now;
        return Iso(now);
    }

    internal static string Iso(DateTimeOffset t) =>
        t.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);

    internal static string RandomHex(int bytes) => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(bytes));

    private static string RandomString(string alphabet, int length) =>
        string.Create(length, alphabet, (span, abc) =>
        {
            for (var i = 0; i < span.Length; i++) span[i] = abc[RandomNumberGenerator.GetInt32(abc.Length)];
        });

    private static string B64(string s) => Base64Url.EncodeToString(Encoding.UTF8.GetBytes(s));
}

public sealed record FeedbackEntry(
    string Id, string Email, string Category, string Content, string? Contact, string? AppVersion, string? Platform);

internal sealed record SentCode(string Code, DateTimeOffset Expires, bool Used = false);

internal sealed record Unseen(string Id, string Role, string FriendName, int Days);

internal sealed record LanTicket(Account Account, string FromDeviceId, string ToDeviceId, DateTimeOffset Expires);

internal sealed class Transfer
{
    public required string Id;
    public required Account Account;
    public required string FromDeviceId, ToDeviceId, Filename, Mime;
    public required byte[] Content;
    public bool Delivered;
}

internal sealed class Device
{
    public required string Id;
    public required string Platform;
    public required string Name;
    public bool DirectTransfer;
    public DateTimeOffset LastSeen;
}

internal sealed class Account
{
    public required string Id, Email, Nickname, ReferralCode;
    public required DateTimeOffset CreatedAt;
    public string WeekStart = "", Today = "";
    public int UsedChars, RemainingChars, TodayChars, DictationCount, Refreshes;
    public long TotalChars, DurationSec;
    public readonly HashSet<string> ActiveDays = [];

    public Account? InvitedBy;
    public DateTimeOffset BoundAt;
    public bool Qualified, Rewarded;
    public DateTimeOffset? QualifiedAt;
    public int Rewards;
    public readonly List<Account> Friends = [];
    public readonly List<Unseen> Unseen = [];
    public DateTimeOffset BindDeadline => CreatedAt.AddDays(OpsState.BindWindowDays);

    public readonly List<Device> Devices = [];
    public readonly HashSet<string> Revoked = [];
    public (string Content, string FromDeviceId, string CreatedAt)? Clipboard;
    public readonly JsonObject Profile = new();
    public string? ProfileUpdatedAt;

    public readonly List<WsPeer> Links = [];
    public WsPeer? Asr;
}

/// <summary>One open WebSocket; sends are serialised because they may come from other requests.</summary>
internal sealed class WsPeer(WebSocket ws, string deviceId)
{
    private readonly SemaphoreSlim _send = new(1, 1);
    public WebSocket Socket { get; } = ws;
    public string DeviceId { get; } = deviceId;
    public volatile bool Preempted;

    public async Task SendAsync(string text)
    {
        await _send.WaitAsync().ConfigureAwait(false);
        try { await Socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None).ConfigureAwait(false); }
        catch (Exception e) when (e is WebSocketException or ObjectDisposedException or OperationCanceledException) { }
        finally { _send.Release(); }
    }
}
