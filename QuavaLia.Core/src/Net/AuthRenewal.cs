using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using QuavaLia.Core.Diagnostics;

namespace QuavaLia.Core.Net;

/// <summary>
/// Keeps the outbound access token from going stale. Three paths renew it: an age check before
/// sending (<see cref="EnsureFreshAsync"/>), a heal after a 401 (<see cref="HealAsync"/>), and a
/// fresh token the server hands back on a response header (<see cref="Adopt"/>).
/// Concurrent renewals for the same token share one attempt.
/// </summary>
public sealed class AuthRenewal
{
    public const string RefreshPath = "v1/auth/refresh";
    public const string RefreshedTokenHeader = "x-refreshed-token";

    /// Renew a token once its issued-at is this old.
    internal static readonly TimeSpan RenewAfter = TimeSpan.FromDays(7);

    /// The token's lifetime. Past this age the ensure path waits for the renewal instead of
    /// returning the old token.
    internal static readonly TimeSpan TokenTtl = TimeSpan.FromDays(30) - TimeSpan.FromMinutes(1);

    // Minimum gap between age-based renewal attempts, so a failing backend is not hammered.
    internal static readonly TimeSpan RetryGap = TimeSpan.FromMinutes(10);

    private readonly OpsHttp _http;
    private readonly TimeProvider _time;

    /// Guarded by the lock because renewals can be requested from different threads.
    private readonly object _lock = new();
    private DateTimeOffset _lastAttemptAt = DateTimeOffset.MinValue;
    private Task<string?>? _inflight;
    private string? _inflightToken;
    // Bumped per attempt; <see cref="StartHeal"/> stamps the task with it so its finalizer clears
    // only THAT attempt's inflight slot, never a newer attempt's.
    private int _inflightGen;
    /// The result of the most recent successful renewal, keyed by the token it replaced, so
    /// later callers holding the same rejected token adopt it instead of renewing again.
    private (string Was, string Now)? _lastRenewal;
    /// A token whose refresh was rejected by the server; it is not refreshed again.
    private string? _deadToken;

    /// Raised with (old,new) after a successful renewal, never under the lock.
    public event Action<string, string>? Renewed;

    internal AuthRenewal(OpsHttp http, TimeProvider? time)
    {
        _http = http;
        _time = time ?? TimeProvider.System;
    }

    /// Renews a token once its issued-at is at least <see cref="RenewAfter"/> old; otherwise the
    /// token is returned as-is. A token without a readable issued-at is returned unchanged.
    public async Task<string?> EnsureFreshAsync(string? token, CancellationToken ct = default)
    {
        if (string.IsNullOrEmpty(token)) return token;

        var issuedAt = IssuedAt(token);
        if (issuedAt is null) return token;
        var now = _time.GetUtcNow();
        var age = now - issuedAt.Value;
        if (age < RenewAfter)
            return token;

        // Choose (or join) the attempt under the lock, but do the network wait outside it.
        Task<string?> attempt;
        lock (_lock)
        {
            // Join a renewal already in flight for this token.
            if (_inflight is not null && _inflightToken == token)
                attempt = _inflight;
            else if (now - _lastAttemptAt < RetryGap)
                return token;    // a renewal was attempted just now — don't hammer the backend
            else
                attempt = StartHeal(token, afterRejection: false);
        }
        // Still within its lifetime: let the renewal run in the background and send with the
        // current token. Past it, wait for the renewal.
        if (age < TokenTtl)
            return token;
        return (await attempt.WaitAsync(ct).ConfigureAwait(false)) ?? token;
    }

    /// Starts a renewal attempt and registers it so any joining ensure can await it.
    private Task<string?> StartHeal(string token, bool afterRejection)
    {
        _lastAttemptAt = _time.GetUtcNow();
        _inflightToken = token;
        var gen = ++_inflightGen;
        Task<string?> attempt = Task.Run(async () =>
        {
            try
            {
                var fresh = await RefreshAsync(token, afterRejection).ConfigureAwait(false);
                lock (_lock)
                {
                    if (fresh is not null) _lastRenewal = (token, fresh);
                }
                return fresh;
            }
            finally
            {
                lock (_lock)
                {
                    if (_inflightGen == gen)
                    {
                        _inflight = null;
                        _inflightToken = null;
                    }
                }
            }
        });
        _inflight = attempt;
        return attempt;
    }

