using QuavaLia.Core.Storage;
using QuavaLia.Core.Sync;
using QuavaLia.Core.Text;

namespace QuavaLia.App.Composition;

/// <summary>Adapts the live <see cref="DictionaryStore"/> to Core's sync seam.</summary>
internal sealed class DictionaryTermsSource : IDictionaryTermsSource
{
    private readonly DictionaryStore _store;
    private readonly Preferences _prefs;

    public DictionaryTermsSource(DictionaryStore store, Preferences prefs)
    {
        _store = store;
        _prefs = prefs;
    }

    /// <summary>True while synced terms are being written — stops that save echoing back into a sync.</summary>
    public bool IsApplyingRemote { get; private set; }
    public bool CloudSyncEnabled => _prefs.DictCloudSync;

    public IReadOnlyList<SyncedTerm> GetTerms() =>
        _store.Terms.Select(t => new SyncedTerm(t.Term, t.Auto, t.Freq, t.Hint)).ToList();

    public void ReplaceTerms(IReadOnlyList<SyncedTerm> terms)
    {
        IsApplyingRemote = true;
        try
        {
            _store.Save(terms.Select(t => new DictionaryTerm { Term = t.Word, Auto = t.Auto, Freq = t.Freq, Hint = t.Hint }));
        }
        finally
        {
            IsApplyingRemote = false;
        }
    }
}

/// <summary>Adapts the live <see cref="QuickPhraseStore"/> to Core's sync seam.</summary>
internal sealed class QuickPhrasesSource : IQuickPhrasesSource
{
    private readonly QuickPhraseStore _store;
    private readonly Preferences _prefs;

    public QuickPhrasesSource(QuickPhraseStore store, Preferences prefs)
    {
        _store = store;
        _prefs = prefs;
    }

    public bool CloudSyncEnabled => _prefs.PhraseCloudSync;
    public IReadOnlyList<string> GetPhrases() => _store.Phrases;
    public void ApplySynced(IReadOnlyList<string> phrases) => _store.ApplySynced(phrases);
}
