using QuavaLia.Core.Localization;

namespace QuavaLia.Core.Account;

/// <summary>Colour scheme for the membership identity badge, per tier and per
/// light/dark mode. Lives in Core so every surface can render the same badge.
/// The <see cref="Foreground"/> / <see cref="Background"/> / <see cref="Border"/> uints
/// are 0xRRGGBB colours.</summary>
public sealed record MembershipPalette(string Label, uint Foreground, uint Background, uint Border)
{
    public static MembershipPalette? Resolve(string? tier, bool dark)
    {
        switch (tier)
        {
            case "free" when dark: return new MembershipPalette(L.MembershipBadgeFree, 0xC4C6CB, 0x2D2E31, 0x45464B);
            case "free":           return new MembershipPalette(L.MembershipBadgeFree, 0x555B65, 0xECEEF1, 0xC8CDD5);
            case "pro" when dark:  return new MembershipPalette(L.MembershipBadgePro, 0xF2CC72, 0x3B3220, 0x8B733E);
            case "pro":            return new MembershipPalette(L.MembershipBadgePro, 0x79520A, 0xFFF0C9, 0xD9B666);
            case "ultra" when dark:return new MembershipPalette(L.MembershipBadgeUltra, 0xBAC0FF, 0x30314B, 0x777DC0);
            case "ultra":          return new MembershipPalette(L.MembershipBadgeUltra, 0x5145A0, 0xEEEBFF, 0xABA1DD);
            default:
                return null;  // unrecognised tier → 不渲染
        }
    }

    /// <summary>Sparkle tint for the pro badge — the pro foreground colour per mode.</summary>
    public static uint ProSparkleTint(bool dark) => dark ? 0xF2CC72u : 0x79520Au;
}
