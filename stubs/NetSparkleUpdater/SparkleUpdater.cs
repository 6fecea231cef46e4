// Stand-in for the NetSparkleUpdater library, written from the App's calls.
using System.Diagnostics;
using NetSparkleUpdater.Configurations;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Events;
using NetSparkleUpdater.Interfaces;

namespace NetSparkleUpdater;

/// <summary>
/// Checks the appcast in a loop and at the user's request, shows the <see cref="UIFactory"/>'s windows,
/// downloads and verifies the installer, starts it and then raises <see cref="CloseApplication"/>.
/// Calls into the windows are posted to the <see cref="SynchronizationContext"/> this object was created on.
/// </summary>
public class SparkleUpdater : IDisposable
{
    private readonly string _appcastUrl;
    private readonly ISignatureVerifier _verifier;
    private readonly HttpClient _http = new();
    private readonly string _downloadDirectory = Path.Combine(Path.GetTempPath(), "NetSparkleUpdater");
    private SynchronizationContext? _ui;
    private Timer? _timer;
    private TimeSpan _checkFrequency = TimeSpan.FromDays(1);
    private ICheckingForUpdates? _checkingWindow;
    private IUpdateAvailable? _updateWindow;
    private IDownloadProgress? _progressWindow;
    private CancellationTokenSource? _download;
    private bool _closeRaised;
    private volatile bool _disposed;

    public SparkleUpdater(string appcastUrl, ISignatureVerifier signatureVerifier)
    {
        _appcastUrl = appcastUrl;
        _verifier = signatureVerifier;
        _ui = SynchronizationContext.Current;
    }

    public IUIFactory? UIFactory { get; set; }

    public JSONConfiguration? Configuration { get; set; }

    /// <summary>Command-line arguments for the downloaded installer.</summary>
    public string? CustomInstallerArguments { get; set; }

    /// <summary>Kept for the caller; this stand-in never relaunches the program after installing.</summary>
    public bool RelaunchAfterUpdate { get; set; }

    /// <summary>Raised once, after the installer has started, so the program can exit.</summary>
    public event Action? CloseApplication;

    /// <summary>
    /// Checks quietly every <paramref name="checkFrequency"/>: only an update that was neither skipped nor put
    /// off is shown. The first check is at once when forced or when the last one is older than the frequency.
    /// </summary>
    public void StartLoop(bool doInitialCheck, bool forceInitialCheck, TimeSpan checkFrequency)
    {
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(checkFrequency, TimeSpan.Zero);
        ObjectDisposedException.ThrowIf(_disposed, this);
        var config = RequireConfiguration();
        _ui ??= SynchronizationContext.Current;
        _checkFrequency = checkFrequency;
        var firstCheck = !doInitialCheck ? checkFrequency
            : forceInitialCheck ? TimeSpan.Zero
            : config.LastCheckTime + checkFrequency - DateTime.UtcNow;
        if (firstCheck < TimeSpan.Zero) firstCheck = TimeSpan.Zero;
        _timer?.Dispose();
        _timer = new Timer(_ => Post(() => Check(userRequest: false, ignoreSkippedVersions: false)),
            null, firstCheck, checkFrequency);
    }

    /// <summary>Checks now with the checking window, then shows the update or says why there is none.</summary>
    public void CheckForUpdatesAtUserRequest(bool ignoreSkippedVersions = false)
    {
        // Unlike NetSparkleUpdater, where this method returns a Task of UpdateInfo that the caller
        // can await, this stub returns nothing. The check is only posted, so its outcome reaches
        // the program only through the UIFactory's windows.
        ObjectDisposedException.ThrowIf(_disposed, this);
        RequireConfiguration();
        _ui ??= SynchronizationContext.Current;
        Post(() => Check(userRequest: true, ignoreSkippedVersions));
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _timer?.Dispose();
        _download?.Cancel();
        _http.Dispose();
    }

    private JSONConfiguration RequireConfiguration()
        => Configuration ?? throw new InvalidOperationException("Configuration must be set before checking.");

    /// <summary>Runs <paramref name="action"/> on the creating thread's context (directly when there is none).</summary>
    private void Post(Action action)
    {
        if (_ui is null) action();
        else _ui.Post(_ => { if (!_disposed) action(); }, null);
    }

