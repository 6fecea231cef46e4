/*
 * Each KeyEvent passed to Process first updates the held-modifier mask and the set of non-modifier
 * keys that are down. The event then goes either to modifier handling (modifier combos first, then
 * single modifiers through ModifierPressTracker) or to chord key-down or key-up handling. Every
 * start and end goes through Toggle, BeginHold or EndHold, which share _activeSlot, so at most one
 * slot is active at a time. AddSuppressIfNeeded appends a suppression signal for configs that use
 * Alt or Win. SetConfig, EndActivePress and ResetKeyState each clear a different subset of this
 * state.
 */
using System;
using System.Collections.Generic;

namespace QuavaLia.Core.Hotkey;

/// <summary>
/// 純粋なホットキー判定エンジン。OS API に触れず、入力キーイベントを
/// <see cref="KeyEvent"/>, 出力ショートカットの動作を <see cref="HotkeySignal"/> で
/// 扱うため、単体テストで検証できる。
///
/// 複数の修飾キー・複数のプライマリ・翻訳ホットキーに対応する。
/// 排他: いずれか一つのホットキーが録音中なら他のホットキーは開始しない (終了はできる)。
/// </summary>
public sealed class HotkeyStateMachine
{
    // ホットキーの設定を保持する（複数スロットで持ち回る）。
    private readonly Dictionary<HotkeySlot, HotkeyConfig> _configs = new();

    // 押下中の修飾キー
    private ModifierKeys _held = ModifierKeys.None;
    // コンボ単位での成立状態 (成立→不成立の遷移を捉えるため)。
    private readonly Dictionary<HotkeySlot, bool> _comboSatisfied = new();
    // 修飾キー単体の押下/解放を拾うトラッカー
    private readonly ModifierPressTracker _tracker = new();
    // 押下中の非修飾キー (自動リピート判定用)
    private readonly HashSet<int> _keysDown = new();
    // トグル方式で録音中か
    private bool _isToggleRecording;
    /// <summary>
    /// The one slot whose press is in progress. While it is non-null, BeginHold and Toggle refuse
    /// to start any other slot.
    /// </summary>
    private HotkeySlot? _activeSlot;
    private bool _enabled = true;

    /// <summary>2 ホットキーの設定から生成する（それぞれの代替は任意）。</summary>
    public HotkeyStateMachine(HotkeyConfig primary, HotkeyConfig translate,
                              HotkeyConfig? primaryAlt = null, HotkeyConfig? translateAlt = null)
    {
        _configs[HotkeySlot.Primary] = primary;
        // An absent slot stays out of the dictionary, so ConfigFor returns null for it and every
        // matching loop skips it.
        if (translate is not null) _configs[HotkeySlot.Translate] = translate;
        if (primaryAlt is not null) _configs[HotkeySlot.PrimaryAlt] = primaryAlt;
        if (translateAlt is not null) _configs[HotkeySlot.TranslateAlt] = translateAlt;
    }

    /// <summary>評価中のホットキーの役割。いずれも押していないときは null。</summary>
    public HotkeyRole? ActiveRole => _activeSlot is { } s ? s.Role() : null;
    public ModifierKeys HeldModifiers => _held;

    /// <summary>
    /// Maps a role only to its main slot; the alternate slots can be reached only through the slot
    /// overload.
    /// </summary>
    public HotkeyConfig? ConfigFor(HotkeyRole role)
        => ConfigFor(role == HotkeyRole.Translate ? HotkeySlot.Translate : HotkeySlot.Primary);

    /// <summary>指定スロットの設定。未登録（空き代替など）なら null。</summary>
    public HotkeyConfig? ConfigFor(HotkeySlot slot)
        => _configs.GetValueOrDefault(slot);

    public bool Enabled => _enabled;

    /// <summary>
    /// ホットキーを有効/無効にする。無効化で評価中のホットキーがあれば
    /// <see cref="HotkeySignalKind.PressEnded"/> を返す (録音が宙に浮くのを防ぐ)。
    /// 有効化時は何も返さない。
    /// </summary>
    public IReadOnlyList<HotkeySignal> SetEnabled(bool enabled)
    {
        _enabled = enabled;
        // Disabling while a press is active returns PressEnded, so the caller is not left
        // recording.
        return enabled ? Array.Empty<HotkeySignal>() : EndActivePress();
    }

