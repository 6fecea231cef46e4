namespace QuavaLia.Core.Hotkey;

public static class ModifierKeysExtensions
{
    /// <summary>True when any of the given flags is set — unlike HasFlag, which
    /// needs all of them (HasFlag(Ctrl) fails for an LCtrl-only spec).</summary>
    public static bool HasAnyFlag(this ModifierKeys value, ModifierKeys flags) =>
        (value & flags) != 0;

    /// <summary>Drops left/right side so a spec captured as "Left Ctrl" also
    /// treats Right Ctrl as the same modifier (v0.4.2).</summary>
    public static ModifierKeys Coarse(this ModifierKeys value)
    {
        var result = ModifierKeys.None;
        if (value.HasAnyFlag(ModifierKeys.Ctrl)) result |= ModifierKeys.Ctrl;
        if (value.HasAnyFlag(ModifierKeys.Shift)) result |= ModifierKeys.Shift;
        if (value.HasAnyFlag(ModifierKeys.Alt)) result |= ModifierKeys.Alt;
        if (value.HasAnyFlag(ModifierKeys.Win)) result |= ModifierKeys.Win;
        return result;
    }
}
