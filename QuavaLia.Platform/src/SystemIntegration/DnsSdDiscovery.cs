using System.Net;
using System.Text;
using Makaretu.Dns;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Diagnostics;
using QuavaLia.Core.Sync;

namespace QuavaLia.Platform.SystemIntegration;

/// <summary>
/// DNS-SD over multicast DNS for LAN transfers: advertises this device as an instance of
/// <see cref="LanProtocol.ServiceType"/> with its device id in the TXT record, and finds a peer by its id.
/// One multicast service serves both; failures come back as false or null.
/// </summary>
public sealed class DnsSdDiscovery : ILanDiscovery
{
    internal const string IdKey = "id";
    private const int MaxLabelBytes = 63;
    private static readonly TimeSpan QueryInterval = TimeSpan.FromSeconds(1);

    internal static readonly DomainName ServiceName = new(LanProtocol.ServiceType);
    internal static readonly DomainName QualifiedServiceName = DomainName.Join(ServiceName, new DomainName("local"));

    private readonly object _gate = new();
    private MulticastService? _mdns;
    private ServiceDiscovery? _discovery;
    private ServiceProfile? _profile;

    public bool Register(string instanceName, int port, string deviceId)
    {
        if (port is <= 0 or > ushort.MaxValue || string.IsNullOrEmpty(deviceId)) return false;
        lock (_gate)
        {
            try
            {
                UnregisterLocked();
                var discovery = EnsureStarted();
                var profile = new ServiceProfile(new DomainName([InstanceLabel(instanceName)]), ServiceName, (ushort)port);
                profile.AddProperty(IdKey, deviceId);
                discovery.Advertise(profile);
                discovery.Announce(profile);
                _profile = profile;
                return true;
            }
            catch (Exception e)
            {
                AppLog.App.Warning("LAN advertising failed: {Error}", e.GetType().Name);
                return false;
            }
        }
    }

    public void Unregister()
    {
        lock (_gate) UnregisterLocked();
    }

    public async Task<LanPeer?> FindAsync(string deviceId, TimeSpan timeout, CancellationToken ct = default)
    {
        if (string.IsNullOrEmpty(deviceId)) return null;
        MulticastService mdns;
        try
        {
            lock (_gate) mdns = EnsureStarted().Mdns;
        }
        catch (Exception e)
        {
            AppLog.App.Warning("LAN discovery unavailable: {Error}", e.GetType().Name);
            return null;
        }

        var browse = new PeerBrowse(deviceId);
        var found = new TaskCompletionSource<LanPeer>(TaskCreationOptions.RunContinuationsAsynchronously);
        void OnAnswer(object? sender, MessageEventArgs e)
        {
            try
            {
                if (browse.Add(e.Message, e.RemoteEndPoint) is { } peer)
                {
                    found.TrySetResult(peer);
                    return;
                }
                foreach (var instance in browse.TakeUnresolved())
                    mdns.SendQuery(instance, DnsClass.IN, DnsType.ANY);
            }
            catch (Exception ex)
            {
                AppLog.App.Debug("mDNS answer skipped: {Error}", ex.GetType().Name);
            }
        }

        mdns.AnswerReceived += OnAnswer;
        try
        {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            cts.CancelAfter(timeout);
            while (!cts.IsCancellationRequested)
            {
                mdns.SendQuery(QualifiedServiceName, DnsClass.IN, DnsType.PTR);
                await Task.WhenAny(found.Task, Task.Delay(QueryInterval, cts.Token)).ConfigureAwait(false);
                if (found.Task.IsCompleted) return found.Task.Result;
            }
            return null;
        }
        catch (Exception e)
        {
            AppLog.App.Warning("LAN discovery failed: {Error}", e.GetType().Name);
            return null;
        }
        finally
        {
            mdns.AnswerReceived -= OnAnswer;
        }
    }

    private ServiceDiscovery EnsureStarted()
    {
        if (_discovery is not null) return _discovery;
        var mdns = new MulticastService();
        var discovery = new ServiceDiscovery(mdns);
        mdns.Start();
        _mdns = mdns;
        _discovery = discovery;
        return discovery;
    }

    private void UnregisterLocked()
    {
        var profile = _profile;
        _profile = null;
        if (profile is null || _discovery is null) return;
        try
        {
            _discovery.Unadvertise(profile);
        }
        catch (Exception e)
        {
            AppLog.App.Warning("LAN goodbye failed: {Error}", e.GetType().Name);
        }
    }

    /// <summary>A DNS label holds 63 bytes of UTF-8: cut the name at a character boundary.</summary>
    internal static string InstanceLabel(string name)
    {
        name = name.Trim();
        if (name.Length == 0) name = "QuavaLia";
        while (Encoding.UTF8.GetByteCount(name) > MaxLabelBytes)
            name = name[..(char.IsLowSurrogate(name[^1]) ? name.Length - 2 : name.Length - 1)];
        return name;
    }
}

/// <summary>
/// Collects mDNS answers until an instance of the service carries the wanted device id in its TXT record
/// and has an SRV record; the peer's address is where its answer came from, else its A record.
/// </summary>
internal sealed class PeerBrowse(string deviceId)
{
    private readonly Dictionary<DomainName, string> _ids = [];
    private readonly Dictionary<DomainName, SRVRecord> _services = [];
    private readonly Dictionary<DomainName, IPAddress> _sources = [];
    private readonly Dictionary<DomainName, IPAddress> _addresses = [];
    private readonly HashSet<DomainName> _instances = [];
    private readonly HashSet<DomainName> _asked = [];

    public LanPeer? Add(Message message, IPEndPoint? from)
    {
        foreach (var record in message.Answers.Concat(message.AdditionalRecords))
        {
            switch (record)
            {
                case PTRRecord ptr when ptr.Name.Equals(DnsSdDiscovery.QualifiedServiceName):
                    _instances.Add(ptr.DomainName);
                    break;
                case TXTRecord txt when IdOf(txt) is { } id:
                    _ids[txt.Name] = id;
                    if (from is not null) _sources[txt.Name] = from.Address;
                    break;
                case SRVRecord srv:
                    _services[srv.Name] = srv;
                    break;
                case ARecord a:
                    _addresses[a.Name] = a.Address;
                    break;
            }
        }

        foreach (var (instance, id) in _ids)
        {
            if (id != deviceId || !_services.TryGetValue(instance, out var srv)) continue;
            var host = _sources.GetValueOrDefault(instance) ?? _addresses.GetValueOrDefault(srv.Target);
            if (host is null) continue;
            if (host.IsIPv4MappedToIPv6) host = host.MapToIPv4();
            return new LanPeer(host.ToString(), srv.Port);
        }
        return null;
    }

    /// <summary>Instances seen without their SRV or TXT record, each returned once, to be queried.</summary>
    public IEnumerable<DomainName> TakeUnresolved()
    {
        var pending = _instances.Where(i => (!_ids.ContainsKey(i) || !_services.ContainsKey(i)) && !_asked.Contains(i)).ToList();
        _asked.UnionWith(pending);
        return pending;
    }

    private static string? IdOf(TXTRecord txt)
    {
        foreach (var s in txt.Strings)
        {
            int eq = s.IndexOf('=');
            if (eq > 0 && string.Equals(s[..eq], DnsSdDiscovery.IdKey, StringComparison.OrdinalIgnoreCase))
                return s[(eq + 1)..];
        }
        return null;
    }
}
