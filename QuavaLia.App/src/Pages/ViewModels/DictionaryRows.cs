/*
 * Row objects for a dictionary list: one wraps a term with a fixed stagger index, the other pairs
 * a token with its seen text.
 */
using QuavaLia.Core.Text;

namespace QuavaLia.App.Pages.ViewModels;

public sealed class DictionaryTermRow
{
    public DictionaryTermRow(DictionaryTerm term, int staggerIndex)
    {
        Term = term;
        StaggerIndex = staggerIndex;
    }

    public DictionaryTerm Term { get; }

    /// <summary>
    /// False when the term's hint is null or an empty string, so whitespace-only hints still count
    /// as present.
    /// </summary>
    public bool HasHint => !string.IsNullOrEmpty(Term.Hint);

    public int StaggerIndex { get; }
}

public sealed record DictionaryCandidateRow(string Token, string SeenText);
