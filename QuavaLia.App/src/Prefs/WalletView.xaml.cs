using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using QuavaLia.App.Controls;
using QuavaLia.Core.Localization;

namespace QuavaLia.App.Prefs;

/// <summary>
/// 额度面板 (<c>AccountPaneView.swift</c> cards + billing strip). Binds to the Account pane VM.
/// Delete-card uses a simple confirm alert (<see cref="PrefsDialog.Confirm"/>, shown via <c>PreferencesModal.ShowDialog</c>).
/// </summary>
public partial class WalletView : UserControl
{
    public WalletView()
    {
        InitializeComponent();
    }

    private void OnDeleteClick(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement fe || fe.DataContext is not WalletCardItem item) return;
        if (DataContext is not AccountPaneViewModel vm) return;

        var host = PreferencesModal.Of(this);
        host?.ShowDialog(PrefsDialog.Confirm(
            title: L.WalletDeleteConfirmTitle,
            body: L.WalletDeleteConfirmBody,
            confirmTitle: L.WalletDeleteCard,
            danger: true,
            onConfirm: () => _ = vm.DeleteCardAsync(item),
            onCancel: null));
    }

}
