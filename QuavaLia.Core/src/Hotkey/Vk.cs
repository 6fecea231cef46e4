/*
 * Windows virtual-key codes used by the hotkey code. ToModifier maps the side-specific codes to
 * their ModifierKeys bits and folds the generic Control, Shift and Menu codes into the left-side
 * bits.
 */
namespace QuavaLia.Core.Hotkey;

/// <summary>仮想キーコードの参照値。</summary>
public static class Vk
{
    public const int Escape = 0x1B;
    public const int Space = 0x20;
    public const int Back = 0x08;
    public const int Return = 0x0D;
    public const int Tab = 0x09;
    public const int LWin = 0x5B;
    public const int RWin = 0x5C;
    public const int Apps = 0x5D;
    public const int LShift = 0xA0;
    public const int RShift = 0xA1;
    public const int LControl = 0xA2;
    public const int RControl = 0xA3;
    public const int LMenu = 0xA4;
    public const int RMenu = 0xA5;
    public const int Shift = 0x10;
    public const int Control = 0x11;
    public const int Menu = 0x12;
    public const int CapsLock = 0x14;
    public const int Dummy = 0xFF; 
    public const int F1 = 0x70;
    /// <summary>
    /// F1 through F24 span 0x70–0x87, the same 112–135 range that HotkeyDisplay.KeyName turns into
    /// "F1".."F24".
    /// </summary>
    public const int F24 = 0x87;

    /// <summary>AltGr 押下時に送られる偽の左 Ctrl イベントの ScanCode。</summary>
    public const int AltGrFakeCtrlScan = 541;

    /// <summary>仮想キーコードに対応する修飾ビットを返す。修飾キーでない場合は None。</summary>
    public static ModifierKeys ToModifier(int vk) => vk switch
    {
        LControl or Control => ModifierKeys.LCtrl,
        RControl => ModifierKeys.RCtrl,
        LShift or Shift => ModifierKeys.LShift,
        RShift => ModifierKeys.RShift,
        LMenu or Menu => ModifierKeys.LAlt,
        RMenu => ModifierKeys.RAlt,
        LWin => ModifierKeys.LWin,
        RWin => ModifierKeys.RWin,
        _ => ModifierKeys.None,
    };

    /// <summary>
    /// True for the eleven codes ToModifier maps, including the generic Control, Shift and Menu
    /// codes; Apps (Menu key) is not a modifier.
    /// </summary>
    public static bool IsModifier(int vk) => ToModifier(vk) != ModifierKeys.None;
}
