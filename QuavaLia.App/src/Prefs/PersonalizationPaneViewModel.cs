/*
 * Exposes the personalization settings as bindable properties that read and write Preferences and
 * the stores directly, so the stores keep the values and this class keeps no copies. The
 * constructor subscribes to the preferences, account, candidate, style, tones and language events.
 * Each handler turns a store change into PropertyChanged notifications for the properties derived
 * from it, and sends them through Post. Choosing the Mine polish style also feeds dictation
 * history into the style store. Dispose detaches all six handlers.
 */
using System.ComponentModel;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Account;
using QuavaLia.Core.AppMap;
using QuavaLia.Core.Localization;
using QuavaLia.Core.Storage;
using QuavaLia.Core.Sync;
using QuavaLia.Core.Text;

namespace QuavaLia.App.Prefs;

/// <summary>The personalization pane's data side: polish style and the "my style" samples, dictionary
/// cloud sync, dictionary auto-accept with its recent list, and the per-app tones file. Store events
/// may come off the UI thread and are posted back to it.</summary>
public sealed partial class PersonalizationPaneViewModel : ObservableObject, IDisposable
{
    /// <summary>Samples below which "my style" has too little to go by.</summary>
    public const int MinStyleSamples = 20;

    private readonly Preferences _prefs;
    private readonly AccountStore _account;
    private readonly DictionaryCandidates _candidates;
    private readonly StyleProfileStore _style;
    private readonly HistoryStore _history;
    private readonly AppTonesStore _appTones;
    private readonly IShell _shell;
    /// <summary>
    /// This is null when the constructing thread had no synchronization context. In that case Post
    /// runs notifications on whichever thread raised the event.
    /// </summary>
    private readonly SynchronizationContext? _sync;

    [ObservableProperty] private bool _privacyExpanded;
    [ObservableProperty] private string _styleNote = "";

    public PersonalizationPaneViewModel(Preferences prefs, AccountStore account, ProfileSync profileSync,
        DictionaryCandidates candidates, DictionaryStore dictionary, StyleProfileStore style, HistoryStore history,
        AppTonesStore appTones, IShell shell)
    {
        // Turning dictionary cloud sync on starts a ProfileSync run from the app's preference wiring.
        _prefs = prefs;
        _account = account;
        _candidates = candidates;
        _style = style;
        _history = history;
        _appTones = appTones;
        _shell = shell;
        // Captures the context of the thread that builds the view model. Every later notification
        // is posted back to it.
        _sync = SynchronizationContext.Current;
        _prefs.PropertyChanged += OnPrefsChanged;
        _account.PropertyChanged += OnAccountChanged;
        _candidates.Changed += OnCandidatesChanged;
        _style.Changed += OnStyleChanged;
        _appTones.Changed += OnAppTonesChanged;
        Strings.LanguageChanged += OnLanguageChanged;
    }

    /// <summary>
    /// A new list is built on each read, so the labels come from L at that moment. The empty-name
    /// notification in OnLanguageChanged is enough to re-read them.
    /// </summary>
    public IReadOnlyList<PrefsOption<PolishStyle>> PolishStyleOptions =>
    [
        new(PolishStyle.Everyday, L.PolishStyleEveryday),
        new(PolishStyle.Business, L.PolishStyleBusiness),
        new(PolishStyle.Mine, L.PolishStyleMine),
    ];

    public PolishStyle PolishStyle
    {
        get => _prefs.PolishStyle;
        set
        {
            _prefs.PolishStyle = value;
            // Only Mine triggers a build, and picking Mine again rebuilds. Repeats are filtered in
            // BuildStyle, so a second build adds only lines not already stored. The change to
            // PolishStyle itself comes back through OnPrefsChanged.
            if (value == PolishStyle.Mine) BuildStyle();
        }
    }

    public string PrivacyToggleText => PrivacyExpanded ? L.PersonalizationLess : L.PersonalizationMore;

    partial void OnPrivacyExpandedChanged(bool value) => OnPropertyChanged(nameof(PrivacyToggleText));

    [RelayCommand]
    private void TogglePrivacy() => PrivacyExpanded = !PrivacyExpanded;

    /// <summary>The derived style profile, or the "not enough yet" line.</summary>
    public string StyleOverall => _style.Profile is { Length: > 0 } p ? p : L.PersonalizationInsufficient;

    /// <summary>
    /// For example, 12 stored samples is below 20, so this is true.
    /// </summary>
    public bool TooFewSamples => _style.SampleCount < MinStyleSamples;
    public string SamplesText => L.MyStyleTooFewSamples(_style.SampleCount, MinStyleSamples);

