/*
 * Registers this instance by name, port and device id; looks peers up by id.
 */
namespace QuavaLia.Core.Abstractions;

public interface ILanDiscovery
{
    bool Register(string instanceName, int port, string deviceId);
    void Unregister();
    Task<LanPeer?> FindAsync(string deviceId, TimeSpan timeout, CancellationToken ct = default);
}
