/*
 * Small enums for hotkey roles, press signals, and four slots: primary and translate, each with an
 * alternate.
 */
namespace QuavaLia.Core.Hotkey;

public enum HotkeyRole { Primary, Translate }
public enum HotkeySignalKind { PressStarted, PressEnded, Escape, SuppressModifierSideEffect }
public enum HotkeySlot { Primary, Translate, PrimaryAlt, TranslateAlt }
