using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Account;
using QuavaLia.Core.Localization;
using QuavaLia.Core.Storage;
using QuavaLia.Core.Text;

namespace QuavaLia.App.Pages.ViewModels;

/// <summary>
/// The clipboard page: recent clipboard history on the first tab, quick phrases on the second.
/// Editing and the clear confirmation are page state; the view opens their dialogs from it.
/// </summary>
public sealed partial class ClipboardPageViewModel : PageViewModel
{
    private readonly ClipboardHistoryStore _history;
    private readonly QuickPhraseStore _phrases;
    private readonly Preferences _prefs;
    private readonly AccountStore _account;
    private readonly IClipboardService _clipboard;
    private readonly Action _openDevices;
    private readonly Func<Task> _pullPhrases;

    public ObservableCollection<ClipRowItem> HistoryItems { get; } = new();
    public ObservableCollection<ClipRowItem> PhraseItems { get; } = new();

    /// <summary>0 = history, 1 = phrases.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsHistoryTab))]
    private int _tabIndex;

    public bool IsHistoryTab => TabIndex == 0;

    [ObservableProperty] private PhraseEditorState? _editing;
    [ObservableProperty] private bool _isClearConfirmOpen;

    [ObservableProperty] private bool _hasHistory;
    [ObservableProperty] private bool _hasPhrases;
    [ObservableProperty] private string _historyCountText = "";
    [ObservableProperty] private string _phraseCountText = "";
    [ObservableProperty] private string _historyFootnote = "";
    [ObservableProperty] private string _phraseLimitHint = "";
    [ObservableProperty] private string _phraseSyncText = "";

    public event Action<string>? ToastRequested;

    public ClipboardPageViewModel(
        ClipboardHistoryStore history,
        QuickPhraseStore phrases,
        Preferences prefs,
        AccountStore account,
        IClipboardService clipboard,
        Action openDevices,
        Func<Task> pullPhrases)
    {
        _history = history;
        _phrases = phrases;
        _prefs = prefs;
        _account = account;
        _clipboard = clipboard;
        _openDevices = openDevices;
        _pullPhrases = pullPhrases;

        _history.Changed += () => Post(RefreshHistory);
        _phrases.Changed += () => Post(RefreshPhrases);
        _account.SignedInChanged += () => Post(RefreshPhrases);
        _prefs.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(Preferences.PhraseCloudSync))
                Post(RefreshPhrases);
        };
        Strings.LanguageChanged += () => Post(Refresh);

        Refresh();
    }

    /// <summary>Each visit: history tab, no dialog, live data, and a phrase pull when cloud sync is on.</summary>
    public void Activate()
    {
        TabIndex = 0;
        Editing = null;
        IsClearConfirmOpen = false;
        Refresh();
        if (_prefs.PhraseCloudSync && _account.IsSignedIn)
            _ = _pullPhrases();
    }

    [RelayCommand]
    private void Copy(ClipRowItem row)
    {
        _clipboard.SetText(row.Text);
        ToastRequested?.Invoke(L.ClipCopiedToastWin);
    }

    [RelayCommand]
    private void Delete(ClipRowItem row)
    {
        if (row.IsPhrase) _phrases.Remove(row.Text);
        else _history.Remove(row.Id);
    }

    [RelayCommand]
    private void SaveAsPhrase(ClipRowItem row) => Editing = new PhraseEditorState(null, row.Text);

    [RelayCommand]
    private void AddPhrase() => Editing = new PhraseEditorState(null, "");

    [RelayCommand]
    private void EditPhrase(ClipRowItem row) => Editing = new PhraseEditorState(row.Text, row.Text);

    [RelayCommand]
    private void CloseEditor() => Editing = null;

    [RelayCommand]
    private void DeleteEditing()
    {
        if (Editing?.Original is { } original) _phrases.Remove(original);
        Editing = null;
    }

    /// <summary>Saves the editor: an in-place replace when editing, else an add at the front.</summary>
    [RelayCommand]
    private void SaveEditing()
    {
        if (Editing is not { } edit) return;
        var result = edit.Original is { } original ? _phrases.Update(original, edit.Text) : _phrases.Add(edit.Text);
        switch (result)
        {
            case PhraseSaveResult.Ok:
                Editing = null;
                ToastRequested?.Invoke(L.ClipSavedToast);
                break;
            case PhraseSaveResult.Duplicate:
                ToastRequested?.Invoke(L.ClipPhraseExists);
                break;
            case PhraseSaveResult.Full:
                ToastRequested?.Invoke(L.ClipPhraseFull(QuickPhraseStore.MaxCount));
                break;
        }
    }

    [RelayCommand]
    private void Clear() => IsClearConfirmOpen = true;

    [RelayCommand]
    private void ConfirmClear()
    {
        _history.Clear();
        IsClearConfirmOpen = false;
    }

    [RelayCommand]
    private void CancelClear() => IsClearConfirmOpen = false;

    [RelayCommand]
    private void OpenDevices() => _openDevices();

    private void Refresh()
    {
        RefreshHistory();
        RefreshPhrases();
    }

    private void RefreshHistory()
    {
        var now = DateTimeOffset.UtcNow;
        var entries = _history.Entries;
        HasHistory = entries.Count > 0;
        HistoryCountText = $"{entries.Count} / {ClipboardHistoryStore.MaxItems}";
        HistoryFootnote = L.ClipHistoryFootnoteWin(ClipboardHistoryStore.MaxItems);
        var rows = entries.Select((e, i) => new ClipRowItem(e.Id, e.Text, Meta(e, now), e.FromDeviceId is not null, false, i));
        Sync(HistoryItems, Reuse(rows, HistoryItems, r => (r.Id, r.Meta)));
    }

    private void RefreshPhrases()
    {
        var phrases = _phrases.Phrases;
        HasPhrases = phrases.Count > 0;
        PhraseCountText = $"{phrases.Count} / {QuickPhraseStore.MaxCount}";
        PhraseLimitHint = L.ClipPhraseLimitHint(QuickPhraseStore.MaxCount);
        PhraseSyncText = _prefs.PhraseCloudSync && _account.IsSignedIn ? L.ClipPhraseSyncOn : L.ClipPhraseSyncOffWin;
        var rows = phrases.Select((p, i) => new ClipRowItem(p, p, null, false, true, i));
        Sync(PhraseItems, Reuse(rows, PhraseItems, r => r.Text));
    }

    /// <summary>Relative age, plus the sending device for items that came from another device.</summary>
    private static string Meta(ClipboardHistoryEntry e, DateTimeOffset now)
    {
        var age = Age(now - e.Date);
        if (e.FromDeviceId is null) return age;
        var from = string.IsNullOrEmpty(e.FromName) ? L.ClipFromOtherDevice : L.ClipFromDevice(e.FromName);
        return $"{age} · {from}";
    }

    public static string Age(TimeSpan span)
    {
        var days = (int)span.TotalDays;
        if (span.TotalMinutes < 1) return L.ClipJustNow;
        if (span.TotalHours < 1) return L.ClipRelMinutesWin((int)span.TotalMinutes);
        if (days < 1) return L.ClipRelHoursWin((int)span.TotalHours);
        if (days < 2) return L.ClipRelOneDayWin;
        if (days < 7) return L.ClipRelDaysWin(days);
        if (days < 30) return L.ClipRelWeeksWin(days / 7);
        if (days < 365) return L.ClipRelMonthsWin(days / 30);
        return L.ClipRelYearsWin(days / 365);
    }
}
