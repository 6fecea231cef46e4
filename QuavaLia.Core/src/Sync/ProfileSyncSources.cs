namespace QuavaLia.Core.Sync;

/// <summary>
/// Local sources the auth preference sync reads/writes. Adapters live in the WPF
/// shell (its stores are WPF-agnostic), bridged explicitly into core sync models here.
/// </summary>
public interface IDictionaryTermsSource
{
    bool CloudSyncEnabled { get; }
    IReadOnlyList<SyncedTerm> GetTerms();
    void ReplaceTerms(IReadOnlyList<SyncedTerm> terms);
}

public interface IQuickPhrasesSource
{
    bool CloudSyncEnabled { get; }
    IReadOnlyList<string> GetPhrases();
    void ApplySynced(IReadOnlyList<string> phrases);
}
