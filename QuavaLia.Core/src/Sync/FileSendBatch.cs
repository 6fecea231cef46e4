using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Diagnostics;
using QuavaLia.Core.Net;

namespace QuavaLia.Core.Sync;

/// <summary>How a single file send ended.</summary>
public sealed record FileSendOutcome(
    TransferSendStatus Status,
    /// <summary>The last route tried: "lan" or "relay"; "" when none was.</summary>
    string Route,
    /// <summary>Whether a send was actually attempted.</summary>
    bool Attempted,
    string? Error);

/// <summary>
/// Sends one or more files to one peer: LAN first, then the cloud. The result carries the route taken.
/// </summary>
public sealed class FileSendBatch
{
    private readonly OpsApi _api;
    private readonly FileTransferClient _relay;
    private readonly ILanDiscovery _discovery;
    private readonly string _selfId;

    // Cached for the batch as a whole. A null result is cached too, so many files to an absent peer
    // cost one FindAsync, not one each.
    private bool _lookedUp;
    private LanPeer? _peer;

    public FileSendBatch(OpsApi api, FileTransferClient relay, ILanDiscovery discovery, string selfId)
    {
        _api = api;
        _relay = relay;
        _discovery = discovery;
        _selfId = selfId;
    }

    /// <summary>
    /// Send one file. <paramref name="onRoute"/> is called with "finding" right before the LAN lookup, then
    /// "lan" or "relay" as soon as the route is decided, so a slow lookup does not read as a frozen "connecting".
    /// <paramref name="progress"/> is reported per chunk on either route.
    /// </summary>
    public async Task<FileSendOutcome> SendAsync(
        string filePath,
        string toDeviceId,
        string toPlatform,
        Action<string> onRoute,
        IProgress<double>? progress = null,
        CancellationToken ct = default)
    {
        var info = new FileInfo(filePath);
        var size = info.Length;
        if (size > LanProtocol.MaxBodyBytes)
            return new FileSendOutcome(TransferSendStatus.OverLanLimit, "", false, null);

        // LAN first. The peer is looked up once per batch; if it is there the file goes straight to it.
        // A failed LAN send falls through to the cloud.
        if (!_lookedUp)
        {
            onRoute(TransferRoute.Finding);
            _peer = await _discovery.FindAsync(toDeviceId, LanProtocol.FindTimeout, ct).ConfigureAwait(false);
            _lookedUp = true;
            AppLog.App.Information("lan send: peer {Result}", _peer == null ? "not found" : "found");
        }

        var attempted = false;
        var route = "";
        var peer = _peer;
        if (peer != null)
        {
            attempted = true;
            route = TransferRoute.Lan;
            onRoute(TransferRoute.Lan);
            try
            {
                var ticket = await _api.RequestLanTicketAsync(_selfId, toDeviceId, ct).ConfigureAwait(false);
                await LanSender.SendAsync(peer, _selfId, ticket, filePath, info.Name, size, progress, ct)
                    .ConfigureAwait(false);
                AppLog.App.Information("lan send: sent {Bytes} bytes", size);
                return new FileSendOutcome(TransferSendStatus.Sent, TransferRoute.Lan, true, null);
            }
            catch (LanSendException ex)
            {
                // The LAN send failed. Forget the peer so the remaining files go straight to the cloud.
                AppLog.App.Information("lan send: fall back after {Error} status={Status}", ex.Message, ex.Status);
                _peer = null;
            }
            catch (Exception ex) when (ex is OpsException or HttpRequestException or OperationCanceledException
                                      && !ct.IsCancellationRequested)
            {
                // The ticket request failed before the LAN attempt; try the relay next.
                AppLog.App.Information("lan send: fall back, ticket failed {Error}", ex.GetType().Name);
            }

            // The LAN attempt may have reported progress; the cloud upload starts from zero.
            progress?.Report(0);
        }

        // Too large for the cloud route: a desktop peer could still take it over LAN, a phone cannot.
        if (size > OpsApi.TransferMaxBytes)
        {
            return new FileSendOutcome(
                toPlatform is "macos" or "windows"
                    ? TransferSendStatus.OverLanLimit
                    : TransferSendStatus.TooLargeOpenPhone,
                route, attempted, null);
        }

        // Cloud.
        onRoute(TransferRoute.Relay);
        var result = await _relay.SendAsync(filePath, toDeviceId, toPlatform, progress, ct).ConfigureAwait(false);
        return new FileSendOutcome(result.Status, TransferRoute.Relay, true, result.Error);
    }
}
