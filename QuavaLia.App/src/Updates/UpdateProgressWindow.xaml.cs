/*
 * Download-progress window driven by NetSparkle through IDownloadProgress. Download callbacks are
 * moved onto the UI thread, where they advance the progress bar and end in either a ready state
 * that offers install or a failed state. Every exit (action button, cancel, close button or any
 * other close) reports DownloadProcessCompleted at most once. shouldInstall is true only when the
 * action button is pressed and the download has not failed. A close requested by NetSparkle itself
 * reports nothing.
 */
using System.Globalization;
using System.Windows;
using QuavaLia.App.Windows;
using QuavaLia.Core.Diagnostics;
using QuavaLia.Core.Localization;
using NetSparkleUpdater.Events;
using NetSparkleUpdater.Interfaces;

namespace QuavaLia.App.Updates;

/// 下载进度窗口。我们自带它（而不用 NetSparkle 的）因为交互要自己掌控：下载完成窗口
/// 会停在"已就绪 · 重启安装"状态，而不是像 NetSparkle 那样一闪就装。
public partial class UpdateProgressWindow : Window, IDownloadProgress
{
    private readonly string _version;
    /// <summary>
    /// Guards DownloadProcessCompleted so it fires once, whichever exit is taken first.
    /// </summary>
    private bool _completedRaised;
    private bool _failed;

    public UpdateProgressWindow(string version)
    {
        InitializeComponent();
        WindowChromeHelper.Attach(this);
        _version = version;
        TitleText.Text = L.UpdateDownloadingTitle(version);
        // With a total of 0 the byte text stays empty and the bar starts at 0%.
        SetProgress(0, 0, 0);

        CloseButton.Click += (_, _) => Close();
        CancelButton.Click += (_, _) => Close();
        // Once ShowFailed has set _failed, this button reports false instead of asking for an
        // install.
        ActionButton.Click += (_, _) => RaiseCompleted(!_failed);
        // 手动关窗（右上角 ×、取消按钮之外的路径）也按"稍后"处理。
        Closing += (_, _) => RaiseCompleted(shouldInstall: false);
    }

    public event DownloadInstallEventHandler? DownloadProcessCompleted;

    private void RaiseCompleted(bool shouldInstall)
    {
        if (_completedRaised) return;
        _completedRaised = true;
        DownloadProcessCompleted?.Invoke(this, new DownloadInstallEventArgs(shouldInstall));
    }

    private void SetProgress(long received, long total, int percent)
    {
        // Percentages below 0 or above 100 are clamped for both the bar and the label.
        Progress.Value = Math.Clamp(percent, 0, 100);
        PercentText.Text = Math.Clamp(percent, 0, 100).ToString(CultureInfo.InvariantCulture) + "%";
        // For example, 23,190,000 of 61,000,000 bytes shows as "22.1" of "58.2" MB; an unknown
        // total (0 or less) hides the byte text.
        BytesText.Text = total > 0 ? L.UpdateDownloadBytes(Mb(received), Mb(total)) : "";
    }

    /// <summary>
    /// Uses 1024-based megabytes with one decimal and invariant formatting, so the decimal point
    /// does not depend on the UI culture.
    /// </summary>
    private static string Mb(long bytes) => (bytes / 1024.0 / 1024.0).ToString("0.0", CultureInfo.InvariantCulture);

    // ---- 三态 ----

    internal void ShowReady()
    {
        TitleText.Text = L.UpdateReadyTitle(_version);
        DownloadSection.Visibility = Visibility.Collapsed;
        HintText.Visibility = Visibility.Collapsed;
        MessageText.Text = L.UpdateReadyMessage;
        MessageText.Visibility = Visibility.Visible;
        ReadyBadge.Visibility = Visibility.Visible;
        ActionButton.Visibility = Visibility.Visible;
        CancelButton.Content = L.UpdateLater;
        ActionButton.Focus();
    }

    private void ShowFailed()
    {
        // Set first, so any later action-button press reports false.
        _failed = true;
        TitleText.Text = L.UpdateDownloadFailedTitle;
        DownloadSection.Visibility = Visibility.Collapsed;
        HintText.Visibility = Visibility.Collapsed;
        MessageText.Text = L.UpdateDownloadFailedMessage;
        MessageText.Visibility = Visibility.Visible;
        ReadyBadge.Visibility = Visibility.Collapsed;
        ActionButton.Visibility = Visibility.Collapsed;
        CancelButton.Content = L.UpdateOk;
    }

    // ---- IDownloadProgress（下载线程回调 → 切回 UI 线程）----

    private void OnUi(Action action)
    {
        // Runs the action inline when already on the UI thread; otherwise it is queued without
        // waiting.
        if (Dispatcher.CheckAccess()) action();
        else Dispatcher.BeginInvoke(action);
    }

    void IDownloadProgress.OnDownloadProgressChanged(
        object? sender, ItemDownloadProgressEventArgs args)
        => OnUi(() => SetProgress(args.BytesReceived, args.TotalBytesToReceive, args.ProgressPercentage));

    void IDownloadProgress.FinishedDownloadingFile(bool isDownloadedFileValid)
        => OnUi(() =>
        {
            if (isDownloadedFileValid) ShowReady(); else ShowFailed();
        });

    bool IDownloadProgress.DisplayErrorMessage(string errorMessage)
    {
        AppLog.App.Warning("updates: download failed: {Message}", errorMessage);
        OnUi(ShowFailed);
        return true; // true = 我们处理了，NetSparkle 不再弹它自己的错误框
    }

    void IDownloadProgress.SetDownloadAndInstallButtonEnabled(bool shouldBeEnabled)
        => OnUi(() => ActionButton.IsEnabled = shouldBeEnabled);

    void IDownloadProgress.Show() => OnUi(() => { Show(); Activate(); });

    /// <summary>
    /// Marks completion before closing, so the Closing handler does not report "later" when
    /// NetSparkle closes the window itself.
    /// </summary>
    void IDownloadProgress.Close() => OnUi(() => { _completedRaised = true; Close(); });
}
