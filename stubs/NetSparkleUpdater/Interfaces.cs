// Stand-in for the NetSparkleUpdater library, written from the App's calls.
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Events;

namespace NetSparkleUpdater.Interfaces;

/// <summary>The running program as the updater sees it; <see cref="AssemblyVersion"/> is compared with the appcast.</summary>
public interface IAssemblyAccessor
{
    string AssemblyCompany { get; }
    string AssemblyCopyright { get; }
    string AssemblyDescription { get; }
    string AssemblyTitle { get; }
    string AssemblyProduct { get; }
    string AssemblyVersion { get; }
}

public interface ISignatureVerifier
{
    SecurityMode SecurityMode { get; set; }

    /// <summary>Checks a base64 signature of a downloaded file under <see cref="SecurityMode"/>.</summary>
    ValidationResult VerifySignatureOfFile(string? signature, string binaryPath);
}

/// <summary>Makes the windows the updater shows. Every call comes on the thread the updater was created on.</summary>
public interface IUIFactory
{
    bool HideReleaseNotes { get; set; }
    bool HideSkipButton { get; set; }
    bool HideRemindMeLaterButton { get; set; }
    string? ReleaseNotesHTMLTemplate { get; set; }
    string? AdditionalReleaseNotesHeaderHTML { get; set; }

    IUpdateAvailable CreateUpdateAvailableWindow(List<AppCastItem> updates, ISignatureVerifier signatureVerifier,
        string currentVersion = "", string appName = "", bool isUpdateAlreadyDownloaded = false);
    IDownloadProgress CreateProgressWindow(string downloadTitle, string actionButtonTitleAfterDownload);
    ICheckingForUpdates ShowCheckingForUpdates();
    void ShowUnknownInstallerFormatMessage(string downloadFileName);
    void ShowVersionIsUpToDate();
    void ShowVersionIsSkippedByUserRequest();
    void ShowCannotDownloadAppcast(string appcastUrl);
    bool CanShowToastMessages();
    void ShowToast(Action clickHandler);
    void ShowDownloadErrorMessage(string message, string appcastUrl);
    void Shutdown();
}

public interface IUpdateAvailable
{
    event UserRespondedToUpdate? UserResponded;
    UpdateAvailableResult Result { get; }
    AppCastItem CurrentItem { get; }
    void Show();
    void BringToFront();
    void Close();
    void HideReleaseNotes();
    void HideRemindMeLaterButton();
    void HideSkipButton();
}

public interface IDownloadProgress
{
    /// <summary>Raised once when the window is done: install (true) or not now / cancelled (false).</summary>
    event DownloadInstallEventHandler? DownloadProcessCompleted;
    void OnDownloadProgressChanged(object? sender, ItemDownloadProgressEventArgs args);
    void FinishedDownloadingFile(bool isDownloadedFileValid);
    /// <summary>Returns true when the window has shown the error itself.</summary>
    bool DisplayErrorMessage(string errorMessage);
    void SetDownloadAndInstallButtonEnabled(bool shouldBeEnabled);
    void Show();
    void Close();
}

public interface ICheckingForUpdates
{
    /// <summary>Raised when the user closes the window, which cancels the check.</summary>
    event EventHandler? UpdatesUIClosing;
    void Show();
    void Close();
}
