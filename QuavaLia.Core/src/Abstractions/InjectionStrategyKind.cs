/*
 * Names the three ways to deliver text: clipboard paste, keystrokes, or UI Automation.
 */
namespace QuavaLia.Core.Abstractions;

public enum InjectionStrategyKind
{
    Clipboard,
    Keystroke,
    Uia,
}
