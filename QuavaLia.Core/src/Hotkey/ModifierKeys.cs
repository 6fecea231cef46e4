/*
 * Modifier bitmask with one bit per side of each key, plus the hotkey trigger mode.
 */
using System.Text.Json.Serialization;

namespace QuavaLia.Core.Hotkey;

/// <summary>
/// Cross-platform modifier-mask.
/// </summary>
[Flags]
public enum ModifierKeys
{
    None = 0,
    LCtrl = 1 << 0,
    RCtrl = 1 << 1,
    LShift = 1 << 2,
    RShift = 1 << 3,
    LAlt = 1 << 4,
    RAlt = 1 << 5,
    LWin = 1 << 6,
    RWin = 1 << 7,

    /// <summary>
    /// Either-side masks, e.g. Ctrl = 1|2 = 3; All covers all eight bits, 255.
    /// </summary>
    Ctrl = LCtrl | RCtrl,
    Shift = LShift | RShift,
    Alt = LAlt | RAlt,
    Win = LWin | RWin,
    All = Ctrl | Shift | Alt | Win,
}

[JsonConverter(typeof(JsonStringEnumConverter<HotkeyTrigger>))]
public enum HotkeyTrigger
{
    Hold,
    Toggle,
}