    private async void Check(bool userRequest, bool ignoreSkippedVersions)
    {
        var ui = UIFactory;
        var config = RequireConfiguration();
        if (_updateWindow is not null)
        {
            if (userRequest) _updateWindow.BringToFront();
            return;
        }
        if (_progressWindow is not null)
        {
            if (userRequest) _progressWindow.Show();
            return;
        }
        if (userRequest && _checkingWindow is not null) return;

        ICheckingForUpdates? checking = null;
        bool cancelled = false;
        if (userRequest && ui is not null)
        {
            checking = _checkingWindow = ui.ShowCheckingForUpdates();
            checking.UpdatesUIClosing += (_, _) => cancelled = true;
            checking.Show();
        }

        var items = await FetchAppCastAsync();
        if (checking is not null) _checkingWindow = null;
        if (cancelled || _disposed) return;
        checking?.Close();

        if (items is null)
        {
            if (userRequest) ui?.ShowCannotDownloadAppcast(_appcastUrl);
            return;
        }
        config.LastCheckTime = DateTime.UtcNow;
        Save(config);

        var comparer = VersionComparer.Instance;
        var newer = items.Where(i => comparer.Compare(i.Version, config.InstalledVersion) > 0)
            .OrderByDescending(i => i.Version, comparer).ToList();
        var skipped = ignoreSkippedVersions ? null : config.LastVersionSkipped;
        var offered = newer.Where(i => skipped is null || comparer.Compare(i.Version, skipped) > 0).ToList();
        if (offered.Count == 0)
        {
            if (!userRequest || ui is null) return;
            if (newer.Count == 0) ui.ShowVersionIsUpToDate();
            else ui.ShowVersionIsSkippedByUserRequest();
            return;
        }
        if (!userRequest && offered[0].Version == config.RemindLaterVersion && DateTime.UtcNow < config.RemindLaterUntil)
            return;

        if (ui is null) return;
        if (!userRequest && ui.CanShowToastMessages()) ui.ShowToast(() => Post(() => ShowUpdate(offered)));
        else ShowUpdate(offered);
    }

    private async Task<List<AppCastItem>?> FetchAppCastAsync()
    {
        try
        {
            var xml = await _http.GetByteArrayAsync(_appcastUrl).ConfigureAwait(false);
            return AppCastItem.Parse(xml, new Uri(_appcastUrl));
        }
        catch (Exception ex)
        {
            Trace.TraceWarning("Update check failed: {0}", ex.Message);
            return null;
        }
    }

    private void ShowUpdate(List<AppCastItem> items)
    {
        var ui = UIFactory;
        var config = RequireConfiguration();
        if (ui is null || _updateWindow is not null || _progressWindow is not null) return;
        var window = ui.CreateUpdateAvailableWindow(items, _verifier, config.InstalledVersion,
            config.ApplicationName, File.Exists(DownloadPath(items[0])));
        _updateWindow = window;
        window.UserResponded += (_, e) => OnUserResponded(window, e);
        window.Show();
    }

    /// <summary>
    /// Install, remind later and skip close the window here. None comes from the window closing itself,
    /// so it is only forgotten.
    /// </summary>
    private void OnUserResponded(IUpdateAvailable window, UpdateResponseEventArgs e)
    {
        if (_updateWindow == window) _updateWindow = null;
        if (_disposed || e.Result == UpdateAvailableResult.None) return;
        var config = RequireConfiguration();
        var item = e.UpdateItem;
        if (e.Result == UpdateAvailableResult.RemindMeLater)
        {
            config.RemindLaterVersion = item.Version;
            config.RemindLaterUntil = DateTime.UtcNow + _checkFrequency;
            Save(config);
        }
        else if (e.Result == UpdateAvailableResult.SkipUpdate)
        {
            config.LastVersionSkipped = item.Version;
            Save(config);
        }
        window.Close();
        if (e.Result == UpdateAvailableResult.InstallUpdate) Download(item);
    }

    private static void Save(JSONConfiguration config)
    {
        try { config.Save(); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Trace.TraceWarning("Saving the update state failed: {0}", ex.Message);
        }
    }

    private string DownloadPath(AppCastItem item)
    {
        var name = Path.GetFileName(new Uri(item.DownloadLink!).LocalPath);
        return Path.Combine(_downloadDirectory, string.IsNullOrEmpty(name) ? "update-" + item.Version : name);
    }

