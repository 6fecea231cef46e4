namespace QuavaLia.Core.Hotkey;

/// <summary>状態機械が返す「やるべきこと」。副作用はしない。</summary>
/// <param name="Kind">ショートカットの動作 (開始 / 終了 / 副作用抑止 / Esc)。</param>
/// <param name="Role">対象のホットキーの役割 (プライマリ / 翻訳)。</param>
public readonly record struct HotkeySignal(
    HotkeySignalKind Kind,
    HotkeyRole Role = HotkeyRole.Primary);
