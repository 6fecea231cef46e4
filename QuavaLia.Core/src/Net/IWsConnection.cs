namespace QuavaLia.Core.Net;

/// <summary>
/// Seam over a client WebSocket (macOS's URLSessionWebSocketTask). The production impl wraps ClientWebSocket over
/// OpenStream (.NET 8 has no mTLS ctor and cannot force TLS1.2 on an externally-connected socket);
/// tests inject a fake. Receive is frame-durable: a receive whose token cancels after partial frame bytes were
/// read still returns the complete frame on the next call (ClientWebSocket keeps its own partial-frame buffer), so
/// callers may re-arm receives without losing frames or desyncing the socket.
/// </summary>
internal interface IWsConnection : IDisposable
{
    Task ConnectAsync(Uri uri, IReadOnlyDictionary<string, string> headers, CancellationToken ct);
    Task SendTextAsync(string text, CancellationToken ct);
    Task SendBinaryAsync(ReadOnlyMemory<byte> data, CancellationToken ct);
    /// <summary>Next complete text message; throws OperationCanceledException on cancel, or a WebSocket exception on socket death.</summary>
    Task<string> ReceiveTextAsync(CancellationToken ct);

    /// <summary>Forced hard close so no socket/TLS session outlives the owning coordinator (process-exit cleanup).</summary>
    void Abort();
}
