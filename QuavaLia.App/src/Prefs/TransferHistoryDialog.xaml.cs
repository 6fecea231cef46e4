using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuavaLia.App.Controls;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Localization;
using QuavaLia.Core.Storage;

namespace QuavaLia.App.Prefs;

/// <summary>
/// 传输记录 page（<c>TransferHistoryView</c>，全屏页）. Top bar: back chevron + title + 清空;
/// list of day cards; click opens / 右键-or-Reveal selects. Back is via the
/// chevron (no Cancel button, mirroring macOS's chevron-only page).
/// </summary>
public partial class TransferHistoryDialog : UserControl
{
    private readonly TransferHistoryStore _store;
    private readonly IShell _shell;          // only for OpenFile / RevealInExplorer
    private readonly Action _back;
    private TransferHistoryViewModel? _vm;

    public TransferHistoryDialog(TransferHistoryStore store, IShell shell, Action back)
    {
        _store = store;
        _shell = shell;
        _back = back;
        InitializeComponent();
        // The VM is created on Loaded (not in the ctor): a UserControl sits in the visual tree even
        // while the host is CLOSED, so a ctor-time VM would pin this instance alive via the store's
        // Changed handler forever. It's disposed on Unloaded — after which no
        // store change can reach us, so we dispose in place with no pin and no leak.
        Loaded += (_, _) => DataContext = _vm ?? (_vm = new TransferHistoryViewModel(_store));
        Unloaded += (_, _) => { _vm?.Dispose(); _vm = null; };
    }

    private void OnDoneClick(object sender, RoutedEventArgs e) => _back();   // (Done button)

    /// <summary>
    /// 顶部 "清空" — confirm modal. Confirm clears the store and re-opens the list; dismiss re-opens the list.
    /// </summary>
    private void OnClearClick(object sender, RoutedEventArgs e)
    {
        var host = PreferencesModal.HostOf(this);             // (ContentPanel)
        host?.Open(PrefsDialog.Confirm(
            L.TransferHistoryClearConfirm,
            L.TransferHistoryClearNote,
            L.TransferHistoryClear, danger: true,
            onConfirm: () => { _store.Clear(); host.Open(this); },
            onCancel: () => host.Open(this)));
    }

    /// <summary>
    /// Click a row (not its Reveal button) → open the file if it still exists; otherwise a tiny
    /// "can't open it" modal alert. Nothing to open → no-op.
    /// </summary>
    private void OnRowClick(object sender, MouseButtonEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is TransferRecordItem item && item.CanOpen)
            Open(item);
    }

    /// <summary>Reveal button — shows the row in Explorer (or the same missing alert).</summary>
    private void OnRevealClick(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is TransferRecordItem item)
            Reveal(item);
    }

    /// <summary>右键 → 「在文件夹中显示 / 删除记录」 popup — or just 「删除记录」 when there's no
    /// file to reveal.</summary>
    private void OnRowRightClick(object sender, MouseButtonEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is not TransferRecordItem item) return;
        var menu = new ContextMenu { PlacementTarget = (UIElement)sender };
        if (item.CanOpen)
            menu.Items.Add(MenuItem(L.RevealInExplorer, () => Reveal(item)));
        menu.Items.Add(MenuItem(L.TransferHistoryDelete, () => _vm?.Remove(item)));
        menu.IsOpen = true;
        e.Handled = true;
    }

    private void Open(TransferRecordItem item)
    {
        if (item.ExistingFile is { } file) _shell.OpenFile(file);
        else ShowMissing();
    }

    private void Reveal(TransferRecordItem item)
    {
        if (item.ExistingFile is { } file) _shell.RevealInExplorer(file);
        else ShowMissing();
    }

    /// <summary>
    /// 缺失: a small inline alert swaps in over the LIST (PrefsDialog.Notice → ModalHost.ContentPanel);
    /// OK re-opens the history page. Never dropped from the list.
    /// </summary>
    private void ShowMissing()
    {
        PreferencesModal.HostOf(this)?.Open(PrefsDialog.Notice(L.TransferHistoryMissing, L.TransferHistoryOK, ReturnHereLater()));
    }

    /// <summary>Re-opens this history content page in the ContentPanel (e.g. from an OK/dismiss handler).</summary>
    private Action? ReturnHereLater()
    {
        var host = PreferencesModal.HostOf(this);
        return () => host?.Open(this);
    }

    private static MenuItem MenuItem(string header, Action onClick)
    {
        var item = new MenuItem { Header = header };
        item.Click += (_, _) => onClick();
        return item;
    }
}
