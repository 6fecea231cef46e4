/*
 * Builds the home page's bindable state from a HistoryStore, Preferences and ReferralStore, and
 * forwards four commands to Actions supplied by the caller. RefreshStats computes HomeStats and
 * HomeActivity from the history entries and keeps them in _stats and _activity. It also rebuilds
 * the heatmap cells, the month labels and the three recent items. ApplyNumbers turns the kept
 * totals into formatted strings scaled by the current RevealTime, and an animation calls
 * SetRevealTime to re-apply them each frame. RefreshText fills the text that depends on language
 * and hotkeys, and history, referral, language and hotkey-preference changes re-run the matching
 * refresh through Post.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QuavaLia.Core.Account;
using QuavaLia.Core.Diagnostics;
using QuavaLia.Core.Hotkey;
using QuavaLia.Core.Localization;
using QuavaLia.Core.Storage;

namespace QuavaLia.App.Pages.ViewModels;

/// <summary>
/// 首页视图模型：统计卡片、活跃热力图、最近记录、快捷键提示与邀请入口。
/// </summary>
public sealed partial class HomePageViewModel : PageViewModel
{
    private readonly HistoryStore _history;
    private readonly Preferences _prefs;
    private readonly Action _checkForUpdates;
    private readonly Action _openSettings;
    private readonly Action _showHistory;
    private readonly Action _openInvite;
    private readonly ReferralStore _referral;
    /// <summary>
    /// These hold the last computed results so ApplyNumbers can re-scale them on every reveal frame
    /// without reading history again; both stay null until RefreshStats runs.
    /// </summary>
    private HomeStats? _stats;
    private HomeActivity? _activity;

    public HomePageViewModel(
        HistoryStore history,
        Preferences prefs,
        ReferralStore referral,
        Action checkForUpdates,
        Action openSettings,
        Action showHistory,
        Action openInvite)
    {
        _history = history;
        _prefs = prefs;
        _referral = referral;
        _checkForUpdates = checkForUpdates;
        _openSettings = openSettings;
        _showHistory = showHistory;
        _openInvite = openInvite;
        // The handler is attached before the initial read and before RefreshAsync starts, so a
        // Changed raised by that refresh still updates ShowInvite.
        _referral.Changed += () => Post(() => ShowInvite = _referral.EntryVisible);
        ShowInvite = _referral.EntryVisible;
        _referral.RefreshAsync(false);
        _history.Changed += () => Post(RefreshStats);
        _prefs.PropertyChanged += OnPrefsChanged;
        // A language switch reruns both refreshes, since the hero title and version text come from
        // RefreshText while month labels and unit strings are produced on the RefreshStats path.
        Strings.LanguageChanged += () => Post(() =>
    {
        RefreshText();
        RefreshStats();
    });
        // Until RefreshStats has stored _stats and _activity, ApplyNumbers leaves the numeric
        // strings at their "0" defaults.
        RefreshText();
        RefreshStats();
    }

    [ObservableProperty]
    private string _heroTitle = "";
    [ObservableProperty]
    private string _totalCharacters = "0";
    [ObservableProperty]
    private string _savedHours = "";
    [ObservableProperty]
    private string _savedHoursUnit = "";
    [ObservableProperty]
    private string _savedMinutes = "0";
    [ObservableProperty]
    private string _savedMinutesUnit = "";
    [ObservableProperty]
    private bool _showSavedHours;
    [ObservableProperty]
    private string _charsPerMinute = "0";
    [ObservableProperty]
    private string _daysUsed = "0";

    [ObservableProperty]
    private string _dictationCount = "0";

    [ObservableProperty]
    private string _dictationMinutes = "0";

    /// <summary>
    /// Horizontal distance per week column; MonthLabels multiplies it by the column index, so a
    /// label for column 4 sits at Left 80.
    /// </summary>
    public const double HeatCellPitch = 20;

    [ObservableProperty]
    private IReadOnlyList<HeatWeek> _heatWeeks = Array.Empty<HeatWeek>();
    [ObservableProperty]
    private IReadOnlyList<HeatMonth> _heatMonths = Array.Empty<HeatMonth>();

    [ObservableProperty]
    private string _currentStreak = "0";
    [ObservableProperty]
    private string _longestStreak = "0";

    [ObservableProperty]
    private bool _showInvite;

    [ObservableProperty,
     NotifyPropertyChangedFor(nameof(HasRecent))]
    private IReadOnlyList<RecentItem> _recent = Array.Empty<RecentItem>();

    public bool HasRecent => Recent.Count > 0;

    [ObservableProperty]
    private IReadOnlyList<string> _dictationKeys = Array.Empty<string>();

    [ObservableProperty,
     NotifyPropertyChangedFor(nameof(HasTranslateHotkey))]
    private IReadOnlyList<string>? _translateKeys;

    /// <summary>
    /// RefreshText sets TranslateKeys only when HotkeyConfigTranslate is non-null, so null here
    /// means no translate hotkey.
    /// </summary>
    public bool HasTranslateHotkey => TranslateKeys is not null;

    [ObservableProperty]
    private IReadOnlyList<string>? _dictationAltKeys;

    [ObservableProperty]
    private IReadOnlyList<string>? _translateAltKeys;

    [ObservableProperty]
    private string _versionText = "";

    /// 揭晓秒数；揭晓动画每帧推进。
    [ObservableProperty]
    private double _revealTime = HomeReveal.Total;

    [RelayCommand]
    private void CheckForUpdates() => _checkForUpdates();

    [RelayCommand]
    private void OpenSettings() => _openSettings();

    [RelayCommand]
    private void ShowHistory() => _showHistory();

    [RelayCommand]
    private void OpenInvite() => _openInvite();

    private void OnPrefsChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only properties that Preferences.HotkeySlotOf maps to a slot cause a text refresh; other
        // preference changes are ignored.
        if (Preferences.HotkeySlotOf(e.PropertyName) is not null)
        {
            Post(RefreshText);
        }
    }

    private void RefreshStats()
    {
        var entries = _history.Entries;
        var now = DateTimeOffset.Now;
        _stats = HomeStats.Compute(entries);
        // The field is assigned together with the local so the later ApplyNumbers call works on
        // this same result.
        var activity = _activity = HomeActivity.Compute(entries, now);
        var cols = activity.Weeks.Count;
        // Each day cell carries its week's column index i and the total column count cols next to
        // its level.
        HeatWeeks = activity.Weeks
            .Select((w, i) => new HeatWeek(w
                .Select(d => new HeatDay(d.Level, i, cols)).ToList()))
            .ToList();
        HeatMonths = MonthLabels(activity);
        ApplyNumbers();
        // Takes the first three entries in the order HistoryStore.Entries yields them.
        Recent = entries.Take(3)
            .Select(e =>
            {
                // Local time in a fixed 24-hour pattern, independent of the UI language.
                var t = e.Timestamp.ToLocalTime()
                    .ToString("HH:mm", CultureInfo.InvariantCulture);
                // meta = "HH:mm"，有应用名时追加 " · 应用名"
                var meta = string.IsNullOrEmpty(e.AppName) ? t : $"{t} · {e.AppName}";
                // Falls back to RawText when CleanedText is null or empty.
                var line = string.IsNullOrEmpty(e.CleanedText)
                    ? e.RawText
                    : e.CleanedText;
                // Collapses each line break and its surrounding whitespace into one space, e.g. "
                // hi\n  there " becomes "hi there".
                line = Regex.Replace(line.Trim(), @"\s*\n\s*", " ");
                return new RecentItem(meta, line);
            }).ToList();
    }

    /// 首页揭晓秒数；揭晓动画每帧推进，数字随之滚动。
    public void SetRevealTime(double seconds)
    {
        // Only the upper bound is clamped: values above HomeReveal.Total become Total, smaller
        // ones pass through.
        RevealTime = Math.Min(seconds, HomeReveal.Total);
        ApplyNumbers();
    }

    private void ApplyNumbers()
    {
        if (_stats is not { } stats || _activity is not { } a)
        {
            return;
        }
        // Characters, saved time, speed and dictation minutes follow the Stats progress; days
        // used, dictation count and streaks below follow the Activity progress.
        var statsProgress = HomeReveal.Stats(RevealTime);
        TotalCharacters = N(HomeReveal.Scale(stats.TotalCharacters, statsProgress));
        // 节省时长 ≥ 1h 拆成 `3h 25m`（主数字 + 小分钟）
        var savedMin = HomeReveal.Scale(stats.SavedMinutes, statsProgress);
        // Example: a scaled 205 gives SavedHours "3" and SavedMinutes "25" with the short units;
        // 45 gives SavedHours "" and SavedMinutes "45" with the full minutes unit.
        ShowSavedHours = savedMin >= 60;
        SavedHours = N(savedMin / 60);
        SavedMinutes = N(ShowSavedHours ? savedMin % 60 : savedMin);
        if (!ShowSavedHours)
        {
            // Clears the "0" that the division above yields below 60 minutes.
            SavedHours = "";
        }
        SavedHoursUnit = ShowSavedHours ? L.HomeUnitHours : "";
        SavedMinutesUnit = ShowSavedHours ? L.HomeUnitMinShort : L.HomeUnitMinutes;
        CharsPerMinute = N(HomeReveal.Scale(stats.CharsPerMinute, statsProgress));
        DictationMinutes = N(HomeReveal.Scale(stats.DictationMinutes, statsProgress));
        // 用量与连续天数随热力图的计时推进
        var activityProgress = HomeReveal.Activity(RevealTime);
        DaysUsed = N(HomeReveal.Scale(stats.DaysUsed, activityProgress));
        DictationCount = N(HomeReveal.Scale(stats.DictationCount, activityProgress));
        CurrentStreak = N(HomeReveal.Scale(a.CurrentStreak, activityProgress));
        LongestStreak = N(HomeReveal.Scale(a.LongestStreak, activityProgress));
    }

    private void RefreshText()
    {
        // Line breaks in the title become spaces in English and are removed in other languages.
        HeroTitle = L.HomeHeroTitleWin.Replace("\n", Strings.Language == UiLanguage.En ? " " : "");
        DictationKeys = HotkeyDisplay.DisplayParts(_prefs.HotkeyConfig);
        // Each optional hotkey becomes null when unset; HasTranslateHotkey reads that null for the
        // translate slot.
        TranslateKeys = _prefs.HotkeyConfigTranslate is { } tr
            ? HotkeyDisplay.DisplayParts(tr) : null;
        DictationAltKeys = _prefs.HotkeyConfigAlt is { } alt
            ? HotkeyDisplay.DisplayParts(alt) : null;
        TranslateAltKeys = _prefs.HotkeyConfigTranslateAlt is { } trAlt
            ? HotkeyDisplay.DisplayParts(trAlt) : null;
        VersionText = L.HomeFooterVersion(AppVersion.Current.Marketing);
    }

    /// X 轴月份标签，放在该月首次出现的那一周；
    /// 第一列若已在月中（日 > 7），不标该月。
    private static IReadOnlyList<HeatMonth> MonthLabels(HomeActivity a)
    {
        // English labels use en-US month abbreviations, and other languages use the "M月" pattern
        // under zh-CN.
        var en = Strings.Language == UiLanguage.En;
        var fmt = CultureInfo.GetCultureInfo(en ? "en-US" : "zh-CN");
        var list = new List<HeatMonth>();
        var lastMonth = -1;
        for (var c = 0; c < a.Weeks.Count; c++)
        {
            // The first day of each week decides which month that column belongs to.
            var d = a.Weeks[c][0].Date;
            if (d.Month == lastMonth)
            {
                continue;
            }
            // lastMonth is updated before the first-column check, so a skipped partial month gets
            // no label at later columns either: if column 0 starts on the 20th, the first label
            // appears where the month changes.
            lastMonth = d.Month;
            if (c == 0 && d.Day > 7)
            {
                continue;
            }
            list.Add(new HeatMonth(c * HeatCellPitch,
                d.ToString(en ? "MMM" : "M月", fmt)));
        }
        return list;
    }

    /// <summary>
    /// Group separators and no decimals in the invariant culture, e.g. 1234567 becomes "1,234,567".
    /// </summary>
    private static string N(int v) => v.ToString("N0", CultureInfo.InvariantCulture);

    /// <summary>
    /// Column and Columns repeat the week index and week count on every cell of that week.
    /// </summary>
    public sealed record HeatDay(int Level, int Column, int Columns);
    public sealed record HeatWeek(IReadOnlyList<HeatDay> Days);
    public sealed record HeatMonth(double Left, string Label);
    public sealed record RecentItem(string Meta, string Text);
}
