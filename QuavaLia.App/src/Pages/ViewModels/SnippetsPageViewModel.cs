using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Localization;
using QuavaLia.Core.Text;

namespace QuavaLia.App.Pages.ViewModels;

/// <summary>
/// A display row: the snippet plus the first non-empty expansion line (truncated), computed once
/// at row creation rather than on every render.
/// </summary>
public sealed record SnippetRow(Snippet Snippet, string Preview);

/// <summary>
/// The add/edit sheet's scratch state. <see cref="OriginalTrigger"/> is the trigger passed in when
/// editing (the row being edited); null when adding. Renaming deletes the old key.
/// </summary>
public sealed partial class SnippetEditorState : ObservableObject
{
    public SnippetEditorState(string? originalTrigger, string trigger, string expansion)
    {
        OriginalTrigger = originalTrigger;
        _trigger = trigger;
        _expansion = expansion;
    }

    public string? OriginalTrigger { get; }
    public bool IsExisting => OriginalTrigger is not null;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanSave))]
    private string _trigger;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanSave))]
    private string _expansion;

    public bool CanSave => Trigger.Trim(' ').Length > 0 && Expansion.Length > 0;
}

/// <summary>
/// The Snippets page: search + list + an inline add/edit card.
/// </summary>
public sealed partial class SnippetsPageViewModel : PageViewModel
{
    private readonly SnippetStore _store;
    private readonly IShell _shell;
    private readonly Action _openSelfRepair;

    /// <summary>The visible rows, updated in place between refreshes.</summary>
    public ObservableCollection<SnippetRow> Snippets { get; } = new();

    [ObservableProperty]
    private string _searchText = "";

    [ObservableProperty] private bool _showList;
    [ObservableProperty] private bool _showEmpty;
    [ObservableProperty] private bool _showNoMatch;

    /// <summary>The "no matches" copy for the current search.</summary>
    [ObservableProperty] private string _noMatchText = "";

    /// <summary>Null when no add/edit sheet is open; the view shows its inline card when this is set.</summary>
    [ObservableProperty] private SnippetEditorState? _editing;

    public SnippetsPageViewModel(SnippetStore store, IShell shell, Action openSelfRepair)
    {
        _store = store;
        _shell = shell;
        _openSelfRepair = openSelfRepair;

        _store.Changed += () => Post(Refresh);
        Strings.LanguageChanged += () => Post(Refresh);

        Refresh();
    }

    /// <summary>Every time the user comes back to this tab: fresh list, no stale search filter, no half-open editor.</summary>
    public void Activate()
    {
        SearchText = "";
        Editing = null;
        Refresh();
    }

    partial void OnSearchTextChanged(string value) => Refresh();

    [RelayCommand]
    private void Add() => Editing = new SnippetEditorState(null, "", "");

    [RelayCommand]
    private void Edit(SnippetRow row) =>
        Editing = new SnippetEditorState(row.Snippet.Trigger, row.Snippet.Trigger, row.Snippet.Expansion);

    /// <summary>Removes the row immediately.</summary>
    [RelayCommand]
    private void Delete(SnippetRow row) => _store.Remove(row.Snippet.Trigger);

    [RelayCommand]
    private void ClearSearch() => SearchText = "";

    [RelayCommand]
    private void RevealFile() => _shell.RevealInExplorer(_store.FilePath);

    [RelayCommand]
    private void OpenSelfRepair() => _openSelfRepair();

    /// <summary>Closes the editor without saving.</summary>
    [RelayCommand]
    private void CloseEditor() => Editing = null;

    [RelayCommand]
    private void DeleteEditing()
    {
        if (Editing?.OriginalTrigger is { } original) _store.Remove(original);
        Editing = null;
    }

    /// <summary>
    /// Saves the editor. Renaming removes the old key, so a rename is a delete plus an upsert.
    /// </summary>
    [RelayCommand]
    private void SaveEditing()
    {
        if (Editing is not { } editing) return;
        var trigger = editing.Trigger.Trim();
        if (trigger.Length > 0 && editing.Expansion.Length > 0)
        {
            if (editing.OriginalTrigger is { } original && !string.Equals(original, trigger, StringComparison.OrdinalIgnoreCase))
                _store.Remove(original);
            _store.Upsert(trigger, editing.Expansion);
        }
        Editing = null;
    }

    private void Refresh()
    {
        var all = _store.Current();
        var filtered = Apply(all, SearchText);
        ShowList = filtered.Count > 0;
        ShowEmpty = filtered.Count == 0 && all.Count == 0;
        ShowNoMatch = filtered.Count == 0 && all.Count > 0;
        NoMatchText = L.SnippetsNoMatch(SearchText);
        var fresh = filtered.Select(s => new SnippetRow(s, PreviewLine(s.Expansion)));
        // Reuse a row's instance when nothing visible about it changed, so the list reorders in
        // place instead of rebuilding.
        Sync(Snippets, Reuse(fresh, Snippets, r => r));
    }

    /// <summary>
    /// Case-insensitive substring match over trigger and expansion; an empty search keeps every snippet.
    /// </summary>
    public static List<Snippet> Apply(IReadOnlyList<Snippet> snippets, string search)
    {
        var q = search.Trim().ToLowerInvariant();
        return q.Length == 0
            ? snippets.ToList()
            : snippets.Where(s => s.Trigger.ToLowerInvariant().Contains(q) || s.Expansion.ToLowerInvariant().Contains(q)).ToList();
    }

    /// <summary>The first non-empty expansion line, truncated to 60 visible characters.</summary>
    public static string PreviewLine(string expansion)
    {
        var line = expansion.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries)
            .FirstOrDefault() ?? "";
        return Graphemes.Count(line) <= 60 ? line : Graphemes.Prefix(line, 60) + "…";
    }
}