    /// <summary>
    /// 役割のホットキーの配置を切り替える (設定変更時)。新旧のホットキーが混ざって
    /// 誤動作しないよう評価状態は初期化する。
    /// </summary>
    public void SetConfig(HotkeyRole role, HotkeyConfig config)
        => SetConfig(role == HotkeyRole.Translate ? HotkeySlot.Translate : HotkeySlot.Primary, config);

    /// <summary>
    /// スロットの配置を切り替える。プライマリは常に配置あり（null は無視）、
    /// 他のスロットは null なら登録を外す = その代替は何もしないキー。
    /// </summary>
    public void SetConfig(HotkeySlot slot, HotkeyConfig config)
    {
        // プライマリホットキーは常に必要
        if (slot == HotkeySlot.Primary)
        {
            if (config is null) return;
            _configs[slot] = config;
        }
        else if (config is null)
        {
            _configs.Remove(slot);
        }
        else
        {
            _configs[slot] = config;
        }

        // Clears the evaluation state so that a press begun under the old config cannot be matched
        // against the new one. _held and _keysDown are kept, so keys that are still physically
        // down stay tracked.
        _tracker.Reset();
        _comboSatisfied.Clear();
        _isToggleRecording = false;
        _activeSlot = null;
    }

    /// <summary>評価中のホットキーを終了する。評価中でなければ空。</summary>
    public IReadOnlyList<HotkeySignal> EndActivePress()
    {
        // The tracker and combo state are cleared even when no slot is active. Unlike
        // ResetKeyState, this keeps _held and _keysDown.
        _tracker.Reset();
        _comboSatisfied.Clear();
        _isToggleRecording = false;
        if (_activeSlot is not { } slot) return Array.Empty<HotkeySignal>();
        _activeSlot = null;
        
        return new[] { new HotkeySignal(HotkeySignalKind.PressEnded, slot.Role()) };
    }

    /// <summary>キーの押下状態だけを初期化する (評価中のホットキーはそのまま)。</summary>
    public void ResetKeyState()
    {
        // The counterpart of EndActivePress: it forgets physical key state but keeps _activeSlot
        // and _isToggleRecording, so a press in progress can still end later.
        _tracker.Reset();
        _comboSatisfied.Clear();
        _keysDown.Clear();
        _held = ModifierKeys.None;
    }

    /// <summary>
    /// キーイベントを一つ処理し、発生したシグナルを返す。自アプリが注入したイベントは無視する。
    /// </summary>
    public IReadOnlyList<HotkeySignal> Process(KeyEvent e)
    {
        // Own injected events are dropped before any state update, so they never change _held or
        // _keysDown.
        if (e.IsOwnInjection)
            return Array.Empty<HotkeySignal>();
        // AltGr が送る偽の左 Ctrl (ScanCode 541) は無視する。
        if (e.Vk == Vk.LControl && e.ScanCode == Vk.AltGrFakeCtrlScan)
            return Array.Empty<HotkeySignal>();
            
        // 修飾キーは押下状態を更新し、それ以外のキーは押下中の集合で自動リピートを判定する。
        ModifierKeys mod = Vk.ToModifier(e.Vk);
        // Stays false for modifier events and key-ups; only a repeated key-down sets it.
        bool repeat = false;
        
        if (mod != ModifierKeys.None)
        {
            // For example, with _held = LCtrl, an LShift key-down gives LCtrl|LShift, and a later
            // LCtrl key-up leaves LShift.
            _held = e.IsDown ? _held | mod : _held & ~mod;
        }
        else if (e.IsDown)
        {
            // HashSet.Add returns false if the key is already in the set, so a second key-down
            // without a key-up in between counts as auto-repeat.
            repeat = !_keysDown.Add(e.Vk);
        }
        else
        {
            _keysDown.Remove(e.Vk);
        }

        // 無効中も押下状態は追跡するが何も通知しない
        if (!_enabled)
            return Array.Empty<HotkeySignal>();

        // A call adds at most a start or end signal plus one suppression signal.
        var output = new List<HotkeySignal>(2);
        
        // Esc で終了
        if (e.IsDown && e.Vk == Vk.Escape)
        {
            // Escape is reported with the Primary role whatever slot is active, and _activeSlot is
            // left unchanged; the caller decides what Escape means.
            output.Add(new HotkeySignal(HotkeySignalKind.Escape, HotkeyRole.Primary));
            return output;
        }

        if (mod != ModifierKeys.None)
            HandleModifier(mod, output);
        else if (e.IsDown)
            HandleChordKeyDown(e.Vk, repeat, output);
        else
            HandleChordKeyUp(e.Vk, output);

        return output;
    }

