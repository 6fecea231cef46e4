/*
 * Code-behind for the send sub-modal. The view model gets a callback that closes the host modal,
 * and device loading starts on the first Loaded event. Files reach the view model's Add method
 * from a drop or from a multi-select file picker. The history button replaces this view with a
 * history dialog whose callback reopens this same instance.
 */
using System.Windows;
using System.Windows.Controls;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Storage;
using Microsoft.Win32;

namespace QuavaLia.App.Prefs;

/// <summary>The originating device's send sub-modal, driving
/// <see cref="FileTransferSendViewModel"/>: it queues dropped or chosen files, closes itself once
/// all are sent, and opens the transfer history.</summary>
public partial class FileTransferSendDialog : UserControl
{
    private readonly FileTransferSendViewModel _vm;
    private readonly TransferHistoryStore _history;
    private readonly IShell _shell;
    private bool _loaded; // Loaded can re-fire; devices are loaded once

    public FileTransferSendDialog(FileTransferSendViewModel vm, TransferHistoryStore history, IShell shell)
    {
        _vm = vm;
        _history = history;
        _shell = shell;
        InitializeComponent();
        DataContext = vm;
        vm.AllSent = Close; // the "all sent" auto-dismiss
        Loaded += OnLoaded;
        DragEnter += (_, e) => SetDropTargeted(e.Data.GetDataPresent(DataFormats.FileDrop));
        DragLeave += (_, _) => SetDropTargeted(false);
        Drop += OnDrop;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (_loaded) return;
        _loaded = true;
        // The task is not awaited, so this handler returns before devices finish loading.
        _vm.LoadDevicesAsync();
    }

    /// <summary>Drop-target tint: dragging files over the dialog flips the frame + glyph to
    /// accent.</summary>
    private void SetDropTargeted(bool on)
    {
        if (on)
        {
            // Theme resource references are used instead of fixed brushes, so the tint follows
            // resource changes.
            DropFrame.SetResourceReference(System.Windows.Shapes.Shape.StrokeProperty, "CinnabarBrush");
            DropIcon.SetResourceReference(Controls.QtIcon.ForegroundProperty, "CinnabarBrush");
        }
        else
        {
            DropFrame.SetResourceReference(System.Windows.Shapes.Shape.StrokeProperty, "HairlineBrush");
            DropIcon.SetResourceReference(Controls.QtIcon.ForegroundProperty, "SecondaryTextBrush");
        }
    }

    private void OnDrop(object sender, DragEventArgs e)
    {
        SetDropTargeted(false);
        // Dropped data that is not a file-path array fails the type check and adds nothing.
        if (e.Data.GetData(DataFormats.FileDrop) is string[] paths) _vm.Add(paths);
    }

    private void OnChooseClick(object sender, RoutedEventArgs e)
    {
        var dlg = new OpenFileDialog { Multiselect = true };
        // ShowDialog returns a nullable bool, so only an explicit true adds files; a cancel leaves
        // the queue unchanged.
        if (dlg.ShowDialog(Window.GetWindow(this)) == true) _vm.Add(dlg.FileNames);
    }

    private void OnHistoryClick(object sender, RoutedEventArgs e)
    {
        var host = PreferencesModal.HostOf(this);
        // If no host is found, nothing opens. The lambda captures the host so the history dialog
        // can reopen this dialog in the same place.
        host?.Open(new TransferHistoryDialog(_history, _shell, () => host.Open(this)));
    }

    private void OnDoneClick(object sender, RoutedEventArgs e) => Close();

    /// <summary>
    /// This does nothing when the control is not inside a preferences modal.
    /// </summary>
    private void Close() => PreferencesModal.HostOf(this)?.Close();
}
