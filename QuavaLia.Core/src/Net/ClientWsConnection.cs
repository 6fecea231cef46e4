/*
 * Wraps ClientWebSocket as IWsConnection. It connects with custom headers and a per-host
 * certificate check, serializes sends, and receives text messages. A refused upgrade that produced
 * an HTTP status is rethrown as WsHandshakeException carrying that status, so callers can branch
 * on codes such as 401 or 429. Receiving gathers text fragments until the message ends, and skips
 * binary messages.
 */
using System.Buffers.Binary;
using System.Net;
using System.Net.WebSockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using QuavaLia.Core.Abstractions;

namespace QuavaLia.Core.Net;

/// <summary>WebSocket 升级响应状态（故障分流要精确，绝不能猜）。</summary>
internal sealed partial class WsHandshakeException : Exception
{
    public int? StatusCode { get; }
}

internal sealed class ClientWsConnection : IWsConnection
{
    private readonly ClientWebSocket _ws = new();
    // 发送串行闸：SendAsync 在同一 WS 实例上非线程安全
    private readonly SemaphoreSlim _sendGate = new(1, 1);

    /// <summary>
    /// Options have to be set before ConnectAsync, because ClientWebSocket rejects option changes
    /// after it starts connecting.
    /// </summary>
    public async Task ConnectAsync(Uri uri, IReadOnlyDictionary<string, string> headers, CancellationToken ct)
    {
        foreach (var (k, v) in headers) _ws.Options.SetRequestHeader(k, v);
        _ws.Options.RemoteCertificateValidationCallback = CertificatePinning.ForHost(uri.Host);
        _ws.Options.CollectHttpResponseDetails = true;   // 握手失败时取 HTTP 状态码
        // An HttpStatusCode of 0 means no HTTP response was read, as with a DNS or TLS failure.
        // Those WebSocketExceptions pass through unchanged.
        try { await _ws.ConnectAsync(uri, ct).ConfigureAwait(false); }
        catch (WebSocketException e) when (_ws.HttpStatusCode is not 0)
        { throw new WsHandshakeException((int)_ws.HttpStatusCode, e); }
    }

    public Task SendTextAsync(string text, CancellationToken ct) =>
        SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, ct);

    public Task SendBinaryAsync(ReadOnlyMemory<byte> data, CancellationToken ct) =>
        SendAsync(data, WebSocketMessageType.Binary, ct);

    private async Task SendAsync(ReadOnlyMemory<byte> data, WebSocketMessageType type, CancellationToken ct)
    {
        await _sendGate.WaitAsync(ct).ConfigureAwait(false);   // 串行发送闸
        try { await _ws.SendAsync(data, type, true, ct).ConfigureAwait(false); }
        finally { _sendGate.Release(); }
    }

    public async Task<string?> ReceiveTextAsync(CancellationToken ct)
    {
        // Chunk buffer of 8192 bytes. A longer message spans several ReceiveAsync calls and is
        // joined in ms.
        var buffer = new byte[8192];
        using var ms = new MemoryStream();
        while (true)
        {
            var result = await _ws.ReceiveAsync(buffer.AsMemory(), ct).ConfigureAwait(false);
            // A close frame ends reading with null, and any partial text gathered so far is
            // discarded.
            if (result.MessageType == WebSocketMessageType.Close) return null;
            if (result.MessageType == WebSocketMessageType.Text)  // 文本帧分片累积
                ms.Write(buffer, 0, result.Count);
            if (result.EndOfMessage)
            {
                if (result.MessageType == WebSocketMessageType.Text)
                    return Encoding.UTF8.GetString(ms.GetBuffer(), 0, (int)ms.Length);
                // Nothing was written for a binary message. The reset starts the next message from
                // empty.
                ms.SetLength(0);  // 非文本消息丢弃
            }
        }
    }

    public void Abort() => _ws.Abort();
    public void Dispose() { _ws.Dispose(); _sendGate.Dispose(); }
}

internal sealed partial class WsHandshakeException
{
    public WsHandshakeException(int statusCode, Exception inner)
        : base($"WebSocket upgrade refused: HTTP {statusCode}", inner) => StatusCode = statusCode;
}
