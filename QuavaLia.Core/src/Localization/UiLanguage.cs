namespace QuavaLia.Core.Localization;

/// <summary>
/// The macOS UI language family (UILanguageFamily): the two-way 简体中文/English choice with a one-shot OS-language
/// default. Lives in core (not the WPF <c>Language</c> bridge) so the selection mapping is unit-testable.
/// </summary>
public enum UiLanguage
{
    ZhHans,
    En,
}
