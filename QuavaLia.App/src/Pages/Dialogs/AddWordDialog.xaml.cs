using System.Windows;
using System.Windows.Threading;
using WpfTextBox = System.Windows.Controls.TextBox;
using WpfUserControl = System.Windows.Controls.UserControl;

namespace QuavaLia.App.Pages.Dialogs;

/// <summary>
/// Dialog content for adding a word; focuses the term box once loaded.
/// </summary>
public partial class AddWordDialog : WpfUserControl
{
    public AddWordDialog()
    {
        InitializeComponent();
        Loaded += (_, _) =>
        {
            Dispatcher.BeginInvoke(() => TermBox.Focus(), DispatcherPriority.ContextIdle);
        };
    }
}