    /// Called when a send was just rejected with 401, so the token is dead regardless of its
    /// age: heal it and hand back what to retry with, or null. Concurrent 401s share one
    /// attempt; later callers adopt whatever the first one settled on.
    public Task<string?> HealAsync(string? failedToken)
    {
        if (string.IsNullOrEmpty(failedToken)) return Task.FromResult<string?>(null);

        lock (_lock)
        {
            // A renewal already in flight for this token — share it. The throttle is deliberately
            // NOT consulted here: blocking a 401 heal would leave the user with a dead request.
            if (_inflight is not null && _inflightToken == failedToken)
                return _inflight;

            // A renewal landed a moment ago for THIS token — adopt it rather than renew again.
            if (_lastRenewal is { Was: var was, Now: var now } && was == failedToken)
                return Task.FromResult<string?>(now);

            // This token's refresh was already rejected by the server; do not try again.
            if (failedToken == _deadToken)
            {
                _http.RaiseUnauthorized(failedToken);
                return Task.FromResult<string?>(null);
            }

            return StartHeal(failedToken, afterRejection: true);
        }
    }

    /// Picks up a token the server handed back on a response header. A no-op unless the host sends one.
    public void Adopt(HttpResponseMessage resp, string? sentToken)
    {
        if (string.IsNullOrEmpty(sentToken)) return;
        if (!resp.Headers.TryGetValues(RefreshedTokenHeader, out var values)) return;
        var fresh = values.FirstOrDefault()?.Trim();
        if (string.IsNullOrEmpty(fresh) || fresh == sentToken) return;

        AppLog.App.Information("auth: 响应头下发新凭证");
        Renewed?.Invoke(sentToken, fresh);
    }

    private async Task<string?> RefreshAsync(string? token, bool afterRejection)
    {
        // Tries the primary base first; the backup is tried only when the request itself fails.
        foreach (var @base in new[] { OpsEndpoint.PrimaryBase, OpsEndpoint.BackupBase })
        {
            try
            {
                var authoritative = @base == OpsEndpoint.PrimaryBase;
                using var req = new HttpRequestMessage(HttpMethod.Post, new Uri(@base, RefreshPath))
                {
                    Content = new StringContent("{}", Encoding.UTF8, "application/json"),
                };
                _http.Stamp(req, token);

                using var resp = await _http.Api.SendAsync(req).ConfigureAwait(false);
                var status = (int)resp.StatusCode;

                if (resp.IsSuccessStatusCode)
                {
                    var body = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var fresh = ParseAccessToken(body);
                    if (string.IsNullOrEmpty(fresh)) return null;

                    AppLog.App.Information("auth: 凭证已续期");
                    Renewed?.Invoke(token!, fresh!);
                    return fresh;
                }

                // A 401 from the primary, or a 404 after a rejection, means the token is dead:
                // remember it so it is not refreshed again, and report it as unauthorized.
                if (authoritative && (status == 401 || (status == 404 && afterRejection)))
                {
                    AppLog.App.Warning("auth: 续期被拒 HTTP {Status}", status);
                    lock (_lock)
                    {
                        _deadToken = token;
                    }
                    _http.RaiseUnauthorized(token);
                    return null;
                }

                AppLog.App.Warning("auth: 续期失败 HTTP {Status} {Host}", status, @base.Host);
                return null;
            }
            catch (Exception ex) when (ex is not OutOfMemoryException)
            {
                AppLog.App.Warning("auth: 续期请求失败 {Host} {Error}", @base.Host, ex.GetType().Name);
            }
        }

        return null;
    }

    private static string? ParseAccessToken(string body)
    {
        try
        {
            return (JsonNode.Parse(body)?["accessToken"] as JsonValue)?.TryGetValue<string>(out var t) == true
                ? t
                : null;
        }
        catch (JsonException) { return null; }
    }

    /// The `iat` of a dot-separated token (base64url JSON, middle segment), or `null`
    /// when it can't be read, in which case there is nothing to renew on schedule.
    internal static DateTimeOffset? IssuedAt(string token)
    {
        var parts = token.Split('.');
        if (parts.Length < 2) return null;
        try
        {
            var b64 = parts[1].Replace('-', '+').Replace('_', '/');
            b64 = b64.PadRight(b64.Length + (4 - b64.Length % 4) % 4, '=');
            var json = Encoding.UTF8.GetString(Convert.FromBase64String(b64));
            return (JsonNode.Parse(json)?["iat"] as JsonValue)?.TryGetValue<long>(out var iat) == true
                ? DateTimeOffset.FromUnixTimeSeconds(iat)
                : null;
        }
        catch (Exception ex) when (ex is FormatException or JsonException or ArgumentOutOfRangeException)
        {
            return null;
        }
    }
}
