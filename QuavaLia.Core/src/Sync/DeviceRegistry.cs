using System.ComponentModel;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Diagnostics;
using QuavaLia.Core.Net;

namespace QuavaLia.Core.Sync;

/// <summary>
/// Per-account device registry: the source of truth for the device list UI,
/// registration, heartbeat, and the directTransfer opt-in flag. Device names are
/// capped at 64 characters (the server rejects longer names with INVALID_NAME).
///
/// The fingerprint is this machine's identity; without one nothing is registered.
/// <see cref="LocalName"/> falls back to "Windows" when the device name is blank,
/// because the server rejects an empty device name.
/// </summary>
public sealed class DeviceRegistry : INotifyPropertyChanged, IDisposable
{
    public static readonly TimeSpan HeartbeatInterval = TimeSpan.FromSeconds(30);
    public const int MaxNameLength = 64;

    private readonly OpsApi _api;
    private readonly IDeviceIdentity _identity;
    private readonly Func<bool> _isSignedIn;
    private readonly SynchronizationContext? _sync;
    private readonly SemaphoreSlim _registerGate = new(1, 1);
    private CancellationTokenSource? _heartbeat;
    private IReadOnlyList<OpsDevice> _devices = Array.Empty<OpsDevice>();
    private bool _isRevoked;

