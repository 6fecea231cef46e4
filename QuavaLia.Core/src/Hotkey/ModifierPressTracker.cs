/*
 * Keeps the last seen pressed state for each modifier bit and turns the held mask it is given into
 * Pressed or Released edges. After Reset, the next held button reports Pressed again.
 */
using System.Collections.Generic;

namespace QuavaLia.Core.Hotkey;

/// <summary>
/// 修飾ボタンごとの押下/解放の遷移を検出するトラッカー。ボタン（左右）単位で判断するので
/// 片方を押したまま他方を離しても影響しない。
/// </summary>
public sealed class ModifierPressTracker
{
    public enum Transition
    {
        /// <summary>押された。</summary>
        Pressed,
        /// <summary>離された。</summary>
        Released
    }

    private readonly Dictionary<ModifierKeys, bool> _states = new();

    /// <summary>キーイベント後の修飾ボタン状態 held を受け取り、指定ボタンが変化していれば遷移を返す。</summary>
    public Transition? Next(ModifierKeys key, ModifierKeys held)
    {
        // For example, with key = LCtrl and held = LCtrl|LShift, now is true; if it was false
        // before, Pressed is returned.
        bool now = (held & key) != 0;
        bool was = _states.GetValueOrDefault(key);
        if (now == was)
            return null;

        _states[key] = now;

        return now ? Transition.Pressed : Transition.Released;
    }

    /// <summary>追跡状態を初期化する。</summary>
    public void Reset() => _states.Clear();
}
