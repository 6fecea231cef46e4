namespace QuavaLia.Core.Abstractions;

public sealed record RefineRequest(
    string RawText, RefineTask Task,
    string Style, string TargetLang, string SceneMode,
    string? AppBundle, IReadOnlyList<string> DictionaryHints,
    string? ContextBefore, string? ContextAfter, string? SelectedText);

public sealed record RefineResult(
    string Text, AsrFailure Failure, string? ErrorMessage)
{
    public int? HttpStatus { get; init; }
    public NetFault NetFault { get; init; }
}
