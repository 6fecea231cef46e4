/*
 * Switches the app's color-token dictionary between light and dark, following the Windows app
 * theme when the mode is System. Apply stores the mode, subscribes to system preference changes
 * once and calls Refresh. Refresh swaps or inserts the token dictionary in the application's
 * merged dictionaries and raises ThemeChanged only when it actually changes it.
 */
using System.Windows;

namespace QuavaLia.App.Theme;

public static class ThemeManager
{
    static readonly Uri LightUri = new(
        "pack://application:,,,/QuavaLia;component/Theme/Tokens.Light.xaml");
    static readonly Uri DarkUri = new(
        "pack://application:,,,/QuavaLia;component/Theme/Tokens.Dark.xaml");

    const string PersonalizeKey = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";

    static AppearanceMode _mode = AppearanceMode.Light;
    static bool _listening;

    public static AppearanceMode Mode => _mode;
    public static bool IsDark { get; private set; }

    public static event Action<bool>? ThemeChanged;

    public static void Apply(AppearanceMode mode)
    {
        _mode = mode;
        if (mode == AppearanceMode.System && !_listening)
        {
            // Subscribed once and never removed; the handler ignores events while the mode is not
            // System.
            Microsoft.Win32.SystemEvents.UserPreferenceChanged += OnUserPreferenceChanged;
            _listening = true;
        }
        Refresh();
    }

    static void OnUserPreferenceChanged(
        object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
    {
        if (_mode != AppearanceMode.System ||
            e.Category != Microsoft.Win32.UserPreferenceCategory.General) return;
        // Refresh is marshalled onto the application dispatcher before it touches resources.
        Application.Current?.Dispatcher.BeginInvoke(Refresh);
    }

    static void Refresh()
    {
        var dark = _mode switch
        {
            AppearanceMode.Dark => true,
            AppearanceMode.System => SystemPrefersDark(),
            _ => false,
        };

        var app = Application.Current;
        if (app is null) return;

        var merged = app.Resources.MergedDictionaries;
        var index = -1;
        // Finds the first merged dictionary loaded from either token file, matched by the end of
        // its source path.
        for (var i = 0; i < merged.Count; i++)
        {
            var source = merged[i].Source?.OriginalString ?? "";
            if (source.EndsWith("Tokens.Light.xaml", StringComparison.OrdinalIgnoreCase) ||
                source.EndsWith("Tokens.Dark.xaml", StringComparison.OrdinalIgnoreCase))
            {
                index = i;
                break;
            }
        }

        // Same source twice would leave a stale ResourceDictionary cached.
        if (index >= 0 && dark == IsDark) return;

        var replacement = new ResourceDictionary { Source = dark ? DarkUri : LightUri };
        if (index >= 0)
        {
            merged[index] = replacement;
        }
        else
        {
            // With no token dictionary present, the new one goes first so that later merged
            // dictionaries can still override its keys.
            merged.Insert(0, replacement);
        }

        IsDark = dark;
        ThemeChanged?.Invoke(dark);
    }

    public static bool SystemPrefersDark()
    {
        try
        {
            using var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(PersonalizeKey);
            // An AppsUseLightTheme value of 0 means dark; a missing key or a non-integer value
            // counts as light.
            return key?.GetValue("AppsUseLightTheme") is int light && light == 0;
        }
        catch (System.Security.SecurityException)
        {
            return false;
        }
    }
}