    /// <summary>
    /// The first loop handles configs made only of modifiers. The first slot whose satisfied state
    /// flips is acted on and the method returns, so one event causes at most one combo transition.
    /// For example, with a Hold combo LCtrl|LShift: LCtrl down leaves it unsatisfied, LShift down
    /// satisfies it (BeginHold), and releasing either key ends it (EndHold).
    /// </summary>
    private void HandleModifier(ModifierKeys mod, List<HotkeySignal> output)
    {
        // 修飾キーだけの組み合わせの成立状態を追跡する
        foreach (HotkeySlot slot in HotkeySlots.All)
        {
            if (!_configs.TryGetValue(slot, out HotkeyConfig cfg) || !cfg.IsModifierCombo) continue;
            ModifierKeys required = cfg.Modifiers;
            if (required == ModifierKeys.None) continue;
            // All required bits must be held; extra held modifiers do not stop the combo from
            // matching.
            bool now = (_held & required) == required;
            if (now == _comboSatisfied.GetValueOrDefault(slot)) continue;
            _comboSatisfied[slot] = now;

            if (cfg.Trigger == HotkeyTrigger.Hold)
            {
                if (now) BeginHold(slot, output);
                else EndHold(slot, output);
            }
            else
            {
                if (now) Toggle(slot, output);
            }
            AddSuppressIfNeeded(cfg, output);
            // Once a combo has changed state, single-modifier matching is skipped for this event.
            return;
        }

        // 評価中のホットキーが修飾キー単独ならそれを優先する。そうでなければいずれかのスロットを照合する。
        if (_activeSlot is { } active && _configs.TryGetValue(active, out var activeCfg)
            && IsSingleModifier(activeCfg, mod))
        {
            // Giving the active slot priority sends its release back to the same slot, even if a
            // slot earlier in HotkeySlots.All would also match.
            HandleModifierOnly(active, activeCfg, mod, output);
            return;
        }

        // With no active match, the first matching slot in HotkeySlots.All order wins.
        foreach (HotkeySlot slot in HotkeySlots.All)
        {
            if (_configs.TryGetValue(slot, out var cfg) && IsSingleModifier(cfg, mod))
            {
                HandleModifierOnly(slot, cfg, mod, output);
                return;
            }
        }
    }

    /// <summary>
    /// mod is the bit for one physical side. A config holding only LCtrl therefore reacts to LCtrl
    /// events but not to RCtrl events.
    /// </summary>
    private static bool IsSingleModifier(HotkeyConfig cfg, ModifierKeys mod)
        => cfg.IsModifierOnly && !cfg.IsModifierCombo && cfg.Modifiers.HasAnyFlag(mod);

    private void HandleModifierOnly(HotkeySlot slot, HotkeyConfig cfg, ModifierKeys mod, List<HotkeySignal> output)
    {
        // Null means this button's state did not change, so repeated key-downs while it is held
        // produce no second Pressed.
        ModifierPressTracker.Transition? t = _tracker.Next(mod, _held);
        if (t is null) return;

        if (cfg.Trigger == HotkeyTrigger.Hold)
        {
            if (t == ModifierPressTracker.Transition.Pressed) BeginHold(slot, output);
            else EndHold(slot, output);
        }
        else
        {
            if (t != ModifierPressTracker.Transition.Pressed) return; // トグルは押下時だけ反応する
            Toggle(slot, output);
        }
        AddSuppressIfNeeded(cfg, output);
    }

