namespace QuavaLia.Core.Text;

public sealed partial class QuickPhraseStore
{
    /// <summary>Hook for removal bookkeeping on a local edit. Pending removals for the cloud are kept by
    /// <c>ProfileSync.NotePhrasesChanged</c>, which the app subscribes to <see cref="LocallyChanged"/>.</summary>
    partial void NotePendingRemovals(IReadOnlyList<string> before, List<string> after);
}
