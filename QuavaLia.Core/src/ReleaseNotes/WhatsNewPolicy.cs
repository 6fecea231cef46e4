namespace QuavaLia.Core.ReleaseNotes;

/// Decides whether the "what's new" notice should show at launch.
public static class WhatsNewPolicy
{
    /// <summary>
    /// Show when this version differs from the last one shown.
    /// When no version has been shown yet, show only once onboarding has completed.
    /// </summary>
    public static WhatsNewDecision Evaluate(string currentVersion, string lastShownVersion,
        bool didCompleteOnboarding)
    {
        var last = lastShownVersion ?? "";
        if (last.Length == 0)
            return new WhatsNewDecision(didCompleteOnboarding, currentVersion);
        return new WhatsNewDecision(last != currentVersion, currentVersion);
    }
}

public sealed record WhatsNewDecision(bool Show, string LastShownVersion);
