using System.Net.NetworkInformation;
using System.Runtime.Versioning;
using Microsoft.Win32;

namespace QuavaLia.Platform.SystemIntegration;

/// <summary>
/// Resume from sleep (Windows) and network changes (any OS, debounced: they come in bursts). Listens
/// from construction on; events are raised on the thread pool.
/// </summary>
public sealed class PowerAndNetworkEvents
{
    internal static readonly TimeSpan NetworkDebounce = TimeSpan.FromSeconds(1.5);

    private readonly Timer _debounce;

    public PowerAndNetworkEvents()
    {
        _debounce = new Timer(_ => NetworkChanged?.Invoke());
        NetworkChange.NetworkAddressChanged += (_, _) => OnNetworkEvent();
        NetworkChange.NetworkAvailabilityChanged += (_, _) => OnNetworkEvent();
        if (OperatingSystem.IsWindows()) SystemEvents.PowerModeChanged += OnPowerModeChanged;
    }

    public event Action? Resumed;
    public event Action? NetworkChanged;

    [SupportedOSPlatform("windows")]
    private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
    {
        if (e.Mode == PowerModes.Resume) ThreadPool.QueueUserWorkItem(_ => Resumed?.Invoke());
    }

    internal void OnNetworkEvent() => _debounce.Change(NetworkDebounce, Timeout.InfiniteTimeSpan);
}
