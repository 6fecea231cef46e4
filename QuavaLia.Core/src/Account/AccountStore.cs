using System.ComponentModel;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Diagnostics;
using QuavaLia.Core.Localization;
using QuavaLia.Core.Net;

namespace QuavaLia.Core.Account;

/// <summary>In-memory account state + persisted access token. One instance shared
/// across windows; refresh runs off the store. PropertyChanged carries property names
/// ("Entitlement", "Quota"…) so any host can bind. When no token, SendCode/Verify are
/// the only calls possible.</summary>
public sealed class AccountStore : INotifyPropertyChanged, IQuotaGate
{
    public const string TokenSecretName = "ops.accessToken";
    public const string EmailSecretName = "ops.email";
    public static readonly TimeSpan CodeResendCooldown = TimeSpan.FromSeconds(60);

    /// <summary>Background callbacks may not run on the UI thread — Notify marshals
    /// through this context.</summary>
    private readonly SynchronizationContext? _sync;

    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>Global sign-in/out notification (main/mini use to refresh the other
    /// window). Raised on UI thread via Sync. Distinct from PropertyChanged("IsSignedIn")
    /// which only emits when the value changes.</summary>
    public event Action? SignedInChanged;
    private readonly OpsApi _api;
    private readonly ISecretStore _secrets;
    private readonly TimeProvider _time;

    private string? _token; private string _email;
    private OpsEntitlement? _entitlement; private OpsQuota? _quota;
    // Serializes the sign-in state machine: the 401 observer may fire on a
    // thread-pool thread concurrently with SignOut on the UI thread.
    private readonly object _bgLock = new();
    private readonly object _signLock = new();
    private Task _background = Task.CompletedTask;
    private IReadOnlyList<OpsCard> _cards = Array.Empty<OpsCard>();
    private DateTimeOffset _codeCooldownUntil = DateTimeOffset.MinValue;
    private ITimer? _cooldownTimer;

    public AccountStore(OpsApi api, ISecretStore secrets, TimeProvider? time = null)
    {
        _api = api; _secrets = secrets; _time = time ?? TimeProvider.System;
        // Captured on the constructing thread.
        _sync = SynchronizationContext.Current;
        _token = NullIfEmpty(secrets.Get(TokenSecretName));
        _email = secrets.Get(EmailSecretName) ?? "";
        api.Http.Unauthorized += HandleUnauthorized;
        api.Http.Auth.Renewed += AdoptRenewedToken;
    }

    public string? AccessToken => _token;
    public bool IsSignedIn => _token != null;
    public string Email => _email;
    public OpsEntitlement? Entitlement => _entitlement;
    public OpsQuota? Quota => _quota;
    public IReadOnlyList<OpsCard> Cards => _cards;
    public bool TrialDeviceUsed => _entitlement?.TrialDeviceUsed == true;
    public int CodeCooldownSeconds
    {
        get { var rem = _codeCooldownUntil - _time.GetUtcNow(); return rem <= TimeSpan.Zero ? 0 : (int)Math.Ceiling(rem.TotalSeconds); }
    }
    public bool CanSendCode => CodeCooldownSeconds == 0;

    // --- Sidebar-specific lenient accessors -----

    /// <summary>Lenient tier string as reported by the server ("free"/"pro"/"ultra"/unknown).
    /// Distinct from <see cref="Tier"/> (strict enum).</summary>
    public string? TierName => _entitlement?.Tier;

    /// <summary>Strongly-typed tier; the enum default when signed out or the wire string is unknown.</summary>
    public MembershipTier Tier => MembershipTiers.Parse(_entitlement?.Tier).GetValueOrDefault();

    /// <summary>True when the account's tier is anything but free — drives the Sidebar
    /// "会员中心" ↔ "充值" pill swap.</summary>
    public bool IsPaid => (_entitlement?.Tier ?? "free") != "free";

    /// <summary>Caption under the membership card pills — price + entitlement summary
    /// per tier.</summary>
    public string PlanCardBlurb => _entitlement?.Tier switch
    {
        "ultra" => L.SidebarUltraBlurb,
        "pro" => L.SidebarProBlurb,
        _ => L.SidebarFreeBlurb,
    };

    /// <summary>Tier chip shown at the right end of the account row
    /// (免费 / Pro / Ultra).</summary>
    public string TierChip => _entitlement?.Tier switch
    {
        null or "free" => L.SidebarFreeChip,
        "ultra" => "Ultra",
        _ => "Pro",
    };

    /// <summary>Title row of the member card: the free title, or the member title
    /// for Pro / Ultra.</summary>
    public string PlanCardTitle => _entitlement?.Tier switch
    {
        null or "free" => L.SidebarFreeTitle,
        var t => L.SidebarMemberTitle(t == "ultra" ? "Ultra" : "Pro"),
    };

    /// <summary>Entitlement expiry as "2027.01.01" (null for free or without a usable
    /// expiry) — feeds the member-settings panel's "到期时间" row.</summary>
    public string? PlanExpiryDate => _entitlement is { Tier: not null and not "free", ExpiresAt: { Length: >= 10 } } ent
        ? ent.ExpiresAt![..10].Replace('-', '.')
        : null;
    public string? PlanExpiryChip => PlanExpiryDate is { } d ? L.SidebarMemberUntil(d) : null;
    public string? UsageLine => _quota is null ? null : _quota.Unlimited
        ? L.SidebarUsageUnlimited(_quota.UsedChars ?? 0)
        : _quota.WeeklyLimitChars is { } limit ? L.SidebarUsageCapped(_quota.UsedChars ?? 0, limit) : null;
    public bool UsageIsUnlimited => _quota?.Unlimited == true;
    public double? UsageFraction
    {
        get
        {
            if (_quota is not { Unlimited: false, WeeklyLimitChars: > 0 } q) return null;
            return Math.Clamp((double)(q.UsedChars ?? 0) / q.WeeklyLimitChars!.Value, 0.0, 1.0);
        }
    }
    public int? ResetDays => _quota?.WeekStart is { } ws ? DaysUntilReset(ws, _time.GetUtcNow()) : null;
    public string? ResetReminder
    {
        get { var q = _quota; return q is null || ResetDays is not { } d ? null : q.Unlimited ? L.SidebarCountReset(d) : L.SidebarQuotaReset(d); }
    }


    public async Task<bool> SendLoginCodeAsync(string email, CancellationToken ct = default, bool ignoreCooldown = false)
    {
        var mail = email.Trim();
        if (!mail.Contains('@') || !ignoreCooldown && !CanSendCode) return false;
        await _api.SendLoginCodeAsync(mail, ct).ConfigureAwait(false);
        _codeCooldownUntil = _time.GetUtcNow() + CodeResendCooldown;
        StartCooldownTicker();
        Notify(nameof(CodeCooldownSeconds), nameof(CanSendCode));
        return true;
    }

    /// <summary>Verifies the code; on success persists the session and refreshes the
    /// account. Returns the referral bind result when an invite code was bound.</summary>
    public async Task<OpsReferralBind?> VerifyLoginCodeAsync(string email, string code, string? inviteCode = null, CancellationToken ct = default)
    {
        var mail = email.Trim();
        var r = await _api.VerifyLoginCodeAsync(mail, code.Trim(), inviteCode, ct).ConfigureAwait(false);
        _secrets.Set(TokenSecretName, r.AccessToken);
        _secrets.Set(EmailSecretName, mail);
        _token = r.AccessToken; _email = mail;
        if (r.Entitlement is { } ent) _entitlement = ent;
        _codeCooldownUntil = DateTimeOffset.MinValue;
        AppLog.App.Information("account: signed in");
        NotifySignIn(); NotifyAccount(); RaiseSignedInChanged();
        await RefreshAsync(ct).ConfigureAwait(false);
        return string.IsNullOrWhiteSpace(inviteCode) ? null : r.Referral;
    }

    /// <summary>Explicit sign-out: clears the token, the email and the account state.</summary>
    public void SignOut() => ClearSignIn(keepEmail: false);

    private void ClearSignIn(bool keepEmail, string? onlyIfToken = null)
    {
        bool wasSigned;
        lock (_signLock)
        {
            if (onlyIfToken != null && _token != onlyIfToken) return;  // stale 401 vs renewed session
            wasSigned = _token != null;
            _secrets.Delete(TokenSecretName);
            _token = null;
            if (!keepEmail) { _secrets.Delete(EmailSecretName); _email = ""; }
            _entitlement = null; _quota = null; _cards = Array.Empty<OpsCard>();
        }
        NotifySignIn(); NotifyAccount();
        if (wasSigned) { AppLog.App.Information("account: signed out"); RaiseSignedInChanged(); }
    }

    public async Task RefreshAsync(CancellationToken ct = default)
    {
        if (!IsSignedIn) { _entitlement = null; _quota = null; _cards = Array.Empty<OpsCard>(); NotifyAccount(); return; }
        var me = _api.FetchMeAsync(ct);
        var quota = _api.FetchQuotaAsync(ct);
        var cards = _api.FetchCardsAsync(ct);
        await Task.WhenAll(Quiet(me), Quiet(quota), Quiet(cards)).ConfigureAwait(false);
        if (!IsSignedIn) return;  // signed out/expired mid-flight (any read may have 401'd)
        if (me is { IsCompletedSuccessfully: true, Result.Entitlement: { } ent }) _entitlement = ent;
        if (quota.IsCompletedSuccessfully) _quota = quota.Result;
        if (cards.IsCompletedSuccessfully) _cards = cards.Result;
        NotifyAccount();
    }

    public void Refresh() => RunBackground(() => RefreshAsync());

    public async Task<OpsCardGrant> RedeemCardAsync(string code, CancellationToken ct = default)
    {
        var grant = await _api.RedeemCardAsync(code.Trim(), ct).ConfigureAwait(false);
        await RefreshAsync(ct).ConfigureAwait(false);
        return grant;
    }

    public async Task<OpsCardGrant> ActivateCardAsync(string cardId, CancellationToken ct = default)
    {
        var grant = await _api.ActivateCardAsync(cardId, ct).ConfigureAwait(false);
        await RefreshAsync(ct).ConfigureAwait(false);
        return grant;
    }

    public async Task DeleteCardAsync(string cardId, CancellationToken ct = default)
    {
        await _api.DeleteCardAsync(cardId, ct).ConfigureAwait(false);
        await RefreshAsync(ct).ConfigureAwait(false);
    }

    // --- IQuotaGate ---
    public bool CanDictateNow()
    {
        RefreshQuotaForGate();
        return _quota is null || _quota.HasRemaining;
    }

    public QuotaWallKind CurrentWallKind()
    {
        if (_quota?.FreePeriodOver == true) return QuotaWallKind.FreePeriodEnded;
        return _entitlement?.Tier == "pro" ? QuotaWallKind.Pro : QuotaWallKind.Free;
    }

    public void CommitDictation(int chars)
    {
        if (chars <= 0 || !IsSignedIn) return;
        if (_quota is { Unlimited: false } q)
        {
            _quota = q.WithRemainingChars(Math.Max(0, (q.RemainingChars ?? 0) - chars));
            NotifyAccount();
        }
        RunBackground(async () => { await _api.ReportCommittedCharsAsync(chars).ConfigureAwait(false); await RefreshQuotaAsync().ConfigureAwait(false); });
    }

    public void MarkExhausted(bool freePeriodEnded)
    {
        var q = _quota; if (q is null) return;
        if (!q.Unlimited) q = q.WithRemainingChars(0);
        if (freePeriodEnded) q = q with { FreeAccessEnded = true };
        _quota = q; NotifyAccount();
    }

    // --- 401 handling ---
    public void HandleUnauthorized(string failedToken)
    {
        lock (_signLock) { if (_token == null || _token != failedToken) return; }  // stale 401 vs renewed session
        ClearSignIn(keepEmail: true, onlyIfToken: failedToken);
    }
    private void AdoptRenewedToken(string oldToken, string newToken)
    {
        lock (_signLock)
        {
            if (_token != oldToken) return;
            _secrets.Set(TokenSecretName, newToken);
            _token = newToken;
        }
        NotifySignIn();
    }

    // --- Quota correction on dictation gates ---
    private void RefreshQuotaForGate()
    {
        if (!IsSignedIn) return;
        RunBackground(RefreshQuotaAsync);
    }

    private async Task RefreshQuotaAsync()
    {
        try
        {
            var q = await _api.FetchQuotaAsync().ConfigureAwait(false);
            if (!IsSignedIn) return;
            _quota = q; NotifyAccount();
        }
        catch (Exception ex) when (ex is OpsException or HttpRequestException or OperationCanceledException) { }
    }

    // Tracks all background work so WhenIdleAsync can wait for it; capture-thread
    // callers never await this, so it cannot stall a dictation session.
    private void RunBackground(Func<Task> work)
    {
        lock (_bgLock)
        {
            var previous = _background;
            var next = Task.Run(async () =>
            {
                try { await work().ConfigureAwait(false); }
                catch (Exception ex) { AppLog.App.Warning("account: 后台刷新失败 {Error}", ex.GetType().Name); }
            });
            _background = Task.WhenAll(previous, next);  // WhenAll never rejects
        }
    }

    /// <summary>Completes once all background work started so far has finished.</summary>
    internal Task WhenIdleAsync() { lock (_bgLock) return _background; }

    private void StartCooldownTicker()
    {
        _cooldownTimer?.Dispose();
        _cooldownTimer = _time.CreateTimer(_ =>
        {
            Notify(nameof(CodeCooldownSeconds), nameof(CanSendCode));
            if (CodeCooldownSeconds == 0) { _cooldownTimer?.Dispose(); _cooldownTimer = null; }
        }, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
    }

    private static readonly TimeSpan BeijingOffset = TimeSpan.FromHours(8);
    internal static int? DaysUntilReset(string weekStart, DateTimeOffset now)
    {
        if (!DateTime.TryParseExact(weekStart, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out var start)) return null;
        var next = new DateTimeOffset(start.AddDays(7), BeijingOffset);  // weekStart is Beijing-anchored, not UTC
        var seconds = (next - now).TotalSeconds;
        return seconds <= 0 ? null : (int)Math.Ceiling(seconds / 86400);
    }

    private static async Task Quiet(Task t) { try { await t.ConfigureAwait(false); } catch (Exception) { } }
    private static string? NullIfEmpty(string? s) => string.IsNullOrEmpty(s) ? null : s;
    private void NotifySignIn() => Notify(nameof(IsSignedIn), nameof(AccessToken), nameof(Email));
    private void NotifyAccount() => Notify(nameof(Entitlement), nameof(Quota), nameof(Cards), nameof(TrialDeviceUsed),
        // The derived accessors are computed from Entitlement/Quota, so a refresh must
        // notify them too or bound views would stay stale.
        nameof(TierName), nameof(Tier), nameof(IsPaid), nameof(PlanCardBlurb),
        nameof(UsageLine), nameof(UsageIsUnlimited), nameof(UsageFraction), nameof(ResetDays), nameof(ResetReminder),
        nameof(TierChip), nameof(PlanCardTitle), nameof(PlanExpiryDate), nameof(PlanExpiryChip));

    private void RaiseSignedInChanged()
    {
        var handler = SignedInChanged;
        if (handler is null) return;
        if (_sync is null || SynchronizationContext.Current == _sync) handler();
        else _sync.Post(_ => handler(), null);
    }

    private void Notify(params string[] names)
    {
        var handler = PropertyChanged;
        if (handler is null) return;
        if (_sync is null || SynchronizationContext.Current == _sync)
        {
            foreach (var n in names) handler(this, new PropertyChangedEventArgs(n));
            return;
        }
        _sync.Post(_ => { foreach (var n in names) handler(this, new PropertyChangedEventArgs(n)); }, null);
    }
}
