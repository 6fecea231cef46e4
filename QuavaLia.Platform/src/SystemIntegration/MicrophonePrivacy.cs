using Microsoft.Win32;

namespace QuavaLia.Platform.SystemIntegration;

public enum MicrophonePrivacyState
{
    Allowed,
    DeniedByPolicy,
    DeniedSystemWide,
    DeniedForUser,
    DeniedForDesktopApps,
}

/// <summary>
/// Windows' microphone privacy switches (Settings › Privacy › Microphone, and the group policy).
/// Anything that cannot be read counts as allowed: callers treat every other answer as "ask the user".
/// </summary>
public static class MicrophonePrivacy
{
    private const string ConsentKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\microphone";
    private const string PolicyKey = @"SOFTWARE\Policies\Microsoft\Windows\AppPrivacy";

    public static MicrophonePrivacyState Check()
    {
        if (!OperatingSystem.IsWindows()) return MicrophonePrivacyState.Allowed;
        try
        {
            return Decide(
                Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + PolicyKey, "LetAppsAccessMicrophone", null) as int?,
                Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + ConsentKey, "Value", null) as string,
                Registry.GetValue(@"HKEY_CURRENT_USER\" + ConsentKey, "Value", null) as string,
                Registry.GetValue(@"HKEY_CURRENT_USER\" + ConsentKey + @"\NonPackaged", "Value", null) as string);
        }
        catch (Exception e) when (e is System.Security.SecurityException or IOException or UnauthorizedAccessException)
        {
            return MicrophonePrivacyState.Allowed;
        }
    }

    /// <summary>Policy 2 forces deny; a consent value of "Deny" switches access off at its level.</summary>
    internal static MicrophonePrivacyState Decide(int? policy, string? machine, string? user, string? desktopApps)
    {
        static bool Denied(string? v) => string.Equals(v, "Deny", StringComparison.OrdinalIgnoreCase);
        if (policy == 2) return MicrophonePrivacyState.DeniedByPolicy;
        if (Denied(machine)) return MicrophonePrivacyState.DeniedSystemWide;
        if (Denied(user)) return MicrophonePrivacyState.DeniedForUser;
        if (Denied(desktopApps)) return MicrophonePrivacyState.DeniedForDesktopApps;
        return MicrophonePrivacyState.Allowed;
    }
}
