/*
 * Hosts the self-repair check. It runs the SelfRepairEngine, lists its steps, and offers copying
 * the report, ending duplicate instances and restarting the app. Engine and language change
 * events, the copy button and the copy timer all lead to Refresh, which sets button text,
 * enablement and visibility from the engine's state. Closing only hides the window, so ShowAndRun
 * can show the same instance again and start a new run.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using QuavaLia.App.Composition;
using QuavaLia.App.Controls;
using QuavaLia.App.Prefs;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Diagnostics;
using QuavaLia.Core.Localization;

namespace QuavaLia.App.Windows;

public partial class SelfRepairWindow : Window
{
    private readonly SelfRepairEngine _engine;
    private readonly IShell _shell;
    private readonly Action<string> _copyText;
    /// <summary>
    /// Turns the "copied" caption back off two seconds after the last copy.
    /// </summary>
    private readonly DispatcherTimer _copiedTimer = new() { Interval = TimeSpan.FromSeconds(2) };
    private bool _copied;

    public SelfRepairWindow(SelfRepairEngine engine, IShell shell, Action<string> copyText)
    {
        _engine = engine;
        _shell = shell;
        _copyText = copyText;
        InitializeComponent();
        WindowChromeHelper.Attach(this);

        // BeginInvoke queues Refresh on the window's UI thread, whichever thread raises the event.
        _engine.Changed += () => Dispatcher.BeginInvoke(Refresh);
        Strings.LanguageChanged += () => Dispatcher.BeginInvoke(Refresh);
        _copiedTimer.Tick += (_, _) =>
        {
            _copiedTimer.Stop();
            _copied = false;
            Refresh();
        };

        RunButton.Click += (_, _) => RunNow();
        CopyButton.Click += (_, _) =>
        {
            _copyText(_engine.Report);
            _copied = true;
            // Stop then Start restarts the countdown, so repeated clicks keep the "copied" caption
            // until two seconds after the last one.
            _copiedTimer.Stop();
            _copiedTimer.Start();
            Refresh();
        };
        TerminateButton.Content = L.RepairTerminateDuplicates;
        TerminateButton.Click += (_, _) => _engine.TerminateDuplicates();
        RestartButton.Click += (_, _) => ConfirmRestart();

        Refresh();
    }

    public void ShowAndRun()
    {
        Show();
        if (WindowState == WindowState.Minimized)
            WindowState = WindowState.Normal;
        Activate();
        RunNow();
    }

    /// <summary>
    /// The task is discarded. RunSafeAsync catches every exception, so a failed run only leaves a
    /// log entry.
    /// </summary>
    private void RunNow() => _ = RunSafeAsync();

    private async Task RunSafeAsync()
    {
        try
        {
            await _engine.RunAsync();
        }
        catch (Exception e)
        {
            AppLog.App.Warning("self repair: 检测中断 {Error}", e.GetType().Name);
        }
    }

    private void Refresh()
    {
        StepList.ItemsSource = _engine.Steps;
        var running = _engine.IsRunning;
        var hasReport = _engine.Report.Length > 0;
        // Caption priority: "running" while a run is in progress, otherwise "rerun" once a report
        // exists, otherwise the first-run caption.
        RunButton.Content = running ? L.RepairRunning : hasReport ? L.RepairRerun : L.RepairRun;
        RunButton.IsEnabled = !running;
        CopyButton.Visibility = hasReport ? Visibility.Visible : Visibility.Collapsed;
        CopyButton.Content = _copied ? L.RepairCopied : L.RepairCopyReport;
        TerminateButton.Visibility = _engine.DuplicateInstanceCount > 0 ? Visibility.Visible : Visibility.Collapsed;
        RestartButton.IsEnabled = !running;
    }

    private void OnFixClick(object sender, RoutedEventArgs e)
    {
        // Only a sender tagged OpenMicrophoneSettings triggers an action; any other tag is
        // ignored.
        if (sender is FrameworkElement { Tag: RepairFix.OpenMicrophoneSettings })
            _shell.OpenMicrophonePrivacySettings();
    }

    private void ConfirmRestart()
    {
        var dialog = PrefsDialog.Confirm(
            title: L.RepairRestartApp,
            body: L.RepairRestartConfirm,
            confirmTitle: L.RepairRestartApp,
            danger: true,
            onConfirm: RestartApp,
            onCancel: null,
            cancelLabel: null);
        ModalHost.SetIsAlert(dialog, true);
        DialogHost.Open(dialog);
    }

    /// <summary>
    /// Starts a new copy of the current executable with --restart. The app is asked to exit only
    /// after that start returns without throwing. If the path is unknown or the start throws, the
    /// current process keeps running.
    /// </summary>
    private static void RestartApp()
    {
        var exe = Environment.ProcessPath;
        if (string.IsNullOrEmpty(exe))
            return;
        try
        {
            var startInfo = new ProcessStartInfo(exe) { UseShellExecute = false };
            startInfo.ArgumentList.Add("--restart");
            Process.Start(startInfo)?.Dispose();
        }
        catch (Exception e)
        {
            AppLog.App.Warning("self repair: 重启失败 {Error}", e.GetType().Name);
            return;
        }

        Bootstrapper.RequestExit();
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        // Cancelling the close keeps the window alive for later ShowAndRun calls.
        e.Cancel = true;
        Hide();
        base.OnClosing(e);
    }
}
