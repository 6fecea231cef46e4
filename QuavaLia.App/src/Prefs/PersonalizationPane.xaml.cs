using System.Windows.Controls;

namespace QuavaLia.App.Prefs;

/// <summary>The personalization pane, bound to <see cref="PersonalizationPaneViewModel"/>.</summary>
public partial class PersonalizationPane : UserControl
{
    public PersonalizationPane(PersonalizationPaneViewModel vm)
    {
        InitializeComponent();
        DataContext = vm;
    }
}
