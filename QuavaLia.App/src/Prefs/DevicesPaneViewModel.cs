using System.Net.Http;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QuavaLia.Core.Account;
using QuavaLia.Core.Localization;
using QuavaLia.Core.Net;
using QuavaLia.Core.Storage;
using QuavaLia.Core.Sync;

namespace QuavaLia.App.Prefs;

/// <summary>Data side of the devices pane: this device's own toggles mirror
/// <see cref="Preferences"/>; the device list is read live — never persisted — from the device
/// registry. Signed in ⇒ this device self-registers first so it is in the list; signed out ⇒ a
/// short lead-in instead, no self entry.</summary>
public sealed partial class DevicesPaneViewModel : ObservableObject, IDisposable
{
    private static readonly TimeSpan RefreshInterval = DeviceRegistry.HeartbeatInterval;
    private readonly Preferences _prefs;
    private readonly AccountStore _account;
    private readonly DeviceRegistry _registry;
    private readonly ProfileSync _profileSync;
    private readonly Action _goToAccount;
    private readonly CancellationTokenSource _life = new();

    [NotifyPropertyChangedFor(nameof(Footer), nameof(HasFooter), nameof(HasDevices))]
    [ObservableProperty]
    private IReadOnlyList<DeviceRowItem> _devices = Array.Empty<DeviceRowItem>();

    [NotifyPropertyChangedFor(nameof(Footer), nameof(HasFooter))]
    [ObservableProperty]
    private bool _loading = true;

    [NotifyPropertyChangedFor(nameof(Footer), nameof(HasFooter), nameof(HasHint))]
    [ObservableProperty]
    private string _hint = "";

    public DevicesPaneViewModel(
        Preferences prefs, AccountStore account, DeviceRegistry registry, ProfileSync profileSync,
        Action goToAccount)
    {
        _prefs = prefs;
        _account = account;
        _registry = registry;
        _profileSync = profileSync;
        _goToAccount = goToAccount;
        _prefs.PropertyChanged += OnPrefsChanged;
        _account.PropertyChanged += OnAccountChanged;
        _registry.PropertyChanged += OnRegistryChanged;
        Strings.LanguageChanged += OnLanguageChanged;
        LoadAsync();
        RefreshLoopAsync(_life.Token);
    }

    public bool IsSignedIn => _account.IsSignedIn;
    public bool HasDevices => Devices.Count > 0;

    /// <summary>Loading / empty-state line.</summary>
    public string Footer => Loading ? L.DevicesLoading : L.DevicesEmpty;
    public bool HasFooter => Devices.Count <= 1 && Hint.Length == 0;
    public bool HasHint => Hint.Length > 0;

    public bool CrossDevicePaste
    {
        get => _prefs.CrossDevicePaste;
        set => _prefs.CrossDevicePaste = value;
    }

    public bool PhraseCloudSync
    {
        get => _prefs.PhraseCloudSync;
        set
        {
            _prefs.PhraseCloudSync = value;
            if (value) _ = _profileSync.PullPhrasesAsync(force: true);
        }
    }

    [RelayCommand]
    private void GoToAccount() => _goToAccount();

    /// <summary>Remove-confirm body; the self entry gets its own Windows wording.</summary>
    public static string RemoveConfirmBody(DeviceRowItem d) => d.IsSelf
        ? L.DevicesRemoveSelfConfirmBodyWin(d.Name)
        : L.DevicesRemoveConfirmBody(d.Name);

    public async Task RenameAsync(DeviceRowItem d, string name)
    {
        var clean = name.Trim();
        if (clean.Length > DeviceRegistry.MaxNameLength) clean = clean[..DeviceRegistry.MaxNameLength];
        if (clean.Length == 0 || clean == d.Name) return;
        try
        {
            await _registry.RenameAsync(d.Device.DeviceId, clean);
            await _registry.RefreshAsync();
        }
        catch (Exception ex) when (ex is OpsException or HttpRequestException or TaskCanceledException)
        {
            Hint = PrefsErrors.Describe(ex);
        }
    }

    public async Task RemoveAsync(DeviceRowItem d)
    {
        try
        {
            await _registry.RemoveAsync(d.Device.DeviceId);
            await _registry.EnsureRegisteredAsync(); // registration is where a removed self learns DEVICE_REVOKED
        }
        catch (Exception ex) when (ex is OpsException or HttpRequestException or TaskCanceledException)
        {
            Hint = PrefsErrors.Describe(ex);
        }
    }

    public void Dispose()
    {
        _life.Cancel();
        _life.Dispose();
        _prefs.PropertyChanged -= OnPrefsChanged;
        _account.PropertyChanged -= OnAccountChanged;
        _registry.PropertyChanged -= OnRegistryChanged;
        Strings.LanguageChanged -= OnLanguageChanged;
    }

    private async Task LoadAsync()
    {
        if (!_account.IsSignedIn) // no account: show nothing but a short lead-in
        {
            Devices = Array.Empty<DeviceRowItem>();
            Loading = false;
            return;
        }
        Loading = true;
        // Self-registration once signed in; afterwards the registry keeps the list fresh on its
        // heartbeat cadence and the loop below turns that cadence into UI refreshes.
        var list = await _registry.EnsureRegisteredAsync();
        if (list is not null)
        {
            Devices = Rows(list);
            Hint = "";
        }
        else
        {
            Hint = L.DevicesLoadFailed;
        }
        Loading = false;
    }

    /// <summary>Pane-lifetime refresh loop on the registry's heartbeat cadence (read-only list
    /// read ⇒ the non-destructive <see cref="DeviceRegistry.RefreshAsync"/>).</summary>
    private async Task RefreshLoopAsync(CancellationToken ct)
    {
        using var timer = new PeriodicTimer(RefreshInterval);
        try
        {
            while (await timer.WaitForNextTickAsync(ct))
            {
                if (_account.IsSignedIn) await _registry.RefreshAsync(ct);
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    private IReadOnlyList<DeviceRowItem> Rows(IReadOnlyList<OpsDevice> list) =>
        list.Select(d => new DeviceRowItem(d, d.DeviceId == _registry.SelfDeviceId)).ToList();

    private void OnRegistryChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(DeviceRegistry.Devices) || !_account.IsSignedIn) return;
        Devices = Rows(_registry.Devices);
        if (Devices.Count > 0) Hint = "";
    }

    private void OnAccountChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(AccountStore.IsSignedIn)) return;
        OnPropertyChanged(nameof(IsSignedIn));
        LoadAsync(); // sign-in registers + fetches; sign-out blanks the list back to the lead-in
    }

    private void OnPrefsChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(Preferences.CrossDevicePaste) or nameof(Preferences.PhraseCloudSync))
            OnPropertyChanged(e.PropertyName);
    }

    private void OnLanguageChanged()
    {
        // Rebuild the rows so their localized text is read again.
        Devices = Rows(Devices.Select(d => d.Device).ToList());
        OnPropertyChanged(nameof(Footer));
    }
}

/// <summary>Device row: name + "platform · status" line, the online dot, and the self flag.</summary>
public sealed record DeviceRowItem(OpsDevice Device, bool IsSelf)
{
    public string Name => Device.Name;
    public bool IsOnline => Device.Online;

    /// <summary>The computer glyph is picked by OS, not by online state.</summary>
    public bool IsComputer => Device.Platform is "macos" or "windows";

    public string StatusLine => L.DevicesPlatform(Device.Platform) + " · "
        + (Device.Online ? L.DevicesOnline : L.DevicesOffline);
}
