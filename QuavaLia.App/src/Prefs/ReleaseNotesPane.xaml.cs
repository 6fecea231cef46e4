/*
 * Release notes view whose bindings read from the view-model supplied through its constructor.
 */
using System.Windows.Controls;
namespace QuavaLia.App.Prefs;
public partial class ReleaseNotesPane : UserControl
{
    public ReleaseNotesPane(ReleaseNotesPaneViewModel vm)
    {
        InitializeComponent();
        DataContext = vm;
    }
}
