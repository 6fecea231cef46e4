using System.Text.Json.Serialization;

namespace QuavaLia.Core.Hotkey;

/// <summary>
/// A panel-configurable hotkey spec. Two kinds only (v0.3 §6.1, hotkeys.md):
/// Toggle — ONE key chord (modifiers + a key, or a bare key); Hold — modifier(s)
/// only, e.g. hold-to-talk with Left Ctrl + Left Win.
/// </summary>
public sealed record HotkeyConfig(HotkeyTrigger Trigger, ModifierKeys Modifiers, int Vk)
{
    /// <summary>Left ctrl + left win — matches the v0.2 fixed hotkey (hold gesture).</summary>
    public static HotkeyConfig Default { get; } = new(HotkeyTrigger.Hold, ModifierKeys.LCtrl | ModifierKeys.LWin, 0);

    [JsonIgnore]
    public bool IsModifierOnly => Vk == 0;

    /// <summary>Distinct modifier kinds, ignoring L/R side.</summary>
    [JsonIgnore]
    public int ModifierKindCount =>
        (Modifiers.HasAnyFlag(ModifierKeys.Ctrl) ? 1 : 0) +
        (Modifiers.HasAnyFlag(ModifierKeys.Shift) ? 1 : 0) +
        (Modifiers.HasAnyFlag(ModifierKeys.Alt) ? 1 : 0) +
        (Modifiers.HasAnyFlag(ModifierKeys.Win) ? 1 : 0);

    /// <summary>Two or more modifier kinds held with no key (Shift+Win, Ctrl+Win
    /// …).</summary>
    [JsonIgnore]
    public bool IsModifierCombo => IsModifierOnly && ModifierKindCount > 1;
}
