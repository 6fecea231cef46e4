using System.Windows;
using System.Windows.Threading;
using WpfUserControl = System.Windows.Controls.UserControl;

namespace QuavaLia.App.Pages.Dialogs;

/// <summary>
/// Dialog content for adding or editing a snippet. DataContext is the page's
/// <c>SnippetEditorState</c>; Tag is the page view model whose commands the buttons call.
/// </summary>
public partial class SnippetEditorDialog : WpfUserControl
{
    public SnippetEditorDialog()
    {
        InitializeComponent();
        Loaded += (_, _) =>
        {
            Dispatcher.BeginInvoke(() => TriggerField.Focus(), DispatcherPriority.ContextIdle);
        };
    }
}
