/*
 * Turns a HotkeyConfig into display text: DisplayParts builds the keycap tokens and DisplayName
 * joins them with " + ". A lone modifier gets a left/right-specific name from SingleModifierName.
 * Other configs get side-agnostic modifier names from CoarseModifierNames, followed by the main
 * key name from KeyName when the config has one. Every label except the fixed key names in KeyName
 * comes from L.
 */
using System.Collections.Generic;
using System.Linq;
using QuavaLia.Core.Localization;

namespace QuavaLia.Core.Hotkey;

/// <summary>アプリ層: <see cref="HotkeyConfig"/> から表示用の文字列を作る。表記はすべてここに集約する。</summary>
public static class HotkeyDisplay
{
    public static string DisplayName(HotkeyConfig cfg)
    {
        return string.Join(" + ", DisplayParts(cfg));
    }

    /// <summary>
    /// キーキャップ表示用のトークン列（結合なし）。
    /// - 修飾キー単独は左右を区別した名称 ("左 Ctrl") だけを返す。
    /// - 組み合わせは粗い修飾キー名 ("Ctrl") + メインキー ("A") を返す。
    /// </summary>
    public static IReadOnlyList<string> DisplayParts(HotkeyConfig cfg)
    {
        // Only a single modifier takes this branch; a modifier-only combo falls through and is
        // shown as coarse names with no main key.
        if (cfg.IsModifierOnly && !cfg.IsModifierCombo)
        {
            // 修飾キー単独: 名前は modifiers のフラグから作る。
            return new[] { SingleModifierName(cfg.Modifiers) };
        }

        // For example, Ctrl+Shift with main key A yields ["Ctrl", "Shift", "A"], with each
        // modifier name taken from L.
        List<string> parts = CoarseModifierNames(cfg.Modifiers);
        // Modifier-only combos stop here, so their keycaps are the coarse modifier names alone.
        if (!cfg.IsModifierOnly)
        {
            // 組み合わせ: 粗い修飾キー名 + メインキー。
            parts.Add(KeyName(cfg.Vk));
        }
        return parts;
    }

    /// <summary>
    /// 修飾キー単独のキーキャップ名。
    /// 単一フラグ（LCtrl/LShift/...）は左右区別した名前、それ以外は粗い修飾キー名を " + " で結合して返す。
    /// </summary>
    public static string SingleModifierName(ModifierKeys m) => m switch
    {
        ModifierKeys.LCtrl => L.KeyLeftCtrl,
        ModifierKeys.RCtrl => L.KeyRightCtrl,
        ModifierKeys.LShift => L.KeyLeftShift,
        ModifierKeys.RShift => L.KeyRightShift,
        ModifierKeys.LAlt => L.KeyLeftAlt,
        ModifierKeys.RAlt => L.KeyRightAlt,
        ModifierKeys.LWin => L.KeyLeftWin,
        ModifierKeys.RWin => L.KeyRightWin,
        _ => string.Join(" + ", CoarseModifierNames(m))
    };

    /// <summary>粗い修飾キー名 ("Ctrl"/"Alt"/"Shift"/"Win")。</summary>
    private static List<string> CoarseModifierNames(ModifierKeys m)
    {
        // The output order is always Ctrl, Alt, Shift, Win, whatever order the keys were pressed
        // in. A mask with none of these flags yields an empty list.
        var parts = new List<string>(4);
        if (m.HasAnyFlag(ModifierKeys.Ctrl)) parts.Add(L.KeyCtrl);
        if (m.HasAnyFlag(ModifierKeys.Alt)) parts.Add(L.KeyAlt);
        if (m.HasAnyFlag(ModifierKeys.Shift)) parts.Add(L.KeyShift);
        if (m.HasAnyFlag(ModifierKeys.Win)) parts.Add(L.KeyWin);
        return parts;
    }

    /// <summary>
    /// Digit and letter codes are shown as the character with the same code, so 65 becomes "A". The
    /// 112–135 range becomes "F1".."F24": 115 gives "F" + (115 - 112 + 1) = "F4". Numpad codes
    /// 96–105 become "Num 0".."Num 9". Any other code falls back to "Key#" plus the number.
    /// </summary>
    public static string KeyName(int vk) => vk switch
    {
        >= 48 and <= 57 => ((char)vk).ToString(),
        >= 65 and <= 90 => ((char)vk).ToString(),
        >= 112 and <= 135 => "F" + (vk - 112 + 1),
        27 => "Esc",
        32 => "Space",
        13 => "Enter",
        9 => "Tab",
        8 => "Backspace",
        45 => "Insert",
        46 => "Delete",
        36 => "Home",
        35 => "End",
        33 => "PgUp",
        34 => "PgDn",
        37 => "←",
        38 => "↑",
        39 => "→",
        40 => "↓",
        20 => "Caps Lock",
        44 => "PrtSc",
        19 => "Pause",
        >= 96 and <= 105 => "Num " + (vk - 96),
        144 => "Num Lock",
        145 => "Scroll Lock",
        93 => "Menu",
        // OEM キー (US 配列)
        186 => ";",
        187 => "=",
        188 => ",",
        189 => "-",
        190 => ".",
        191 => "/",
        192 => "`",
        219 => "[",
        220 => "\\",
        221 => "]",
        222 => "'",
        106 => "Num *",
        107 => "Num +",
        109 => "Num -",
        110 => "Num .",
        111 => "Num /",
        _ => "Key#" + vk
    };
}
