namespace QuavaLia.App.Prefs;

/// <summary>
/// The five states a <see cref="HotkeyChip"/> can be in, reduced to pure data so the logic is
/// unit-testable with no control instantiated (macos <c>HotkeyChip.State</c> + <c>label</c> + <c>display</c>).
/// <paramref name="Text"/> is already final — the <c>HotkeyChip_*</c> string in the current
/// language, formatted for the hotkey where it embeds one. The chip never SHOWS Recording: it shows the
/// current hotkey / Unset, and enters recording when clicked, swapping in place.
/// </summary>
public sealed record HotkeyChipState(
    string Text,          // the chip shows the CURRENT hotkey (or "Set…"), never "Press…"
    bool IsRecording,
    bool IsUnset,
    bool IsConflict,
    bool CanClear,
    string Tooltip,
    bool IsShown);        // mirrors macos <c>HotkeyChip.display</c>: false when nothing is wired for this action (LLM hotkey OFF)
