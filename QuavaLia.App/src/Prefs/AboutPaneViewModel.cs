using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Diagnostics;
using QuavaLia.Core.Localization;

namespace QuavaLia.App.Prefs;

/// <summary>偏好设置 → 关于 view-model — owns the device-code copy flash, the 隐私政策 / 服务条款
/// links (opened through <see cref="IShell"/>) and the update-check trigger.</summary>
public sealed partial class AboutPaneViewModel : ObservableObject, IDisposable
{
    private static readonly TimeSpan CopiedDwell = TimeSpan.FromSeconds(1.5);

    /// <summary>Privacy policy URL.</summary>
    private const string PrivacyUrl = "https://www.app-home.example/support.html#privacy";

    /// <summary>Service-agreement URL.</summary>
    private const string TermsUrl = "https://www.app-home.example/support.html#terms";

    private readonly IDeviceIdentity _identity;
    private readonly IClipboardService _clipboard;
    private readonly IShell _shell;
    private readonly Action _checkForUpdates;

    private CancellationTokenSource? _copiedReset;

    /// <summary>The device-code copy flash bit; see <see cref="DeviceCodeText"/> for what each
    /// state renders.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(DeviceCodeText))]
    private bool _copied;

    public AboutPaneViewModel(IDeviceIdentity identity, IClipboardService clipboard, IShell shell, Action checkForUpdates)
    {
        _identity = identity;
        _clipboard = clipboard;
        _shell = shell;
        _checkForUpdates = checkForUpdates;
        Strings.LanguageChanged += OnLanguageChanged;
    }

    /// <summary>The marketing version with a leading "v".</summary>
    public string VersionText => "v" + AppVersion.Current.Marketing;

    /// <summary>Whether the device code is nonempty.</summary>
    public bool HasDeviceCode => _identity.DeviceCode.Length > 0;

    /// <summary>Re-raised on <see cref="Strings.LanguageChanged"/> so the canned "已复制" string
    /// follows a live language switch.</summary>
    private void OnLanguageChanged() => OnPropertyChanged(nameof(DeviceCodeText));

    /// <summary>The canned copied string while <see cref="Copied"/> flashes, the device code
    /// otherwise.</summary>
    public string DeviceCodeText => Copied
        ? L.AboutDeviceCodeCopied
        : _identity.DeviceCode;

    [RelayCommand]
    private void OpenPrivacy() => _shell.OpenUrl(PrivacyUrl);

    [RelayCommand]
    private void OpenTerms() => _shell.OpenUrl(TermsUrl);

    [RelayCommand]
    private void CheckForUpdates() => _checkForUpdates();

    /// <summary>Copies the device code to the clipboard as sensitive text and flashes
    /// <see cref="Copied"/> for a short dwell.</summary>
    [RelayCommand]
    private async Task CopyDeviceCodeAsync()
    {
        var code = _identity.DeviceCode;
        if (code.Length == 0)
        {
            return;
        }

        _clipboard.SetText(code, excludeFromHistory: true);
        _copiedReset?.Cancel();
        var cts = new CancellationTokenSource();
        _copiedReset = cts;
        Copied = true;
        try
        {
            await Task.Delay(CopiedDwell, cts.Token).ConfigureAwait(true);
        }
        catch (TaskCanceledException)
        {
            return; // superseded by a newer Copy
        }

        Copied = false;
    }

    /// <summary>Cancels a pending copy-feedback dwell and unsubscribes from
    /// <see cref="Strings.LanguageChanged"/>.</summary>
    public void Dispose()
    {
        _copiedReset?.Cancel();
        Strings.LanguageChanged -= OnLanguageChanged;
    }
}
