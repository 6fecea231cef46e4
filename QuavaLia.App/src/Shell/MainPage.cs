namespace QuavaLia.App.Shell;

/// <summary>Which page is currently active.</summary>
public enum MainPage
{
    Home,
    History,
    Clipboard,
    Dictionary,
    Snippets,
}
