using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Dictation;
using QuavaLia.Core.Localization;
using QuavaLia.Core.Storage;

namespace QuavaLia.App.Pages.ViewModels;

/// <summary>
/// The history page VM: the dictation log, grouped by day, with filter chips, search and a
/// retention menu. Entries come from HistoryStore (no translation runs when the filter is Dictation).
/// </summary>
public sealed partial class HistoryPageViewModel : PageViewModel
{
    // Give the focus a beat after hiding the main window before injecting, so the paste
    // lands in the user's app.
    private static readonly TimeSpan RetryFocusDelay = TimeSpan.FromMilliseconds(180);

    private readonly HistoryStore _history;
    private readonly Preferences _prefs;
    private readonly DictationCoordinator _coordinator;
    private readonly IClipboardService _clipboard;
    private readonly ClipboardHistoryStore _clipboardHistory;
    private readonly IShell _shell;
    private readonly Action _hideMainWindow;

    [ObservableProperty]
    private HistoryFilter _filter;

    [ObservableProperty]
    private string _searchText = "";

    [ObservableProperty]
    private string _countText = "";

    [ObservableProperty]
    private string _retentionText = "";

    [ObservableProperty]
    private bool _hasEntries;

    [ObservableProperty]
    private bool _showList;

    [ObservableProperty]
    private bool _showEmpty;

    [ObservableProperty]
    private bool _showSearchEmpty;

    [ObservableProperty]
    private string _searchEmptyBody = "";

    public ObservableCollection<HistoryListItem> Items { get; } = [];

