/*
 * Records passed into and out of a refine call; a result carries text and a failure kind, and its
 * extra constructors add an error message, a retry delay or a transport fault.
 */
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
    /// <summary>
    /// Holds the enum's default unless an initializer or the transport-failure constructor sets it.
    /// </summary>
    public NetFault NetFault { get; init; }

    /// <summary>Seconds the server asked to wait before the next try (Retry-After).</summary>
    public int? RetryAfterSeconds { get; init; }

    /// <summary>
    /// ErrorMessage stays null.
    /// </summary>
    public RefineResult(string text, AsrFailure failure) : this(text, failure, null) { }

    /// <summary>
    /// Chains to the primary constructor first, then sets the retry delay; null leaves it unset.
    /// </summary>
    public RefineResult(string text, AsrFailure failure, string? errorMessage, int? retryAfterSeconds)
        : this(text, failure, errorMessage) => RetryAfterSeconds = retryAfterSeconds;

    /// <summary>A transport failure: no answer came back.</summary>
    public RefineResult(string text, NetFault fault) : this(text, AsrFailure.Network, null) => NetFault = fault;
}
