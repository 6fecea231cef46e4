/*
 * Maps the app's data onto one folder tree: a root, a config folder for settings files, and
 * history, candidate and clipboard JSON files plus the Recovery, Recordings and logs folders
 * directly under the root. The constructor creates only the root and config folders, so callers
 * must create any other folder before writing into it.
 */
namespace QuavaLia.Core.Storage;

public sealed class AppPaths
{
    public AppPaths(string root)
    {
        Root = root;
        // CreateDirectory also succeeds when the folder already exists, so several instances over
        // one root can be constructed.
        Directory.CreateDirectory(Root);
        Directory.CreateDirectory(Config);
    }

    /// <summary>
    /// Resolves to a "QuavaLia" folder inside the current user's ApplicationData folder.
    /// </summary>
    public static AppPaths ForCurrentUser()
        => new(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QuavaLia"));

    public string Root { get; }
    /// <summary>
    /// Each path property builds its string on every read; Root is the only stored value.
    /// </summary>
    public string Config => Path.Combine(Root, "config");
    public string EnvFile => Path.Combine(Config, ".env");
    public string DictionaryFile => Path.Combine(Config, "dictionary.json");
    public string SnippetsFile => Path.Combine(Config, "snippets.json");
    public string AppTonesFile => Path.Combine(Config, "app-tones.json");
    public string StyleCorpusFile => Path.Combine(Config, "style-corpus.json");
    public string PreferencesFile => Path.Combine(Config, "preferences.json");
    public string HistoryFile => Path.Combine(Root, "history.json");
    /// <summary>词典候选项收集池（来源对齐 vivi：学习上下文热替换 + 手动加词；词典页「待确认」与热词候选共用）。</summary>
    public string CandidatesFile => Path.Combine(Root, "candidates.json");
    /// <summary>候选项忽略池（vivi 的 learnedLexiconIgnored —— 曾经加过词，被用户忽略/删掉的词）。</summary>
    public string CandidatesIgnoredFile => Path.Combine(Root, "candidates-ignored.json");
    /// <summary>候选项自动收录池（vivi learnedLexiconAutoAccepted）。</summary>
    public string CandidatesAutoAcceptedFile => Path.Combine(Root, "candidates-auto-accepted.json");
    public string PhrasesFile => Path.Combine(Root, "phrases.json");
    public string ClipboardHistoryFile => Path.Combine(Root, "clipboard-history.json");
    public string TransferHistoryFile => Path.Combine(Root, "transfer-history.json");
    public string RecoveryDir => Path.Combine(Root, "Recovery");
    public string RecordingsDir => Path.Combine(Root, "Recordings");
    public string LogsDir => Path.Combine(Root, "logs");
    public string MuteJournalFile => Path.Combine(Root, "mute-journal.json");
}
