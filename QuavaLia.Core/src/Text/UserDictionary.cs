namespace QuavaLia.Core.Text;

/// <summary>Immutable snapshot of the user's vocabulary with the three prompt-shaping projections
/// each engine supports. Built by <see cref="DictionaryStore"/>; safe to share across threads
/// because callers never mutate it.</summary>
public sealed class UserDictionary
{
    public UserDictionary(IReadOnlyList<DictionaryTerm> terms) => Terms = terms;

    /// <summary>Caps on how many terms from the top of the list each projection uses. They bound
    /// prompt size only, not vocabulary size.</summary>
    public const int AsrPromptTerms = 80;
    public const int HotwordTerms = 64;
    public const int LlmContextTerms = 120;

    public IReadOnlyList<DictionaryTerm> Terms { get; }

    public string AsrPromptHint =>
        string.Join(", ", Terms.Take(AsrPromptTerms).Select(t => t.Term));

    /// <summary>Hotword terms for recognizer context bias.</summary>
    public IReadOnlyList<string> Hotwords => Terms.Take(HotwordTerms).Select(t => t.Term).ToList();

    /// <summary>Refine hints, same cap as the ASR prompt.</summary>
    public IReadOnlyList<string> RefineHints => Terms.Take(AsrPromptTerms).Select(t => t.Term).ToList();

    /// <summary>System-message bullet list the refine layer prepends as context.</summary>
    public string LlmContextBlock
    {
        get
        {
            if (Terms.Count == 0) return "";
            var lines = Terms.Take(LlmContextTerms).Select(t =>
                string.IsNullOrEmpty(t.Hint) ? $"- {t.Term}" : $"- {t.Term} ({t.Hint})");
            return "User's personal vocabulary (preserve casing exactly):\n" + string.Join("\n", lines);
        }
    }

    public static UserDictionary Empty { get; } = new(Array.Empty<DictionaryTerm>());
}
