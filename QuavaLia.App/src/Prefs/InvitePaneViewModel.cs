/*
 * Turns the referral overview held by ReferralStore into display properties for the invite page,
 * and runs its copy, share and bind-code actions. The constructor subscribes to referral, account
 * and language events and starts a first load. Each of these events, and changes to Loading or
 * ShowRecords, raises one blank-name change notification, so every computed property is read
 * again. The bind code is normalized as it is typed, and one submit runs at a time, guarded by
 * Binding. Dispose must be called to drop the event subscriptions.
 */
using System.ComponentModel;
using System.Globalization;
using System.Net.Http;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Account;
using QuavaLia.Core.Localization;
using QuavaLia.Core.Net;

namespace QuavaLia.App.Prefs;

/// <summary>
/// 邀请好友页 ViewModel。业务全归 Core 的 ReferralStore（拉总览、绑定上级邀请号）。
/// 可见字段——邀请号 / 福利链接 / 进度 / 统计 / 已邀请列表；可复制 / 分享。
/// </summary>
public sealed partial class InvitePaneViewModel : ObservableObject, IDisposable
{
    private readonly ReferralStore _referral;
    private readonly AccountStore _account;
    private readonly IClipboardService _clipboard;
    private readonly Action _goToAccount;
    private readonly Action<string> _showToast;

    public InvitePaneViewModel(
        ReferralStore referral,
        AccountStore account,
        IClipboardService clipboard,
        Action goToAccount,
        Action<string> showToast)
    {
        _referral = referral;
        _account = account;
        _clipboard = clipboard;
        _goToAccount = goToAccount;
        _showToast = showToast;

        // Through these handlers the stores and Strings keep this instance reachable until Dispose
        // removes them.
        _referral.Changed += OnReferralChanged;
        _account.PropertyChanged += OnAccountChanged;
        Strings.LanguageChanged += OnLanguageChanged;

        // Runs without awaiting, so the constructor returns at once; the page follows the load
        // through Loading and the store's Changed event.
        _ = LoadAsync();
    }

    private OpsReferralOverview? Overview => _referral.Overview;

    // ── 状态 ─────────────────────────────────────────────────

    public bool IsSignedIn => _account.IsSignedIn;
    public bool ShowNeedLogin => !IsSignedIn;
    public bool ShowMainPage => IsSignedIn && Overview is not null && !ShowRecords;
    public bool ShowRecordsPage => IsSignedIn && Overview is not null && ShowRecords;
    /// <summary>
    /// Of these five page flags, exactly one is true at a time. Signed out shows need-login. Once
    /// an overview exists, ShowRecords picks between the main and records pages. With no overview
    /// yet, the loading state stays up until a load has finished and LoadFailed is set.
    /// </summary>
    public bool ShowLoading => IsSignedIn && Overview is null && (Loading || !_referral.LoadFailed);
    public bool ShowFailed => IsSignedIn && Overview is null && !Loading && _referral.LoadFailed;

    [ObservableProperty]
    private bool _loading;

    [ObservableProperty]
    private bool _showRecords;

    /// <summary>
    /// The page flags read Loading and ShowRecords, so every binding is refreshed rather than a
    /// single property.
    /// </summary>
    partial void OnLoadingChanged(bool value) => RefreshAll();

    partial void OnShowRecordsChanged(bool value) => RefreshAll();

    // ── 主信息 ───────────────────────────────────────────────

    public string Code => Overview?.Code ?? "";
    public string Link => Overview?.Link ?? "";

    public bool HasInvitedBy => Overview?.InvitedBy is not null;
    public string InvitedByTitle =>
        Overview?.InvitedBy is { } by ? L.InviteInvitedBy(by.Name) : "";
    /// <summary>
    /// A positive RewardDays gives the granted text, and zero or less gives the void text.
    /// </summary>
    public string InvitedBySub => Overview?.InvitedBy is { } by
        ? (by.RewardDays > 0 ? L.InviteInvitedByGranted(by.RewardDays) : L.InviteInvitedByVoid)
        : "";

    // ── 统计 ─────────────────────────────────────────────────

    public string StatRegistered => Num(Overview?.Stats.Registered);
    public string StatQualified => Num(Overview?.Stats.Qualified);
    public string StatRewardedDays => Num(Overview?.Stats.RewardedDays);
    /// <summary>
    /// For example, a count of 5 renders as "5" followed by a space and the localized unit.
    /// </summary>
    public string StatRewardedDaysWithUnit => StatRewardedDays + " " + L.InviteDaysUnit;

    // ── 进度条 ───────────────────────────────────────────────

    public IReadOnlyList<bool> ProgressSegments
    {
        get
        {
            var o = Overview;
            if (o is null) return Array.Empty<bool>();
            // Builds one flag per segment. For example, with FriendsPerReward 3 and ProgressFilled
            // 2 the result is [true, true, false].
            return Enumerable.Range(0, o.FriendsPerReward).Select(i => i < ReferralStore.ProgressFilled(o)).ToList();
        }
    }

    /// <summary>
    /// Falls back to 3 segments while no overview is loaded.
    /// </summary>
    public int ProgressSegmentCount => Overview?.FriendsPerReward ?? 3;

    public string ProgressText => Overview is { } o ? ReferralStore.ProgressText(o) : "";

    // ── 绑定邀请号卡 ─────────────────────────────────────────

    public bool ShowBindCard => Overview is { InvitedBy: null, CanBind: true };

