using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QuavaLia.App.Controls;
using QuavaLia.Core.Localization;

namespace QuavaLia.App.Shell;

/// <summary>The main window's sidebar as data: the account card (tier label, plan blurb, expiry
/// line), the candidate badge, the Pro card's usage line / progress / reset hint, and the menu and
/// footer commands. Account and settings open the preferences popup through
/// <see cref="OpenPrefs"/>, transfer is handed to the host through <see cref="OpenTransfer"/>;
/// help, feedback and star open externally via the shell.</summary>
public sealed partial class SidebarViewModel : ObservableObject
{
    private const string HomepageUrl = "https://www.app-home.example/";
    private const string HelpCenterUrl = "https://www.app-home.example/help/index.html";
    private const string FeedbackMailto = "mailto:support@app-home.example?subject=Product%20feedback";

    [ObservableProperty] private MainPage _selectedPage;

    /// <summary>Menu badge candidate tally, pushed in by <see cref="Composition.SidebarBinder"/>.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasCandidates))]
    private int _candidateCount;

    /// <summary>The viewer's membership tier for the account card.</summary>
    [ObservableProperty] private MembershipTier _tier;

    [ObservableProperty] private string _tierLabel = "";

    [ObservableProperty] private string _planBlurb = "";

    /// <summary>Pro card usage line; null hides both the line and its progress bar.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasUsage))]
    private string? _usageLine;

    /// <summary>The usage progress-bar fill, 0…1.</summary>
    [ObservableProperty] private double _usageProgress;

    /// <summary>True when the held quota is unlimited.</summary>
    [ObservableProperty] private bool _isUnlimited;

    /// <summary>Pro card reset hint; null hides the text row.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasResetHint))]
    private string? _resetHint;

    /// <summary>Account card expiry line; null hides it.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasExpiry))]
    private string? _expiryText;

    /// <summary>False hides the Pro card entirely.</summary>
    [ObservableProperty] private bool _isPaid;

    public bool HasCandidates => CandidateCount > 0;

    public bool HasUsage => UsageLine != null;

    public bool HasResetHint => ResetHint != null;

    public bool HasExpiry => ExpiryText != null;

    /// <summary>Opens the preferences popup at the given tab. Null in sample data; the commands
    /// then do nothing.</summary>
    public Action<PrefsTab>? OpenPrefs { get; set; }

    /// <summary>Asks the host to start a transfer. Null in sample data.</summary>
    public Action? OpenTransfer { get; set; }

    [RelayCommand] private void OpenAccount() => OpenPrefs?.Invoke(PrefsTab.Account);
    [RelayCommand] private void OpenSettings() => OpenPrefs?.Invoke(PrefsTab.Settings);
    [RelayCommand] private void Transfer() => OpenTransfer?.Invoke();

    /// <summary>反馈建议 — opens a mail to support.</summary>
    [RelayCommand] private static void Feedback() => OpenExternal(FeedbackMailto);

    /// <summary>帮助中心 — opens the help page.</summary>
    [RelayCommand] private static void Help() => OpenExternal(HelpCenterUrl);

    /// <summary>Opens the homepage.</summary>
    [RelayCommand] private static void Star() => OpenExternal(HomepageUrl);

    private static void OpenExternal(string url)
    {
        var info = new ProcessStartInfo(url) { UseShellExecute = true };
        Process.Start(info)?.Dispose();
    }

    /// <summary>Design-time / test sample data with the sidebar fully populated
    /// (candidate count 3, Pro badge, pro-card values).</summary>
    public static SidebarViewModel CreateSample() => new()
    {
        CandidateCount = 3,
        Tier = MembershipTier.Pro,
        TierLabel = L.SidebarMemberTitle(L.MembershipBadgePro),
        PlanBlurb = L.SidebarProBlurb,
        UsageLine = L.SidebarUsageCapped(used: 3280, limit: 20000),
        UsageProgress = 0.164,
        ResetHint = L.SidebarQuotaReset(days: 3),
        ExpiryText = L.SidebarMemberUntil("2026.10.06"),
        IsPaid = true
    };
}
