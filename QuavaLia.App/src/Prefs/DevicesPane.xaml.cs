/*
 * Device management pane for preferences: the view model is the binding source, the send button
 * opens a freshly built transfer dialog, and both the ⋮ button and a right-click on a row open the
 * same Rename/Remove menu. Rename shows a prompt and Remove a danger confirmation, and each hands
 * its result to an async view-model call.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using QuavaLia.Core.Localization;

namespace QuavaLia.App.Prefs;

public partial class DevicesPane : UserControl
{
    private readonly DevicesPaneViewModel _vm;
    /// <summary>
    /// Factory called on every send click, so each click shows a new dialog instance.
    /// </summary>
    private readonly Func<FileTransferSendDialog> _newSendDialog;

    public DevicesPane(DevicesPaneViewModel vm, Func<FileTransferSendDialog> newSendDialog)
    {
        _vm = vm;
        _newSendDialog = newSendDialog;
        InitializeComponent();
        DataContext = vm;
    }

    /// <summary>
    /// The ?. means nothing opens when no enclosing preferences modal is found.
    /// </summary>
    private void OnSendClick(object sender, RoutedEventArgs e) => PreferencesModal.Of(this)?.ShowDialog(_newSendDialog());

    // Left-click: popup opens downward below the ⋮ button | Right-click in row: popup at mouse position
    private void OnMenuClick(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { DataContext: DeviceRowItem d } b) ShowMenu(d, b, PlacementMode.Bottom);
    }

    private void OnRowRightClick(object sender, MouseButtonEventArgs e)
    {
        if (sender is not FrameworkElement { DataContext: DeviceRowItem d } row) return;
        ShowMenu(d, row, PlacementMode.MousePoint);
        // Marking the event handled stops it from routing further after the menu opens.
        e.Handled = true;
    }

    /// <summary>Rename / Remove menu, shared by the ⋮ button and the row's right-click.</summary>
    private void ShowMenu(DeviceRowItem d, UIElement target, PlacementMode placement)
    {
        // A new menu is built per open and bound to the clicked row's device.
        var m = new ContextMenu { PlacementTarget = target, Placement = placement };
        var rename = new MenuItem { Header = L.DevicesRename };
        rename.Click += (_, _) => Rename(d);
        var remove = new MenuItem { Header = L.DevicesRemove };
        remove.SetResourceReference(Control.ForegroundProperty, "SystemRedBrush");
        remove.Click += (_, _) => Remove(d);
        m.Items.Add(rename);
        m.Items.Add(remove);
        m.IsOpen = true;
    }

    private void Rename(DeviceRowItem d) =>
        PreferencesModal.Of(this)?.ShowDialog(PrefsDialog.Prompt(
            L.DevicesRenameTitle, L.DevicesRenameBlurb, L.DevicesRenamePlaceholderWin, d.Name, L.DictSave,
            name => _ = _vm.RenameAsync(d, name)));

    private void Remove(DeviceRowItem d) =>
        PreferencesModal.Of(this)?.ShowDialog(PrefsDialog.Confirm(
            L.DevicesRemoveConfirmTitle, DevicesPaneViewModel.RemoveConfirmBody(d), L.DevicesRemove, danger: true,
            onConfirm: () => _ = _vm.RemoveAsync(d)));
}