    /// <summary>
    /// Downloads (or reuses a verified earlier download), verifies, and waits in the progress window for the
    /// user: install starts the installer, anything else cancels or keeps the file for later.
    /// </summary>
    private async void Download(AppCastItem item)
    {
        var ui = UIFactory;
        if (ui is null) return;
        var progress = ui.CreateProgressWindow($"Downloading {item.ShortVersion ?? item.Version}", "Install");
        var path = DownloadPath(item);
        var cts = new CancellationTokenSource();
        bool ready = false;
        _progressWindow = progress;
        _download = cts;
        progress.DownloadProcessCompleted += (_, e) =>
        {
            if (_progressWindow == progress) _progressWindow = null;
            if (e.ShouldInstall && ready && !_disposed) Install(progress, path);
            else cts.Cancel();
        };
        progress.SetDownloadAndInstallButtonEnabled(false);
        progress.Show();
        try
        {
            var result = File.Exists(path) ? await VerifyAsync(item, path) : ValidationResult.Invalid;
            if (result == ValidationResult.Invalid)
            {
                await DownloadFileAsync(item, path, progress, cts.Token);
                result = await VerifyAsync(item, path);
            }
            else
            {
                var size = new FileInfo(path).Length;
                progress.OnDownloadProgressChanged(this, new ItemDownloadProgressEventArgs(100, item, size, size));
            }
            if (cts.IsCancellationRequested || _disposed) return;
            ready = result != ValidationResult.Invalid;
            if (!ready)
            {
                Trace.TraceWarning("The downloaded update's signature does not verify.");
                File.Delete(path);
            }
            progress.FinishedDownloadingFile(ready);
            progress.SetDownloadAndInstallButtonEnabled(ready);
        }
        catch (Exception) when (cts.IsCancellationRequested || _disposed)
        {
        }
        catch (Exception ex)
        {
            if (!progress.DisplayErrorMessage(ex.Message)) ui.ShowDownloadErrorMessage(ex.Message, _appcastUrl);
        }
        finally
        {
            if (_download == cts) _download = null;
        }
    }

    private Task<ValidationResult> VerifyAsync(AppCastItem item, string path)
        => Task.Run(() => _verifier.VerifySignatureOfFile(item.DownloadSignature, path));

    private async Task DownloadFileAsync(AppCastItem item, string path, IDownloadProgress progress, CancellationToken ct)
    {
        Directory.CreateDirectory(_downloadDirectory);
        var partial = path + ".partial";
        try
        {
            using var response = await _http.GetAsync(item.DownloadLink, HttpCompletionOption.ResponseHeadersRead, ct)
                .ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            long total = response.Content.Headers.ContentLength ?? item.UpdateSize;
            await using (var source = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false))
            await using (var target = File.Create(partial))
            {
                var buffer = new byte[81920];
                long received = 0, lastReport = 0;
                int read, lastPercent = -1;
                while ((read = await source.ReadAsync(buffer, ct).ConfigureAwait(false)) > 0)
                {
                    await target.WriteAsync(buffer.AsMemory(0, read), ct).ConfigureAwait(false);
                    received += read;
                    int percent = total > 0 ? (int)Math.Min(100, received * 100 / total) : 0;
                    if (percent == lastPercent && Environment.TickCount64 - lastReport < 250) continue;
                    lastPercent = percent;
                    lastReport = Environment.TickCount64;
                    progress.OnDownloadProgressChanged(this, new ItemDownloadProgressEventArgs(percent, item, received, total));
                }
                if (lastPercent != 100)
                    progress.OnDownloadProgressChanged(this, new ItemDownloadProgressEventArgs(100, item, received, received));
            }
            File.Move(partial, path, overwrite: true);
        }
        catch
        {
            File.Delete(partial);
            throw;
        }
    }

    /// <summary>Starts the installer with <see cref="CustomInstallerArguments"/>, then asks the program to exit.</summary>
    private void Install(IDownloadProgress progress, string path)
    {
        var arguments = CustomInstallerArguments ?? "";
        var start = Path.GetExtension(path).ToLowerInvariant() switch
        {
            ".exe" => new ProcessStartInfo(path, arguments),
            ".msi" => new ProcessStartInfo("msiexec.exe", $"/i \"{path}\" {arguments}"),
            _ => null,
        };
        if (start is null)
        {
            progress.Close();
            UIFactory?.ShowUnknownInstallerFormatMessage(Path.GetFileName(path));
            return;
        }
        start.UseShellExecute = true;
        try
        {
            Process.Start(start);
        }
        catch (Exception ex)
        {
            if (!progress.DisplayErrorMessage(ex.Message)) UIFactory?.ShowDownloadErrorMessage(ex.Message, _appcastUrl);
            return;
        }
        progress.Close();
        if (_closeRaised) return;
        _closeRaised = true;
        Post(() => CloseApplication?.Invoke());
    }
}
