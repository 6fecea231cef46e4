using System.Windows;
using WpfUserControl = System.Windows.Controls.UserControl;

namespace QuavaLia.App.Pages.Dialogs;

/// <summary>
/// Confirmation dialog content for clearing the clipboard.
/// </summary>
public partial class ClearClipboardDialog : WpfUserControl
{
    public ClearClipboardDialog()
    {
        InitializeComponent();
    }
}