    public HistoryPageViewModel(
        HistoryStore history,
        Preferences prefs,
        DictationCoordinator coordinator,
        IClipboardService clipboard,
        ClipboardHistoryStore clipboardHistory,
        IShell shell,
        Action hideMainWindow)
    {
        _history = history;
        _prefs = prefs;
        _coordinator = coordinator;
        _clipboard = clipboard;
        _clipboardHistory = clipboardHistory;
        _shell = shell;
        _hideMainWindow = hideMainWindow;

        _history.Changed += () => Post(() =>
        {
            Refresh();
            OnPropertyChanged(nameof(HasRecordings));
        });
        _prefs.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(Preferences.HistoryRetentionDays))
                Post(Refresh);
        };
        Strings.LanguageChanged += () => Post(Refresh);

        Refresh();
    }

    /// <summary>
    /// A fresh look each time the page is shown: back to "All", search cleared, live data.
    /// </summary>
    public void Activate()
    {
        Filter = HistoryFilter.All;
        SearchText = "";
        Refresh();
        OnPropertyChanged(nameof(HasRecordings));
    }

    partial void OnFilterChanged(HistoryFilter value) => Refresh();

    partial void OnSearchTextChanged(string value) => Refresh();

    [RelayCommand]
    private void ClearSearch() => SearchText = "";

    [RelayCommand]
    private void RevealFile() => _shell.RevealInExplorer(_history.FilePath);

    // ----- Retention menu -----

    [RelayCommand]
    private void SetRetentionForever() => ChangeRetention(null);

    [RelayCommand]
    private void SetRetentionMonth() => ChangeRetention(30);

    [RelayCommand]
    private void SetRetentionWeek() => ChangeRetention(7);

    private void ChangeRetention(int? days)
    {
        _prefs.HistoryRetentionDays = days;
        _history.Prune(days);
    }

    // ----- Row actions -----

    [RelayCommand]
    private async Task Retry(HistoryRowItem row)
    {
        // Type the cleaned text into whatever is focused, i.e. put the main window away first.
        _hideMainWindow();
        await Task.Delay(RetryFocusDelay);
        await _coordinator.InjectHistoryEntryAsync(row.Entry);
    }

    [RelayCommand]
    private void Copy(HistoryRowItem row)
    {
        _clipboard.SetText(row.Entry.CleanedText, false);
        _clipboardHistory.Record(row.Entry.CleanedText, null);
    }

    [RelayCommand]
    private void Delete(HistoryRowItem row) => _history.Remove(row.Entry.Id);

    // ----- Derivation (static so it is unit-testable) -----

    /// <summary>
    /// Filter → search → group by local day → flatten for the items control.
    /// Groups when not searching; flat + a match-count header when searching.
    /// </summary>
    private void Refresh()
    {
        IReadOnlyList<HistoryEntry> all = _history.Entries;
        HasEntries = all.Count > 0;
        CountText = L.HistoryCount(all.Count);
        RetentionText = RetentionName(_prefs.HistoryRetentionDays);

        List<HistoryEntry> visible = Apply(all, Filter, SearchText);
        bool searching = SearchText.Trim().Length > 0;

        ShowList = visible.Count > 0;
        ShowEmpty = visible.Count == 0 && !searching;
        ShowSearchEmpty = visible.Count == 0 && searching;
        SearchEmptyBody = L.HistorySearchNoMatchBody(SearchText);

        CultureInfo culture = CultureInfo.CurrentCulture;
        TimeZoneInfo zone = TimeZoneInfo.Local;
        DateTime today = TimeZoneInfo.ConvertTime(DateTimeOffset.Now, zone).Date;

        var built = new List<HistoryListItem>();
        if (searching)
        {
            if (visible.Count > 0)
                built.Add(new HistoryHeaderItem(L.HistorySearchMatches(visible.Count, SearchText)));
            for (int i = 0; i < visible.Count; i++)
            {
                HistoryEntry entry = visible[i];
                DateTimeOffset local = TimeZoneInfo.ConvertTime(entry.Timestamp, zone);
                built.Add(new HistoryRowItem(entry, DayLabel(local.Date, today, culture) + " " + FormatTime(local, culture), inlineDay: true, staggerIndex: i));
            }
        }
        else
        {
            foreach ((DateTime day, List<HistoryEntry> group) in GroupByDay(visible, zone))
            {
                built.Add(new HistoryHeaderItem(DayLabel(day, today, culture)));
                for (int i = 0; i < group.Count; i++)
                    built.Add(new HistoryRowItem(group[i], FormatTime(TimeZoneInfo.ConvertTime(group[i].Timestamp, zone), culture), inlineDay: false, staggerIndex: i));
            }
        }
        // Reuse unchanged containers by identity, so only genuinely new rows and headers get
        // containers built. Header labels and row (entry, time, inline-day) triples are the
        // inputs that shape a container's display.
        Sync(Items, Reuse(built, Items, item => item switch
        {
            HistoryHeaderItem header => header.Label,
            HistoryRowItem row => (row.Entry, row.TimeText, row.InlineDay),
            _ => item,
        }));
    }

    /// <summary>Display name for a retention value (null = keep forever).</summary>
    public static string RetentionName(int? days) => days switch
    {
        7 => L.HistoryRetainWeek,
        30 => L.HistoryRetainMonth,
        null => L.HistoryRetainForever,
        _ => $"{days} days",
    };

    /// <summary>Chip filter + case-insensitive search over CleanedText, order preserved.</summary>
    public static List<HistoryEntry> Apply(IReadOnlyList<HistoryEntry> entries, HistoryFilter filter, string search)
    {
        IEnumerable<HistoryEntry> q = filter == HistoryFilter.Dictation
            ? entries.Where(e => !e.Translate)
            : entries;
        string needle = search.Trim();
        if (needle.Length > 0)
            q = q.Where(e => e.CleanedText.Contains(needle, StringComparison.CurrentCultureIgnoreCase));
        return q.ToList();
    }

    /// <summary>
    /// Bucket by local calendar day, days in order of first appearance; entries within a day keep
    /// the order of the input.
    /// </summary>
    public static List<(DateTime Day, List<HistoryEntry> Group)> GroupByDay(IReadOnlyList<HistoryEntry> entries, TimeZoneInfo tz)
    {
        var groups = new List<(DateTime Day, List<HistoryEntry> Group)>();
        foreach (HistoryEntry entry in entries)
        {
            DateTime day = TimeZoneInfo.ConvertTime(entry.Timestamp, tz).Date;
            int existing = groups.FindIndex(g => g.Day == day);
            if (existing >= 0)
                groups[existing].Group.Add(entry);
            else
                groups.Add((day, new List<HistoryEntry> { entry }));
        }
        return groups;
    }

    /// <summary>Today / Yesterday, else the date in the current culture's medium format.</summary>
    public static string DayLabel(DateTime day, DateTime today, CultureInfo culture)
    {
        if (day == today) return L.HistorySectionToday;
        if (day == today.AddDays(-1)) return L.HistorySectionYesterday;
        return day.ToString(MediumDatePattern(culture), culture);
    }

    /// <summary>
    /// Language-native medium date with the weekday dropped (the group header already names the
    /// day): zh-CN "2024年5月8日", en "May 8, 2024".
    /// </summary>
    public static string MediumDatePattern(CultureInfo culture)
    {
        return Regex.Replace(culture.DateTimeFormat.LongDatePattern, "dddd[,\\s]*", "")
            .Replace("MMMM", "MMM")
            .Trim();
    }

    /// <summary>12-hour time with the culture's AM/PM designator (3:05 PM).</summary>
    public static string FormatTime(DateTimeOffset local, CultureInfo culture) => local.ToString("h:mm tt", culture);
}
