/*
 * Serves as both the wait window shown while checking for updates and a modal information dialog;
 * both are built only through the Checking and ShowInfo factories. Any close raises
 * UpdatesUIClosing once, guarded by _closingRaised, except a close through
 * ICheckingForUpdates.Close, which sets the flag first.
 */
using System.Windows;
using NetSparkleUpdater.Events;
using NetSparkleUpdater.Interfaces;
using QuavaLia.App.Windows;
using QuavaLia.Core.Localization;

namespace QuavaLia.App.Updates;

/// <summary>软件更新 - NetSparkle 的「正在检查」等待窗与「无更新/出错」提示窗。</summary>
public partial class UpdateMessageWindow : Window, ICheckingForUpdates
{
    bool _closingRaised;

    UpdateMessageWindow()
    {
        InitializeComponent();
        WindowChromeHelper.Attach(this);
        CloseButton.Click += (_, _) => Close();
        OkButton.Click += (_, _) => Close();
        Closing += (_, _) =>
        {
            if (_closingRaised) return;
            _closingRaised = true;
            UpdatesUIClosing?.Invoke(this, EventArgs.Empty);
        };
    }

    internal static UpdateMessageWindow Checking()
    {
        var w = new UpdateMessageWindow();
        w.Spinner.Visibility = Visibility.Visible;
        w.TitleText.Text = L.UpdateCheckingTitle;
        w.MessageText.Visibility = Visibility.Collapsed;
        w.OkButton.Content = L.UpdateCancel;
        // In checking mode the OK button acts as cancel; clicking it closes the window and so
        // raises UpdatesUIClosing.
        w.OkButton.Style = (Style)w.FindResource("UpdateSecondaryButton");
        return w;
    }

    internal static void ShowInfo(string title, string message)
    {
        var w = new UpdateMessageWindow { TitleText = { Text = title }, MessageText = { Text = message } };
        // Blocks until the user dismisses the dialog.
        w.ShowDialog();
    }

    public event EventHandler? UpdatesUIClosing;

    void ICheckingForUpdates.Show() { Show(); Activate(); }

    void ICheckingForUpdates.Close()
    {
        _closingRaised = true;
        Close();
    }
}
