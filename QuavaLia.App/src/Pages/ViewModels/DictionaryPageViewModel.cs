/*
 * Backs the dictionary page by mirroring a term store and a candidate queue into two observable
 * collections, refreshing them whenever either source raises Changed or the UI language changes.
 * Term rows go through the static Apply pipeline, which filters and then searches, and the
 * resulting count drives the empty state. Activate resets every panel and field, refreshes both
 * lists, then opens the add panel if a request arrived while inactive. The add and review panels
 * are mutually exclusive: opening one closes the other.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QuavaLia.Core.Localization;
using QuavaLia.Core.Text;
using Microsoft.Win32;

namespace QuavaLia.App.Pages.ViewModels;

/// ViewModel of the 词典·补词 page. Holds the term store, the pending-candidate queue,
/// the ledger filter, and the add/review flow states.
public sealed partial class DictionaryPageViewModel : PageViewModel
{
    private readonly DictionaryStore _store;
    private readonly DictionaryCandidates _candidates;
    private readonly Func<Task>? _syncOnAppear;
    /// <summary>
    /// Set by Activate and cleared by Deactivate; RequestAddWord reads it to choose between opening
    /// now and deferring.
    /// </summary>
    private bool _active;
    /// <summary>
    /// Set only while inactive; the next Activate consumes it.
    /// </summary>
    private bool _pendingAddWord;

    public ObservableCollection<DictionaryTermRow> Terms { get; } = new();
    public ObservableCollection<DictionaryCandidateRow> Candidates { get; } = new();

    [ObservableProperty]
    private DictionaryFilter _filter;

    [ObservableProperty]
    private bool _isSearchOpen;

    [ObservableProperty]
    private string _searchText = "";

    [ObservableProperty]
    private bool _showEmpty;

    [ObservableProperty]
    private bool _hasCandidates;

    [ObservableProperty]
    private string _candidatesTitle = "";

    [ObservableProperty]
    private bool _hasNoCandidates = true;

    [ObservableProperty]
    private bool _isAddOpen;

    [ObservableProperty]
    private string _newTerm = "";

    [ObservableProperty]
    private bool _isReviewOpen;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasImportMessage))]
    private string? _importMessage;

    public bool HasImportMessage => ImportMessage is not null;

    public DictionaryPageViewModel(
        DictionaryStore store,
        DictionaryCandidates candidates,
        Func<Task>? syncOnAppear = null)
    {
        _store = store;
        _candidates = candidates;
        _syncOnAppear = syncOnAppear;

        // Store, candidate and language changes each trigger a refresh through Post; a language
        // change refreshes only candidates because their title and seen-count text come from L.
        _store.Changed += () => Post(RefreshTerms);
        _candidates.Changed += () => Post(RefreshCandidates);
        Strings.LanguageChanged += () => Post(RefreshCandidates);

        // Fills both collections up front so they hold data before the first Activate.
        RefreshTerms();
        RefreshCandidates();
    }

    /// Requested from the tray「补词」item; deferred until the ledger is active.
    public void RequestAddWord()
    {
        if (_active) OpenAdd();
        else _pendingAddWord = true;
    }

    public void Activate()
    {
        _active = true;
        Filter = DictionaryFilter.All;
        IsSearchOpen = false;
        SearchText = "";
        IsAddOpen = false;
        IsReviewOpen = false;
        NewTerm = "";
        ImportMessage = null;
        RefreshTerms();
        RefreshCandidates();
        // Checked after the resets above, because those set IsAddOpen to false and would otherwise
        // close the deferred panel again. The flag is cleared first so a later Activate does not
        // reopen it.
        if (_pendingAddWord)
        {
            _pendingAddWord = false;
            OpenAdd();
        }
        // The returned Task is not awaited, so Activate returns before the sync completes.
        _syncOnAppear?.Invoke();
    }

    public void Deactivate() => _active = false;

    [RelayCommand]
    private void OpenAdd()
    {
        IsReviewOpen = false;
        IsAddOpen = true;
    }

    [RelayCommand]
    private void OpenReview()
    {
        IsAddOpen = false;
        IsReviewOpen = true;
    }

    [RelayCommand]
    private void ToggleSearch() => IsSearchOpen = !IsSearchOpen;

    [RelayCommand]
    private void CancelAdd()
    {
        IsAddOpen = false;
        NewTerm = "";
    }

    [RelayCommand]
    private void CloseReview() => IsReviewOpen = false;

    [RelayCommand]
    private void SaveNewTerm()
    {
        // Whitespace-only input is ignored and leaves the panel open; otherwise the untrimmed text
        // is passed to AddManual.
        if (NewTerm.Trim().Length == 0) return;
        _store.AddManual(NewTerm);
        NewTerm = "";
        IsAddOpen = false;
    }

    [RelayCommand]
    private void Delete(DictionaryTermRow row) => _store.Remove(row.Term);

    [RelayCommand]
    private void ImportCsv()
    {
        var dialog = new OpenFileDialog
        {
            Title = L.DictImportCSVPickerMessage,
            Filter = "CSV (*.csv)|*.csv|Text (*.txt)|*.txt",
            Multiselect = false
        };
        if (dialog.ShowDialog() != true) return;
        var result = _store.ImportCsvFile(dialog.FileName);
        // A null result stands for an unreadable file; otherwise the message reports imported and
        // skipped counts. Setting ImportMessage also raises HasImportMessage.
        ImportMessage = result is { } r
            ? L.DictImportCSVDone(r.Imported, r.Skipped)
            : L.DictImportCSVReadFailed;
    }

    [RelayCommand]
    private void AcceptCandidate(DictionaryCandidateRow row) => _candidates.Accept(row.Token);

    [RelayCommand]
    private void SkipCandidate(DictionaryCandidateRow row) => _candidates.Skip(row.Token);

    [RelayCommand]
    private void IgnoreCandidate(DictionaryCandidateRow row) => _candidates.IgnoreForever(row.Token);

    partial void OnFilterChanged(DictionaryFilter value) => RefreshTerms();

    partial void OnIsSearchOpenChanged(bool value)
    {
        // Clearing the text fires OnSearchTextChanged, so closing search also drops the search
        // filter from the rows.
        if (!value) SearchText = "";
    }

    partial void OnSearchTextChanged(string value) => RefreshTerms();

    private void RefreshTerms()
    {
        var shown = Apply(_store.Terms, Filter, SearchText);
        ShowEmpty = shown.Count == 0;
        // Each row carries its position in the filtered list; for example, the third shown term
        // gets index 2.
        var next = shown.Select((t, i) => new DictionaryTermRow(t, i));
        Sync(Terms, Reuse(next, Terms, r => r.Term));
    }

    private void RefreshCandidates()
    {
        var pending = _candidates.Candidates;
        HasCandidates = pending.Count > 0;
        HasNoCandidates = pending.Count == 0;
        CandidatesTitle = L.DictCandidatesTitle(pending.Count);
        var rows = pending.Select(c => new DictionaryCandidateRow(c.Token, L.DictReviewSeen(c.SeenCount)))
            .ToList();
        // Candidate rows are matched by the row value itself, whereas term rows are matched by
        // their Term.
        Sync(Candidates, Reuse(rows, Candidates, r => r));
    }

    /// The ledger's filter + scoped-search pipeline. Shared so the empty-state split
    /// mirrors the rows exactly.
    public static List<DictionaryTerm> Apply(IReadOnlyList<DictionaryTerm> terms, DictionaryFilter filter, string search)
    {
        // Auto is compared with true, so Auto=true goes to AutoAdded while false and null both
        // count as Manual.
        IEnumerable<DictionaryTerm> filtered = filter switch
        {
            DictionaryFilter.AutoAdded => terms.Where(t => t.Auto == true),
            DictionaryFilter.Manual => terms.Where(t => t.Auto != true),
            _ => terms
        };
        // Example: the search "  ab " becomes "ab" and matches the term "Tab" or a hint containing
        // "AB"; a null hint never matches, and a blank search skips this step.
        var needle = search.Trim();
        if (needle.Length > 0)
            filtered = filtered.Where(t =>
                t.Term.Contains(needle, StringComparison.CurrentCultureIgnoreCase) ||
                (t.Hint?.Contains(needle, StringComparison.CurrentCultureIgnoreCase) ?? false));
        return filtered.ToList();
    }
}
