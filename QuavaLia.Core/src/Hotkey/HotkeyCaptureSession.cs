namespace QuavaLia.Core.Hotkey;

/// <summary>
/// Absorbs one recording session's worth of key events and decides when the
/// user is done (v0.3 §5.2). Contract:
///   1. A real (non-injected) key-down of a non-modifier key completes a
///      "modifiers+vk" Toggle chord with whatever modifiers are held.
///   2. Modifier-only specs (Hold) commit once every held modifier has been
///      released, and carry all modifiers held during the session — so
///      Shift+Win's Shift release never ends a Shift+Win chord early.
///   3. Macro dirt: an injected event, or the synthetic LCtrl event with scan
///      code 0x21D (v0.3 §6 dirt source #2), is simply NOT processed.
/// Pure: no Win32, no dispatcher.
/// </summary>
public sealed class HotkeyCaptureSession
{
    private ModifierKeys _held;
    private ModifierKeys _accumulated;

    public HotkeyConfig? Result { get; private set; }

    public bool IsCompleted => Result != null;

    /// <summary>Feed one key event in arrival order; returns the completed
    /// config the first time one forms, null otherwise (including after).</summary>
    public HotkeyConfig? Process(KeyEvent e)
    {
        if (Result != null || e.IsOwnInjection) return null;

        // A synthetic LCtrl (VK 0xA2) event carries the 0x21D scan code
        // (invariant 8), which the user's real LCtrl never has.
        if (e.Vk == Vk.LControl && e.ScanCode == Vk.AltGrFakeCtrlScan) return null;

        var modifier = Vk.ToModifier(e.Vk);
        if (modifier == ModifierKeys.None)
        {
            // First real key-down of any non-modifier key — a chord.
            if (!e.IsDown) return null;
            Result = new HotkeyConfig(HotkeyTrigger.Toggle, _held, e.Vk);
            return Result;
        }

        _held = e.IsDown ? _held | modifier : _held & ~modifier;
        if (_held != ModifierKeys.None)
        {
            _accumulated |= _held;
            return null;
        }

        // Last modifier released: commit everything held during the session.
        var spec = _accumulated != ModifierKeys.None ? _accumulated : modifier;
        Result = new HotkeyConfig(HotkeyTrigger.Hold, spec, 0);
        return Result;
    }
}
