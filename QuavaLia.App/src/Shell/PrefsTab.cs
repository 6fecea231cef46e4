namespace QuavaLia.App.Shell;

/// <summary>
/// Preferences window sidebar tab.
/// </summary>
public enum PrefsTab
{
    Account,
    Invite,
    Devices,
    Settings,
    Experimental,
    Personalization,
    About,
    ReleaseNotes,
}
