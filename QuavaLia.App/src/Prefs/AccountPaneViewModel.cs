/*
 * Backs the account preferences pane: signed-out users request an emailed six-digit code and
 * verify it, with an optional invite code, while signed-in users see their plan, their quota and a
 * gift-card wallet. Commands call AccountStore and ReferralStore and turn the caught network and
 * service errors into inline text, ErrorText for login and WalletMsg for the wallet. One Busy flag
 * is set by every async operation and gates the Can* checks and the button labels. Most shown
 * values are computed from the stores on each read, so store, referral and language events are
 * relayed as PropertyChanged, and Dispose must be called to detach those handlers.
 */
using System.ComponentModel;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Account;
using QuavaLia.Core.Localization;
using QuavaLia.Core.Net;

namespace QuavaLia.App.Prefs;

/// <summary>账号页 ViewModel:未登录 = 邮箱验证码登录;已登录 = 身份 +
/// 额度 +「我的账户」页内详情(订阅 / 礼品卡钱包 / 邀请裂变)。</summary>
public sealed partial class AccountPaneViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Pages opened through IShell.OpenUrl by the link commands; the help-center address is written
    /// inline in OpenHelpCenter instead.
    /// </summary>
    private const string PricingUrl = "https://www.product-site.example/#pricing";
    private const string GiftCardUrl = "https://www.product-site.example/gift-card.html";
    private const string PrivacyUrl = "https://www.product-site.example/support.html#privacy";
    private const string FeedbackMailto = "mailto:support@product-site.example?subject=Product%20feedback";

    private readonly AccountStore _account;
    private readonly ReferralStore _referral;
    private readonly IShell _shell;
    /// <summary>
    /// Callback supplied by the owner to show the invite UI; OpenInviteCommand only invokes it.
    /// </summary>
    private readonly System.Action _openInvite;

    public AccountPaneViewModel(AccountStore account, ReferralStore referral, IShell shell, System.Action openInvite)
    {
        _account = account; _referral = referral; _shell = shell; _openInvite = openInvite;
        Invite = new InviteCodeInput(referral);
        // Handlers are attached before the initial refresh so that changes raised by it are not
        // missed; the referral refresh is started without awaiting, so the constructor returns
        // before it completes.
        _account.PropertyChanged += OnAccountChanged;
        _referral.Changed += OnReferralChanged;
        Strings.LanguageChanged += OnLanguageChanged;
        _account.Refresh();
        _ = _referral.RefreshAsync(false);
    }

    /// <summary>未登录视图里的邀请码输入。</summary>
    public InviteCodeInput Invite { get; }

    /// <summary>
    /// The generated setters also raise notifications for the listed computed properties; a
    /// computed property that reads one of these fields must be listed, or bound controls will not
    /// re-evaluate it.
    /// </summary>
    [NotifyPropertyChangedFor(nameof(CanSendCode))]
    [ObservableProperty] private string _email = "";
    [NotifyPropertyChangedFor(nameof(CanVerify))]
    [ObservableProperty] private string _code = "";
    /// <summary>
    /// RedeemLabel and ActivateLabel also depend on Busy; they are raised in OnBusyChanged rather
    /// than listed here.
    /// </summary>
    [NotifyPropertyChangedFor(nameof(CanSendCode), nameof(CanVerify), nameof(CanRedeem), nameof(IsIdle))]
    [ObservableProperty] private bool _busy;
    [ObservableProperty] private bool _codeSent;
    [NotifyPropertyChangedFor(nameof(HasError))]
    [ObservableProperty] private string _errorText = "";
    [NotifyPropertyChangedFor(nameof(ShowAccountPage), nameof(ShowWalletPage))]
    [ObservableProperty] private bool _showWallet;
    [NotifyPropertyChangedFor(nameof(CanRedeem))]
    [ObservableProperty] private string _redeemCode = "";
    [NotifyPropertyChangedFor(nameof(HasWalletMsg))]
    [ObservableProperty] private string _walletMsg = "";
    [ObservableProperty] private bool _walletMsgIsError;
    [NotifyPropertyChangedFor(nameof(HasReferralNote))]
    [ObservableProperty] private string _referralNote = "";
    public bool HasReferralNote => ReferralNote.Length > 0;
    public bool InviteEntryVisible => _referral.EntryVisible;

    public bool IsSignedIn => _account.IsSignedIn;
    public bool IsIdle => !Busy;
    public bool ShowAccountPage => IsSignedIn && !ShowWallet;
    public bool ShowWalletPage => IsSignedIn && ShowWallet;
    public bool CanSendCode => !Busy && Email.Contains('@'); // AccountController 再校验冷却
    /// <summary>
    /// Only the trimmed length is checked, so " 123456 " passes and "12345" does not; the
    /// characters are not checked for digits.
    /// </summary>
    public bool CanVerify => !Busy && Code.Trim().Length == 6;

    public bool HasError => ErrorText.Length > 0;
    public string AccountEmail => _account.Email;
    public bool TrialBlocked => _account.TrialDeviceUsed;

    /// <summary>「我的账户」行的套餐文案:Pro/Ultra · 类型 · 到期日;free 或查额度未覆盖 → 免费版。</summary>
    public string PlanLabel
    {
        get
        {
            var e = _account.Entitlement;
            // A null entitlement or a null or "free" tier shows the free label; any other tier
            // that is not "ultra" is shown as Pro. An unknown PlanType adds no segment, e.g. tier
            // "pro", type "lifetime" and no expiry give "Pro · " followed by the lifetime text.
            if (e?.Tier is null or "free") return L.AccountPlanFree;
            var parts = new List<string> { e.Tier == "ultra" ? "Ultra" : "Pro" };
            switch (e.PlanType)
            {
                case "trial": parts.Add(L.AccountPlanTrial); break;
                case "monthly": parts.Add(L.AccountPlanMonthly); break;
                case "lifetime": parts.Add(L.AccountPlanLifetime); break;
            }
            var label = string.Join(" · ", parts);
            var expires = e.ExpiresAt;
            // 日期截取前 10 位(yyyy-MM-dd)
            if (expires is { Length: >= 10 }) label += "(" + L.AccountPlanUntil(expires[..10]) + ")";
            return label;
        }
    }

    /// <summary>「本期 已用 / 上限 字符」;null = 查额度没覆盖。</summary>
    public string? QuotaLine
    {
        get
        {
            var q = _account.Quota;
            // A null quota returns null, which hides the line via HasQuotaLine; Unlimited
            // overrides the counts, and missing used or limit values are shown as 0.
            return q is null ? null : L.AccountQuotaToday + ":" + (q.Unlimited ? L.AccountQuotaUnlimited : L.AccountQuotaUsage(q.UsedChars ?? 0, q.WeeklyLimitChars ?? 0));
        }
    }
    public bool HasQuotaLine => QuotaLine is not null; // 金卡区主行
    /// <summary>
    /// Empty when there are no cards; invariant culture keeps the digits plain whatever the UI
    /// language.
    /// </summary>
    public string CardsCount => _account.Cards.Count > 0 ? _account.Cards.Count.ToString(System.Globalization.CultureInfo.InvariantCulture) : ""; // 徽标纸色小胶囊
    /// <summary>钱包卡区 SubTitle:当前订阅 tier + 剩余天数。</summary>
    public string WalletEntitlementText
    {
        get
        {
            var e = _account.Entitlement;
            if (e?.Tier is null or "free") return L.AccountPlanFree;
            var tier = e.Tier == "ultra" ? "ULTRA" : "PRO";
            var expires = e.ExpiresAt;
            // The first ten characters are parsed as a local date at midnight; an unparseable or
            // short value falls back to the bare tier.
            if (expires is { Length: >= 10 } && DateTime.TryParseExact(expires[..10], "yyyy-MM-dd",
                    System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out var exp))
            {
                // Ceiling counts a partial day as a whole one, e.g. an expiry 36 hours away gives
                // 1.5 days and shows 2; a past date is clamped to 0.
                var days = Math.Max(0, (int)Math.Ceiling((exp - DateTime.Now).TotalDays));
                return L.WalletRemaining(tier, days);
            }
            return tier;
        }
    }

    public bool CanRedeem => !Busy && RedeemCode.Trim().Length > 0;
    public bool HasWalletMsg => WalletMsg.Length > 0;
    public string RedeemLabel => Busy ? L.AccountWalletActivating : L.WalletActivateBtn;
    public bool HasNoCards => _account.Cards.Count == 0;
    /// <summary>
    /// Each read filters the cards again and builds a new list, so HasPendingCards and
    /// PendingHeader each do their own pass.
    /// </summary>
    public IReadOnlyList<WalletCardItem> PendingCards => Items(true);
    public IReadOnlyList<WalletCardItem> ActivatedCards => Items(false);
    public bool HasPendingCards => PendingCards.Count > 0;
    public bool HasActivatedCards => ActivatedCards.Count > 0;
    public string ActivateLabel => Busy ? L.AccountWalletActivating : L.AccountWalletUse;
    public string PendingHeader => L.AccountWalletPendingSection + "(" + PendingCards.Count + ")";
    public string ActivatedHeader => L.AccountWalletActivatedSection + "(" + ActivatedCards.Count + ")";

    // ── 登录(错误走内联错误行) ──

    [RelayCommand]
    private async Task SendCodeAsync()
    {
        Busy = true; ErrorText = "";
        try
        {
            // A false result leaves CodeSent unchanged, so the code-entry step only appears after
            // a send the store reports as done.
            if (await _account.SendLoginCodeAsync(Email, default, true)) CodeSent = true;
        } // 冷却内 no-op
        catch (Exception ex) when (ex is OpsException or HttpRequestException or TaskCanceledException) { ErrorText = FriendlyError(ex); }
        Busy = false;
    }

    [RelayCommand]
    private async Task VerifyAsync()
    {
        Busy = true; ErrorText = "";
        try
        {
            // The invite is read before the call because it is reset on success; the note is shown
            // only when an invite was entered and the server returned a bind result.
            var invite = Invite.Code;
            var referralBind = await _account.VerifyLoginCodeAsync(Email, Code, invite); // 不返 referral 也算成功
            ReferralNote = invite.Length > 0 && referralBind is not null ? ReferralStore.BindNote(referralBind) : "";
            // Inputs are cleared only after success; on failure the code, the invite and CodeSent
            // are kept so the user can retry.
            Code = "";
            Invite.Reset();
            CodeSent = false;
        }
        catch (Exception ex) when (ex is OpsException or HttpRequestException or TaskCanceledException) { ErrorText = FriendlyError(ex); }
        Busy = false;
    }

    private void OnReferralChanged() => OnPropertyChanged(nameof(InviteEntryVisible));

    /// <summary>
    /// ShowWallet is reset in OnAccountChanged once the store reports IsSignedIn as false; here
    /// only the local messages are cleared.
    /// </summary>
    [RelayCommand] private void SignOut() { _account.SignOut(); WalletMsg = ""; ReferralNote = ""; }
    [RelayCommand] private void ManagePlan() => _shell.OpenUrl(PricingUrl);
    [RelayCommand] private void BuyGiftCard() => _shell.OpenUrl(GiftCardUrl);
    [RelayCommand] private void SendFeedback() => _shell.OpenUrl(FeedbackMailto);
    [RelayCommand] private void OpenPrivacy() => _shell.OpenUrl(PrivacyUrl);
    [RelayCommand] private void OpenHelpCenter() => _shell.OpenUrl("https://www.product-site.example/help/index.html");
    [RelayCommand] private void OpenWallet() => ShowWallet = true;
    [RelayCommand] private void OpenInvite() => _openInvite();
    [RelayCommand] private void CloseWallet() => ShowWallet = false;

    // ── 礼品卡钱包 ──

    [RelayCommand]
    private async Task RedeemAsync()
    {
        await RunWalletAsync(async () =>
        {
            // The code is passed as typed (only CanRedeem trims) and cleared only after success,
            // so a rejected code stays editable.
            var g = await _account.RedeemCardAsync(RedeemCode);
            RedeemCode = "";
            return g;
        });
    }

    [RelayCommand] private Task ActivateAsync(WalletCardItem item) => RunWalletAsync(() => _account.ActivateCardAsync(item.Card.Id));

    /// <summary>
    /// Not a command and not routed through RunWalletAsync: success shows no message and only
    /// errors set WalletMsg.
    /// </summary>
    public async Task DeleteCardAsync(WalletCardItem item)
    {
        Busy = true; WalletMsg = "";
        try { await _account.DeleteCardAsync(item.Card.Id); }
        catch (Exception ex) when (ex is OpsException or HttpRequestException or TaskCanceledException)
        { WalletMsg = PrefsErrors.Describe(ex); WalletMsgIsError = true; }
        Busy = false;
    }

    private async Task RunWalletAsync(Func<Task<OpsCardGrant>> action)
    {
        Busy = true; WalletMsg = "";
        try
        {
            var g = await action();
            // Any grant tier other than "ultra" is reported as PRO.
            WalletMsg = L.AccountWalletGrantOKTier(g.Tier == "ultra" ? "ULTRA" : "PRO", g.GrantDays);
            WalletMsgIsError = false;
        }
        catch (Exception ex) when (ex is OpsException or HttpRequestException or TaskCanceledException)
        { WalletMsg = PrefsErrors.Describe(ex); WalletMsgIsError = true; }
        Busy = false;
    }

    public void Dispose()
    {
        // Strings is static, so without unsubscribing its event would keep this view model alive.
        _account.PropertyChanged -= OnAccountChanged;
        _referral.Changed -= OnReferralChanged;
        Strings.LanguageChanged -= OnLanguageChanged;
    }

    private static string FriendlyError(Exception e)
        => e is OpsException { IsTrialDeviceUsed: true } ode ? (ode.ServerMessage ?? L.TrialDeviceUsed) + "\n" + L.TrialDeviceUsedHint : PrefsErrors.Describe(e);

    private IReadOnlyList<WalletCardItem> Items(bool pending)
        => _account.Cards.Where(c => (c.Status != "activated") == pending)
            .Select(c => new WalletCardItem(c, c.Tier ?? "pro", pending ? L.AccountWalletPendingSection : L.AccountWalletActivatedSection, pending)).ToList();

    private void OnAccountChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Cooldown ticks change nothing shown here, so they are dropped instead of refreshing
        // every binding each second.
        if (e.PropertyName is nameof(AccountStore.CodeCooldownSeconds) or nameof(AccountStore.CanSendCode)) return; // 倒计时别连累整页重建
        // Closing the wallet on sign-out makes the next sign-in start on the account page.
        if (e.PropertyName == nameof(AccountStore.IsSignedIn) && !_account.IsSignedIn) ShowWallet = false;
        // An empty property name tells bindings that all properties changed, since most of them
        // are computed from the store.
        OnPropertyChanged(string.Empty);
    }

    /// <summary>账号 C# 文案经 <see cref="L"/> 翻译:插字符串方法取新语言重拼,文案 XAML 走各自绑定。</summary>
    private void OnLanguageChanged()
    {
        // Localized texts are built in getters, so a full refresh rebuilds them in the new
        // language; the invite input refreshes its own texts.
        OnPropertyChanged(string.Empty);
        Invite.RefreshTexts();
    }

    partial void OnBusyChanged(bool value)
    {
        OnPropertyChanged(nameof(RedeemLabel));
        OnPropertyChanged(nameof(ActivateLabel));
    }
}
