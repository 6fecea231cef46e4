using CommunityToolkit.Mvvm.ComponentModel;
using QuavaLia.Core.Text;

namespace QuavaLia.App.Pages.ViewModels;

/// <summary>
/// In-progress phrase edit/add. Lives on the page rather than on the dialog so
/// the path that fills the field (clicking a history row) can own it, and so
/// the dialog and the page can never disagree about the original string — which
/// is what makes save do an in-slot replace instead of a second add.
/// </summary>
public sealed partial class PhraseEditorState : ObservableObject
{
    public PhraseEditorState(string? original, string text)
    {
        Original = original;
        _text = text;
    }

    /// <summary>The phrase being replaced, or null for a new one.</summary>
    public string? Original { get; }

    public bool IsExisting => Original is not null;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Count), nameof(IsOver), nameof(CountText), nameof(CanSave))]
    private string _text;

    public int Count => Graphemes.Count(Text.Trim());
    public bool IsOver => Count > QuickPhraseStore.MaxLength;
    public string CountText => $"{Count} / {QuickPhraseStore.MaxLength}";
    public bool CanSave => Count > 0 && !IsOver;
}
