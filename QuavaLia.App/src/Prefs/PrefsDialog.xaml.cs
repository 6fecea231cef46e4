using System.Windows;
using System.Windows.Controls;

using QuavaLia.App.Controls;
using QuavaLia.Core.Localization;

namespace QuavaLia.App.Prefs;

/// A preferences-sheet dialog: a title, an optional one-line explainer, an optional text field
/// and a cancel/confirm button pair. Used through PreferencesModal, so the dialog lives inside
/// the preferences window rather than a native OS window.
public partial class PrefsDialog : UserControl
{
    private System.Action<string>? _onConfirm;
    private System.Action? _onCancel;

    private PrefsDialog()
    {
        InitializeComponent();
        CancelButton.Content = L.ModelsCancel;
    }

    /// Plain confirm with no input.
    public static PrefsDialog Confirm(string title, string body, string confirmTitle,
        bool danger, System.Action onConfirm, System.Action? onCancel = null,
        string? cancelLabel = null)
    {
        var d = new PrefsDialog { _onCancel = onCancel };
        d.Setup(title, body, confirmTitle, _ => onConfirm());
        if (cancelLabel != null) d.CancelButton.Content = cancelLabel;
        if (danger) d.ConfirmButton.SetResourceReference(Control.ForegroundProperty, "SystemRedBrush");
        return d;
    }

    /// Prompt + text entry; onConfirm receives the typed text. Focus lands in the field
    /// once the dialog has loaded.
    public static PrefsDialog Prompt(string title, string message, string placeholder,
        string initial, string confirmLabel, System.Action<string> onConfirm)
    {
        var d = new PrefsDialog();
        d.Setup(title, message, confirmLabel, onConfirm);
        d.Input.Visibility = Visibility.Visible;
        d.Input.Text = initial;
        Hint.SetText(d.Input, placeholder);
        d.Loaded += (_, _) => { d.Input.Focus(); d.Input.SelectAll(); };
        return d;
    }

    /// An informational modal with only a confirm button.
    public static PrefsDialog Notice(string title, string okLabel, System.Action? onOk = null)
    {
        var d = new PrefsDialog();
        d.Setup(title, "", okLabel, onOk == null ? null : _ => onOk());
        d.CancelButton.Visibility = Visibility.Collapsed;
        d.ConfirmButton.Margin = new Thickness(0);
        return d;
    }

    private void Setup(string title, string message, string confirmLabel, System.Action<string>? onConfirm)
    {
        TitleText.Text = title;
        MessageText.Text = message;
        MessageText.Visibility = message.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
        ConfirmButton.Content = confirmLabel;
        _onConfirm = onConfirm;
    }

    private void OnCancel(object sender, RoutedEventArgs e)
    {
        PreferencesModal.HostOf(this)?.Close();
        _onCancel?.Invoke();
    }

    private void OnConfirm(object sender, RoutedEventArgs e)
    {
        var input = Input.Text;
        PreferencesModal.HostOf(this)?.Close();
        _onConfirm?.Invoke(input);
    }
}
