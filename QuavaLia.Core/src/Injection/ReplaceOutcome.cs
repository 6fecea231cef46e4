namespace QuavaLia.Core.Injection;

/// <summary>
/// Result of a last-utterance replacement: the follow-up utterance either swapped the previous
/// utterance in place, was abandoned because the user has moved focus / the process is gone, or the
/// synthesized replacement did not land (the just-utterance is already on the clipboard to paste manually).
/// </summary>
public enum ReplaceOutcome
{
    Replaced,
    Abandoned,
    Failed,
}