    public DeviceRegistry(OpsApi api, IDeviceIdentity identity, Func<bool> isSignedIn)
    {
        _api = api;
        _identity = identity;
        _isSignedIn = isSignedIn;
        _sync = SynchronizationContext.Current;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>This device was removed from the account (register answered
    /// DEVICE_REVOKED). The host signs out.</summary>
    public event Action? Revoked;

    /// <summary>Cached list; empty until the first refresh/register.</summary>
    public IReadOnlyList<OpsDevice> Devices => _devices;
    /// <summary>The same list without this device, for the send-target picker.</summary>
    public IReadOnlyList<OpsDevice> OtherDevices =>
        _devices.Where(d => d.DeviceId != _identity.Fingerprint).ToList();
    public bool IsRevoked => _isRevoked;
    public string SelfDeviceId => _identity.Fingerprint;

    /// <summary>Let peers open a direct connection to this device. Sent on
    /// register; a change takes effect on the next <see cref="EnsureRegisteredAsync"/>.</summary>
    public bool DirectTransfer { get; set; }

    /// <summary>This machine's display name: the device name, falling back to
    /// "Windows" when it is blank (the server rejects an empty name). Capped at
    /// <see cref="MaxNameLength"/> so it never trips the server's INVALID_NAME
    /// rejection.</summary>
    public string LocalName
    {
        get
        {
            string name = _identity.DeviceName.Trim();
            if (name.Length == 0) name = "Windows";
            return name.Length <= MaxNameLength ? name : name[..MaxNameLength];
        }
    }

    /// <summary>Register (idempotent upsert). Returns the list, or null when
    /// signed out. A revoked device sets <see cref="IsRevoked"/>, fires
    /// <see cref="Revoked"/>, and returns null. Transient failures (OPS_DOWN,
    /// network) return null WITHOUT revoking.</summary>
    public async Task<IReadOnlyList<OpsDevice>?> EnsureRegisteredAsync(CancellationToken ct = default)
    {
        string deviceId = _identity.Fingerprint;
        if (!_isSignedIn() || string.IsNullOrEmpty(deviceId)) return null;
        // Serialize registrations from concurrent callers.
        await _registerGate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            var list = await _api.RegisterDeviceAsync(deviceId, LocalName, DirectTransfer, ct).ConfigureAwait(false);
            SetRevoked(false);
            SetDevices(list);
            return list;
        }
        catch (OpsException e) when (e.IsDeviceRevoked)
        {
            AppLog.App.Warning("devices: 本机已被移除(DEVICE_REVOKED)");
            SetRevoked(true);
            Revoked?.Invoke();
            return null;
        }
        // Transient failures (OPS_DOWN, network) do not revoke.
        catch (Exception e) when ((e is OpsException or HttpRequestException or OperationCanceledException) && !ct.IsCancellationRequested)
        {
            AppLog.App.Information("devices: register failed {Error}", e.GetType().Name);
            return null;
        }
        finally
        {
            _registerGate.Release();
        }
    }

    /// <summary>Start the 30s heartbeat. Heartbeats carry no directTransfer: only
    /// register sends it.</summary>
    public void StartHeartbeat()
    {
        if (_heartbeat is not null) return;
        var cts = _heartbeat = new CancellationTokenSource();
        _ = Task.Run(async () =>
        {
            using var timer = new PeriodicTimer(HeartbeatInterval);
            try
            {
                while (await timer.WaitForNextTickAsync(cts.Token).ConfigureAwait(false))
                    await HeartbeatOnceAsync(cts.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException) { }
        });
    }

    public void StopHeartbeat()
    {
        _heartbeat?.Cancel();
        _heartbeat?.Dispose();
        _heartbeat = null;
    }

    /// <summary>One heartbeat. Failures, DEVICE_REVOKED included, are swallowed:
    /// only register declares this device removed.</summary>
    internal async Task HeartbeatOnceAsync(CancellationToken ct = default)
    {
        string deviceId = _identity.Fingerprint;
        if (!_isSignedIn() || string.IsNullOrEmpty(deviceId) || _isRevoked) return;
        try
        {
            var list = await _api.HeartbeatDeviceAsync(deviceId, ct).ConfigureAwait(false);
            SetDevices(list);
        }
        catch (Exception e) when (e is OpsException or HttpRequestException or OperationCanceledException) { }
    }

    /// <summary>Re-query. Failures leave the cache; revocation is decided only by
    /// register.</summary>
    public async Task<IReadOnlyList<OpsDevice>?> RefreshAsync(CancellationToken ct = default)
    {
        if (!_isSignedIn()) return null;
        try
        {
            var list = await _api.FetchDevicesAsync(ct).ConfigureAwait(false);
            SetDevices(list);
            return list;
        }
        catch (Exception e) when ((e is OpsException or HttpRequestException or OperationCanceledException) && !ct.IsCancellationRequested) { return null; }
    }

    /// <summary>Rename a device. The name is trimmed and capped to 64 characters
    /// BEFORE the request: the server rejects longer names with INVALID_NAME.</summary>
    public async Task RenameAsync(string deviceId, string name, CancellationToken ct = default)
    {
        string trimmed = name.Trim();
        if (trimmed.Length > MaxNameLength) trimmed = trimmed[..MaxNameLength];
        await _api.RenameDeviceAsync(deviceId, trimmed, ct).ConfigureAwait(false);
        SetDevices(_devices.Select(d => d.DeviceId == deviceId ? d with { Name = trimmed } : d).ToList());
    }

    /// <summary>Remove a device and drop it from the cached list.</summary>
    public async Task RemoveAsync(string deviceId, CancellationToken ct = default)
    {
        await _api.RemoveDeviceAsync(deviceId, ct).ConfigureAwait(false);
        SetDevices(_devices.Where(d => d.DeviceId != deviceId).ToList());
    }

    /// <summary>Sign-out cleanup: stop the heartbeat, clear the revoked flag and
    /// the cached list.</summary>
    public void Reset()
    {
        StopHeartbeat();
        SetRevoked(false);
        SetDevices(Array.Empty<OpsDevice>());
    }

    public void Dispose()
    {
        StopHeartbeat();
        _registerGate.Dispose();
    }

    private void SetDevices(IReadOnlyList<OpsDevice> list)
    {
        _devices = list;
        Notify(nameof(Devices), nameof(OtherDevices));
    }

    private void SetRevoked(bool value)
    {
        if (_isRevoked == value) return;
        _isRevoked = value;
        Notify(nameof(IsRevoked));
    }

    private void Notify(params string[] names)
    {
        var handler = PropertyChanged;
        if (handler is null) return;
        // Marshal to the UI thread: background register/heartbeat calls would
        // otherwise fire from the thread pool and break UI bindings that assume
        // the dispatcher thread.
        if (_sync is null || SynchronizationContext.Current == _sync)
        {
            foreach (var n in names) handler(this, new(n));
            return;
        }
        _sync.Post(_ =>
        {
            foreach (var n in names) handler(this, new(n));
        }, null);
    }
}
