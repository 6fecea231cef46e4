/*
 * Maps the MainPage value shown in the page host to one of five XAML-assigned templates, and
 * groups the five page view models the window reactivates.
 */
using System.Windows;
using System.Windows.Controls;
using QuavaLia.App.Pages;
using QuavaLia.App.Pages.ViewModels;

namespace QuavaLia.App.Shell;

public sealed class PageTemplateSelector : DataTemplateSelector
{
    public DataTemplate Home { get; set; } = null!;
    public DataTemplate History { get; set; } = null!;
    public DataTemplate Clipboard { get; set; } = null!;
    public DataTemplate Dictionary { get; set; } = null!;
    public DataTemplate Snippets { get; set; } = null!;

    /// <summary>
    /// Any item that is not a MainPage, and any unlisted value, gets null, leaving the choice to
    /// the host's default.
    /// </summary>
    public override DataTemplate? SelectTemplate(object item, DependencyObject container) =>
        item is MainPage page ? page switch
        {
            MainPage.Home => Home,
            MainPage.History => History,
            MainPage.Clipboard => Clipboard,
            MainPage.Dictionary => Dictionary,
            MainPage.Snippets => Snippets,
            _ => null,
        } : null;
}

public sealed record PageViewModels(
    HomePageViewModel Home,
    HistoryPageViewModel History,
    ClipboardPageViewModel Clipboard,
    DictionaryPageViewModel Dictionary,
    SnippetsPageViewModel Snippets);
