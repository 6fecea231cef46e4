namespace QuavaLia.Core.Hotkey;

/// <summary>All four hotkey slots in storage order.</summary>
public static class HotkeySlots
{
    public static readonly HotkeySlot[] All =
        [HotkeySlot.Primary, HotkeySlot.Translate, HotkeySlot.PrimaryAlt, HotkeySlot.TranslateAlt];

    /// <summary>The role a slot serves; an Alt flavour shares its base
    /// hotkey's role (v0.4.2, §5).</summary>
    public static HotkeyRole Role(this HotkeySlot slot) =>
        slot is HotkeySlot.Primary or HotkeySlot.PrimaryAlt
            ? HotkeyRole.Primary
            : HotkeyRole.Translate;

    public static bool IsAlt(this HotkeySlot slot) =>
        slot is HotkeySlot.PrimaryAlt or HotkeySlot.TranslateAlt;
}
