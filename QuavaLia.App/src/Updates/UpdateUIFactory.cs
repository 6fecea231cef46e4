/*
 * Supplies NetSparkle's UI. Update-available and progress windows come from this app's own
 * classes, and each status message becomes a localized info window. The progress window's title
 * uses the version remembered from the latest update-available window, so
 * CreateUpdateAvailableWindow must run before CreateProgressWindow for that title to carry a
 * version. Toasts are switched off.
 */
using System.Collections.Generic;
using QuavaLia.Core.Diagnostics;
using QuavaLia.Core.Localization;
using NetSparkleUpdater;
using NetSparkleUpdater.Interfaces;

namespace QuavaLia.App.Updates;

/// 把 NetSparkle 的 UI 钩子接到我们自己做的那几个弹窗上。它是 UpdateManager 的全权主人
/// （构造函数会塞默认 UIFactory），所以只能在工厂这一层换。
internal sealed class UpdateUIFactory : IUIFactory
{
    /// <summary>
    /// The version given to the constructor is used for display instead of the currentVersion
    /// parameter NetSparkle passes in.
    /// </summary>
    private readonly string _currentVersion;

    public UpdateUIFactory(string currentVersion)
    {
        _currentVersion = currentVersion;
    }

    public bool HideReleaseNotes { get; set; }
    public bool HideSkipButton { get; set; }
    public bool HideRemindMeLaterButton { get; set; }

    public string? ReleaseNotesHTMLTemplate { get; set; }

    public string? AdditionalReleaseNotesHeaderHTML { get; set; }

    /// NetSparkle 没有"进度窗口创建"之前告知版本号的钩子，下载标题带版本号就靠这里偷看一眼。
    private string _pendingVersion = "";

    public IUpdateAvailable CreateUpdateAvailableWindow(List<AppCastItem> updates,
        ISignatureVerifier signatureVerifier, string currentVersion = "", string appName = "",
        bool isUpdateAlreadyDownloaded = false)
    {
        IUpdateAvailable window = new UpdateAvailableWindow(updates, _currentVersion);
        _pendingVersion = UpdateAvailableWindow.DisplayVersion(window.CurrentItem);
        // The hide flags are applied to each new window after it is built, so changing them
        // affects only later windows.
        if (HideReleaseNotes) window.HideReleaseNotes();
        if (HideSkipButton) window.HideSkipButton();
        if (HideRemindMeLaterButton) window.HideRemindMeLaterButton();
        return window;
    }

    public IDownloadProgress CreateProgressWindow(string downloadTitle, string actionButtonTitleAfterDownload)
        => new UpdateProgressWindow(_pendingVersion);

    public ICheckingForUpdates ShowCheckingForUpdates() => UpdateMessageWindow.Checking();

    /// <summary>
    /// The installer file name is not shown; the same generic download-failure text is used as in
    /// ShowDownloadErrorMessage.
    /// </summary>
    public void ShowUnknownInstallerFormatMessage(string downloadFileName)
        => UpdateMessageWindow.ShowInfo(L.UpdateDownloadFailedTitle, L.UpdateDownloadFailedMessage);

    public void ShowVersionIsUpToDate()
        => UpdateMessageWindow.ShowInfo(L.UpdateUpToDateTitle, L.UpdateUpToDateMessage(_currentVersion));

    public void ShowVersionIsSkippedByUserRequest()
        => UpdateMessageWindow.ShowInfo(L.UpdateUpToDateTitle, L.UpdateSkippedMessage);

    public void ShowCannotDownloadAppcast(string appcastUrl)
        => UpdateMessageWindow.ShowInfo(L.UpdateCheckFailedTitle, L.UpdateCheckFailedMessage);

    /// <summary>
    /// Returning false means no toasts are offered, which matches the empty ShowToast.
    /// </summary>
    public bool CanShowToastMessages() => false;

    public void ShowToast(Action clickHandler) { }

    public void ShowDownloadErrorMessage(string message, string appcastUrl)
        => UpdateMessageWindow.ShowInfo(L.UpdateDownloadFailedTitle, L.UpdateDownloadFailedMessage);

    public void Shutdown() { }
}
