namespace QuavaLia.Core.Injection;

/// <summary>
/// Result of a last-utterance replacement (改动 ③): the follow-up utterance either swapped the previous
/// utterance in place, was abandoned because the user has moved focus / the process is gone (改动 ②), or the
/// synthesized replacement did not land (the just-utterance is already on the clipboard to paste manually).
/// </summary>
public enum ReplaceOutcome
{
    Replaced,
    Abandoned,
    Failed,
}
