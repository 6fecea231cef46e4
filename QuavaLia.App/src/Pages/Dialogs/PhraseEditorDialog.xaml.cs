using System.Windows;
using System.Windows.Threading;
using WpfUserControl = System.Windows.Controls.UserControl;

namespace QuavaLia.App.Pages.Dialogs;

/// <summary>
/// Dialog content for adding or editing a quick phrase. DataContext is the page's
/// <c>PhraseEditorState</c>; Tag is the page view model whose commands the buttons call.
/// </summary>
public partial class PhraseEditorDialog : WpfUserControl
{
    public PhraseEditorDialog()
    {
        InitializeComponent();
        Loaded += (_, _) =>
        {
            Dispatcher.BeginInvoke(() => TextField.Focus(), DispatcherPriority.ContextIdle);
        };
    }
}
