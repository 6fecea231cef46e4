using System;
using System.Linq;

namespace QuavaLia.Core.Hotkey;

/// <summary>アプリ層: 「キー配置」画面でのキー衝突の検出。</summary>
public static class HotkeyConflicts
{
    /// <summary>
    /// 候補キー (vk と修飾キー) が「他のスロット」に割り当て済みか。
    /// 自分自身のスロットは除く（そのキーの再キャプチャは許可する）。
    /// </summary>
    /// <param name="captured">候補 (キャプチャした仮の設定)。</param>
    /// <param name="forSlot">設定中のスロット (自身は衝突判定から除外する)。</param>
    /// <param name="configOf">任意のスロットの現在の配置を返す。</param>
    public static bool HasConflict(HotkeyConfig captured, HotkeySlot forSlot, Func<HotkeySlot, HotkeyConfig> configOf)
    {
        return HotkeySlots.All.Any(slot =>
        {
            if (slot == forSlot) return false;
            HotkeyConfig other = configOf(slot);
            return other is not null && other.Vk == captured.Vk && (captured.IsModifierOnly
                ? other.Modifiers == captured.Modifiers
                : other.Modifiers.Coarse() == captured.Modifiers.Coarse()); // キー付きは左右を区別せず照合される
        });
    }
}
