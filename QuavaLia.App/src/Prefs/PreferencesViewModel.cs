using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using QuavaLia.App.Shell;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Account;

using QuavaLia.Core.Localization;

namespace QuavaLia.App.Prefs;

/// ViewModel for the preferences shell. Holds the per-tab selection, owns the window title,
/// and owns the one command that belongs to the window itself — opening the help center.
/// Whether the Invite entry shows is decided by ReferralStore; it does not gate on login.
public sealed partial class PreferencesViewModel : ObservableObject
{
    public const string HelpCenterUrl = "https://www.quavalia.example/help/index.html";

    private readonly IShell _shell;
    private readonly ReferralStore _referral;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Title))]
    private PrefsTab _selectedTab;

    public PreferencesViewModel(IShell shell, ReferralStore referral, PrefsTab initialTab)
    {
        _shell = shell;
        _referral = referral;
        _selectedTab = initialTab;
    }

    public bool InviteEntryVisible => _referral.EntryVisible;

    public void RefreshInviteEntry()
    {
        OnPropertyChanged(nameof(InviteEntryVisible));
    }

    public string Title => SelectedTab switch
    {
        PrefsTab.Account => L.PrefsTabAccount,
        PrefsTab.Invite => L.InviteTitle,
        PrefsTab.Devices => L.PrefsTabDevices,
        PrefsTab.Settings => L.PrefsTabSettings,
        PrefsTab.Experimental => L.SettingsExperimentalTitle,
        PrefsTab.Personalization => L.PrefsTabPersonalization,
        PrefsTab.About => L.PrefsTabAbout,
        PrefsTab.ReleaseNotes => L.PrefsTabReleaseNotes,
        _ => "",
    };

    [RelayCommand]
    private void OpenHelpCenter() => _shell.OpenUrl(HelpCenterUrl);

    public void RefreshTitle()
    {
        OnPropertyChanged(nameof(Title));
    }
}