    private string _bindCode = "";
    public string BindCode
    {
        get => _bindCode;
        set
        {
            var n = ReferralStore.NormalizeCode(value); // 输入即转大写字母 + 数字，其余丢弃
            // A disallowed character leaves the normalized value unchanged, but the TextBox still
            // holds the raw text.
            if (n == _bindCode)
            {
                if (value != n) OnPropertyChanged(nameof(BindCode)); // 抑制额外字符——回写投影值以校正 TextBox
                return;
            }
            _bindCode = n;
            OnPropertyChanged(nameof(BindCode));
            // CanSubmitBind depends on the code length, so it is raised together with BindCode.
            OnPropertyChanged(nameof(CanSubmitBind));
        }
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanSubmitBind), nameof(BindButtonText), nameof(NotBinding))]
    private bool _binding;

    public bool NotBinding => !Binding;
    public bool CanSubmitBind => !Binding && BindCode.Length > 0;
    public string BindButtonText => Binding ? L.InviteBindSubmitting : L.InviteBindSubmit;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasBindNote))]
    private string _bindNote = ""; // 上级绑定/已绑提示（成功=奖励到账；错误=文案）

    public bool HasBindNote => BindNote.Length > 0;

    // ── 已邀请列表 ───────────────────────────────────────────

    public string RecordsSummary => Overview is { } o ? ReferralStore.RecordsSummary(o) : "";
    public bool HasFriends => Overview?.Friends is { Count: > 0 };
    public bool HasNoFriends => !HasFriends;

    public IReadOnlyList<InviteFriendItem> Friends
    {
        get
        {
            var o = Overview;
            if (o is null) return Array.Empty<InviteFriendItem>();
            // Only the first friend gets true for the last argument. The list is rebuilt on every
            // read.
            return o.Friends.Select((f, i) => InviteFriendItem.From(f, o.QualifyChars, i == 0)).ToList();
        }
    }

    // ── 命令 ─────────────────────────────────────────────────

    [RelayCommand]
    private void GoToAccount() => _goToAccount();

    [RelayCommand]
    private Task RetryAsync() => LoadAsync();

    [RelayCommand]
    private void OpenRecords() => ShowRecords = true;

    [RelayCommand]
    private void CloseRecords() => ShowRecords = false;

    [RelayCommand]
    private void CopyCode() => Copy(Code, L.InviteCodeCopied);

    [RelayCommand]
    private void CopyLink() => Copy(L.InviteShareText(Code, Link), L.InviteLinkCopied);

    /// <summary>
    /// Copies the same share text as CopyLink and differs only in the toast it shows.
    /// </summary>
    [RelayCommand]
    private void Share() => Copy(L.InviteShareText(Code, Link), L.InviteShareFallback);

    [RelayCommand]
    private async Task SubmitBindAsync()
    {
        var code = BindCode.Trim();
        // Ignores the call while a bind is running or when the code is empty.
        if (Binding || code.Length == 0) return;

        Binding = true;
        // Clears the previous outcome so a stale note is not shown during the request.
        BindNote = "";
        try
        {
            var outcome = await _referral.BindAsync(code);
            var note = ReferralStore.BindNote(outcome);
            BindNote = note;
            if (outcome.Ok)
            {
                // Goes through the BindCode setter, which also raises CanSubmitBind.
                BindCode = "";             // 绑定成功 → 输入框清空，改看上面的「已绑定」提示
                _showToast(note);
            }
            // Runs after every outcome the store returns, whether Ok or not, but not when one of
            // the caught exceptions is thrown.
            _account.Refresh(); // 绑定可能改了「成功邀请」计数 → 刷新账号卡
        }
        catch (Exception e) when (e is OpsException or HttpRequestException or OperationCanceledException)
        {
            // The listed request and cancellation errors become note text instead of leaving the
            // method.
            BindNote = PrefsErrors.Describe(e);
        }
        // Re-enables submitting after a returned outcome or a caught error.
        Binding = false;
    }

    // ── 加载 / 事件 ──────────────────────────────────────────

    private async Task LoadAsync()
    {
        // When signed out, Loading stays false and ShowNeedLogin covers the page.
        if (!_account.IsSignedIn) return;
        Loading = true;
        await _referral.RefreshAsync(force: true);
        Loading = false;
    }

    private void Copy(string? text, string toast)
    {
        // With no overview, Code is empty, so nothing is copied and no toast appears.
        if (string.IsNullOrEmpty(text)) return;
        _clipboard.SetText(text);
        _showToast(toast);
    }

    /// <summary>
    /// Uses invariant culture so the counts do not change form with the UI language, and shows a
    /// missing value as "0".
    /// </summary>
    private static string Num(int? n) => (n ?? 0).ToString(CultureInfo.InvariantCulture);

    private void OnReferralChanged() => RefreshAll();

    private void OnAccountChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only sign-in changes matter here. Other account properties are ignored.
        if (e.PropertyName is not nameof(AccountStore.IsSignedIn)) return;
        // 发在后台线程——调度回 UI 线程再动绑定
        System.Windows.Application.Current?.Dispatcher.BeginInvoke(() =>
        {
            // On sign-in or sign-out, resets to the main page, drops any bind note, then reloads
            // for the new account.
            ShowRecords = false;
            BindNote = "";
            RefreshAll();
            _ = LoadAsync();
        });
    }

    /// <summary>切语言 → 回 UI 线程让全部文案属性重新取值。</summary>
    private void OnLanguageChanged() =>
        System.Windows.Application.Current?.Dispatcher.BeginInvoke(RefreshAll);

    /// <summary>
    /// In WPF an empty property name marks every property as changed.
    /// </summary>
    private void RefreshAll() => OnPropertyChanged(string.Empty);

    /// <summary>Dispose —— 拆掉 Core 事件订阅，页面卸载后不泄露。</summary>
    public void Dispose()
    {
        // Removes the three subscriptions made in the constructor.
        _referral.Changed -= OnReferralChanged;
        _account.PropertyChanged -= OnAccountChanged;
        Strings.LanguageChanged -= OnLanguageChanged;
    }
}
