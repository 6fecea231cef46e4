namespace QuavaLia.Core.Injection;

/// <summary>
/// Pure routing decision shared by cursor insertion and Ask follow-up.
/// A visible target with a non-editable focused element still receives the
/// text through clipboard paste rather than strategies that naturally require
/// an editable field (UIA value / Unicode key events).
/// </summary>
public static class InjectionFallbackPolicy
{
    public enum Decision
    {
        ConfiguredChain,
        PasteFallback,
        ShowRecovery
    }

    public static Decision Decide(bool hasFrontmostTarget, bool editable) => !hasFrontmostTarget
        ? Decision.ShowRecovery
        : editable ? Decision.ConfiguredChain : Decision.PasteFallback;
}
