/*
 * Code-behind for the experimental settings view; it binds the view to the view model that the
 * caller supplies.
 */
using System.Windows.Controls;

namespace QuavaLia.App.Prefs;

/// <summary>The experimental settings pane.</summary>
public partial class ExperimentalPane : UserControl
{
    public ExperimentalPane(ExperimentalPaneViewModel vm)
    {
        InitializeComponent();
        DataContext = vm;
    }
}
