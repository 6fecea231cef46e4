/*
 * Activates the history view model each time the page loads, if the DataContext is one.
 */
using System.Windows;
using System.Windows.Controls;
using QuavaLia.App.Pages.ViewModels;

namespace QuavaLia.App.Pages;

public partial class HistoryPage : UserControl
{
    public HistoryPage()
    {
        InitializeComponent();
        Loaded += (_, _) => (DataContext as HistoryPageViewModel)?.Activate();
    }
}
