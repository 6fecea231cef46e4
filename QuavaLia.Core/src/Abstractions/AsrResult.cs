/*
 * Carries recognized text with its failure kind, optional message and connect time.
 */
namespace QuavaLia.Core.Abstractions;

public sealed record AsrResult(string Text, AsrFailure Failure, string? ErrorMessage, int? ConnectMs = null)
{
    public bool IsPreempted => Failure == AsrFailure.Preempted;
}