    /// <summary>
    /// The active slot is tried first so its own chord keeps control. Otherwise the first matching
    /// slot in HotkeySlots.All is used.
    /// </summary>
    private void HandleChordKeyDown(int vk, bool repeat, List<HotkeySignal> output)
    {
        // 評価中のホットキーに一致すればそれを優先する
        if (_activeSlot is { } active && _configs.TryGetValue(active, out var activeCfg)
            && !activeCfg.IsModifierOnly && MatchesChord(activeCfg, vk))
        {
            HandleChordDown(active, activeCfg, repeat, output);
            return;
        }
        foreach (HotkeySlot slot in HotkeySlots.All)
        {
            if (_configs.TryGetValue(slot, out var cfg) && !cfg.IsModifierOnly && MatchesChord(cfg, vk))
            {
                HandleChordDown(slot, cfg, repeat, output);
                return;
            }
        }
    }

    private void HandleChordDown(HotkeySlot slot, HotkeyConfig cfg, bool repeat, List<HotkeySignal> output)
    {
        // A Hold slot calls BeginHold on every key-down, including repeats; BeginHold ignores
        // these once a slot is active.
        if (cfg.Trigger == HotkeyTrigger.Hold)
        {
            BeginHold(slot, output);
            return;
        }

        // Repeats are ignored so that holding the key does not keep toggling.
        if (!repeat) Toggle(slot, output);
    }

    private void HandleChordKeyUp(int vk, List<HotkeySignal> output)
    {
        if (_activeSlot is not { } active || !_configs.TryGetValue(active, out var cfg))
            return;

        // Only releasing the main key ends a chord hold. Modifier releases go through
        // HandleModifier, which never ends a chord config, so letting go of Ctrl before A keeps
        // the hold until A is released.
        if (cfg.IsModifierOnly || cfg.Trigger != HotkeyTrigger.Hold || cfg.Vk != vk)
            return;

        EndHold(active, output);
    }

    /// <summary>メインキーが一致し、押下中の修飾キーが左右を区別せずに設定と一致するか。</summary>
    private bool MatchesChord(HotkeyConfig cfg, int vk)
        => cfg.Vk == vk && _held.Coarse() == cfg.Modifiers.Coarse();

    private void Toggle(HotkeySlot slot, List<HotkeySignal> output)
    {
        var role = slot.Role();
        if (_isToggleRecording)
        {
            // Matching is by role, not slot, so PrimaryAlt can stop a recording that Primary
            // started.
            if (ActiveRole != role) return;
            _isToggleRecording = false;
            _activeSlot = null;
            output.Add(new HotkeySignal(HotkeySignalKind.PressEnded, role));
        }
        else
        {
            // Another slot is active, so a toggle start is refused.
            if (_activeSlot is not null) return; // 別のホットキーが評価中なら開始しない
            _isToggleRecording = true;
            _activeSlot = slot;
            output.Add(new HotkeySignal(HotkeySignalKind.PressStarted, role));
        }
    }

    private void BeginHold(HotkeySlot slot, List<HotkeySignal> output)
    {
        // At most one slot is active, so a hold start is refused while another slot is active.
        if (_activeSlot is not null) return;
        _activeSlot = slot;
        output.Add(new HotkeySignal(HotkeySignalKind.PressStarted, slot.Role()));
    }

    private void EndHold(HotkeySlot slot, List<HotkeySignal> output)
    {
        // Unlike Toggle, this matches the exact slot, so an alternate cannot end a hold its
        // partner started.
        if (_activeSlot != slot) return;
        _activeSlot = null;
        output.Add(new HotkeySignal(HotkeySignalKind.PressEnded, slot.Role()));
    }

    private static void AddSuppressIfNeeded(HotkeyConfig cfg, List<HotkeySignal> output)
    {
        // Suppression applies only when this event produced a signal and the config contains an
        // Alt or Win bit.
        if (output.Count == 0 || !cfg.Modifiers.HasAnyFlag(ModifierKeys.Alt | ModifierKeys.Win))
            return;
        HotkeySignal last = output[^1];
        // A start always gets a suppression signal, and an end gets one only for Toggle. So a Hold
        // release with Alt adds nothing, while a second toggle press does.
        if (last.Kind == HotkeySignalKind.PressStarted
            || (last.Kind == HotkeySignalKind.PressEnded && cfg.Trigger == HotkeyTrigger.Toggle))
        {
            output.Add(new HotkeySignal(HotkeySignalKind.SuppressModifierSideEffect, last.Role));
        }
    }
}