    /// <summary>Choosing "my style" fills its samples from dictation history (translations excluded, no repeats).</summary>
    private void BuildStyle()
    {
        // The set starts with the existing samples. known.Add returns false for any text already
        // seen, so both earlier samples and duplicates within the history are dropped. Example:
        // the history entries "hi", "hi\n" and "ok", with "ok" already stored. "hi\n" becomes "hi
        // " and then "hi", which is a repeat, so only one "hi" is kept.
        var known = _style.AllSamples().ToHashSet();
        var lines = _history.Entries
            .Where(e => !e.Translate)
            .Select(e => e.CleanedText.Replace('\n', ' ').Trim())
            .Where(t => t.Length > 0 && known.Add(t))
            .ToList();
        // When there is nothing new, the note is set and the store is left untouched.
        if (lines.Count == 0) { StyleNote = L.MyStyleBuildEmpty; return; }
        try
        {
            // Newlines inside entries were already turned into spaces, so each joined line is
            // exactly one history entry. ImportText returns the count added, and a return of 0
            // shows the same empty note.
            var n = _style.ImportText(string.Join('\n', lines));
            StyleNote = n > 0 ? L.MyStyleBuildOK(n) : L.MyStyleBuildEmpty;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            StyleNote = L.MyStyleBuildFailed;
        }
    }

    public bool IsSignedIn => _account.IsSignedIn;

    public bool DictCloudSync
    {
        get => _prefs.DictCloudSync;
        set => _prefs.DictCloudSync = value;
    }

    /// <summary>
    /// Offers the thresholds 0, 1, 2, 3 and 5, with labels rebuilt on each read.
    /// </summary>
    public IReadOnlyList<PrefsOption<int>> AutoAcceptOptions =>
        new[] { 0, 1, 2, 3, 5 }.Select(n => new PrefsOption<int>(n, L.PersonalizationAutoAcceptOption(n))).ToList();

    public int AutoAcceptThreshold
    {
        get => _prefs.AutoAcceptCandidatesThreshold;
        set => _prefs.AutoAcceptCandidatesThreshold = value;
    }

    public IReadOnlyList<AutoAcceptEntry> RecentlyAutoAccepted => _candidates.RecentlyAutoAccepted;
    public bool HasRecentlyAutoAccepted => RecentlyAutoAccepted.Count > 0;

    [RelayCommand]
    private void UndoAutoAccept(AutoAcceptEntry entry) => _candidates.UndoAutoAccept(entry);

    /// <summary>
    /// ToList takes a snapshot, so every AppTones notification hands the binding a new list object.
    /// </summary>
    public IReadOnlyList<KeyValuePair<string, string>> AppTones => _appTones.Overrides.ToList();

    [RelayCommand]
    private void RevealAppTones() => _shell.RevealInExplorer(_appTones.FilePath);

    public void Dispose()
    {
        _prefs.PropertyChanged -= OnPrefsChanged;
        _account.PropertyChanged -= OnAccountChanged;
        _candidates.Changed -= OnCandidatesChanged;
        _style.Changed -= OnStyleChanged;
        _appTones.Changed -= OnAppTonesChanged;
        Strings.LanguageChanged -= OnLanguageChanged;
    }

    private void OnPrefsChanged(object? sender, PropertyChangedEventArgs e)
    {
        // These two preference names match this class's own property names, so the name is
        // forwarded as is. The threshold is renamed, and every other preference is ignored.
        if (e.PropertyName is nameof(Preferences.PolishStyle) or nameof(Preferences.DictCloudSync))
            Post(() => OnPropertyChanged(e.PropertyName));
        else if (e.PropertyName == nameof(Preferences.AutoAcceptCandidatesThreshold))
            Post(() => OnPropertyChanged(nameof(AutoAcceptThreshold)));
    }

    private void OnAccountChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(AccountStore.IsSignedIn)) Post(() => OnPropertyChanged(nameof(IsSignedIn)));
    }

    private void OnCandidatesChanged() => Post(() =>
    {
        OnPropertyChanged(nameof(RecentlyAutoAccepted));
        OnPropertyChanged(nameof(HasRecentlyAutoAccepted));
    });

    private void OnStyleChanged() => Post(() =>
    {
        OnPropertyChanged(nameof(StyleOverall));
        OnPropertyChanged(nameof(TooFewSamples));
        OnPropertyChanged(nameof(SamplesText));
    });

    private void OnAppTonesChanged() => Post(() => OnPropertyChanged(nameof(AppTones)));

    /// <summary>
    /// An empty property name tells WPF to refresh every binding on this object, including all
    /// localized labels.
    /// </summary>
    private void OnLanguageChanged() => Post(() => OnPropertyChanged(string.Empty));

    private void Post(Action action)
    {
        // Without a captured context the action runs at once; otherwise it is queued
        // asynchronously.
        if (_sync is null) action();
        else _sync.Post(_ => action(), null);
    }
}
