using WpfUserControl = System.Windows.Controls.UserControl;

namespace QuavaLia.App.Pages.Dialogs;

/// <summary>
/// Dialog content for reviewing dictionary candidates; DataContext is the dictionary page view model.
/// </summary>
public partial class ReviewCandidatesDialog : WpfUserControl
{
    public ReviewCandidatesDialog()
    {
        InitializeComponent();
    }
}
