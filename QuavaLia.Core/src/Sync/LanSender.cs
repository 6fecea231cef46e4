/*
 * Sends one file as one upload over a fresh TCP connection. It connects, writes the request head,
 * waits for 100 Continue, streams the file in SendChunk pieces while reporting progress, then
 * reads the final status and body. A single ResponseReader buffer serves both reads, so body bytes
 * that arrive with a header are not lost. Each step has its own deadline linked to the caller's
 * token. Timeouts and transport errors become LanSendException unless the caller cancelled.
 */
using QuavaLia.Core.Abstractions;

namespace QuavaLia.Core.Sync;

// Thrown for every send failure. Status is the HTTP status when the peer answered,
// 0 for a connect or transport failure.
public sealed class LanSendException : Exception
{
    public int Status { get; }
    public LanSendException(string message, int status = 0) : base(message) => Status = status;
}

public static class LanSender
{
    /// <summary>
    /// Used both as the FileStream buffer size and as the response buffer capacity, so a response
    /// head and body must fit in 81,920 bytes.
    /// </summary>
    private const int RawBufferSize = 81920;

    public static async Task SendAsync(LanPeer peer, string fromDeviceId, string ticket,
        string filePath, string filename, long size, IProgress<double>? progress = null,
        CancellationToken ct = default)
    {
        // Disposal closes the socket on every exit path, including the throws below.
        using var client = new System.Net.Sockets.TcpClient();
        try
        {
            using (var connect = Deadline(ct, LanProtocol.ConnectTimeout))
                await client.ConnectAsync(peer.Host, peer.Port, connect.Token).ConfigureAwait(false);
            var stream = client.GetStream();
            var reader = new ResponseReader(stream);

            await WriteAsync(stream, LanProtocol.BuildRequestHead(fromDeviceId, filename, ticket, size),
                LanProtocol.ContinueTimeout, ct).ConfigureAwait(false);
            // Any status other than 100, such as 403 for a missing ticket or 413 for an oversize
            // length, throws with that status before the file is opened.
            int status = await reader.ReadStatusAsync(LanProtocol.ContinueTimeout, ct).ConfigureAwait(false);
            if (status != 100)
                throw new LanSendException("rejected before body", status);

            // The file is opened only after the peer agrees to take the body.
            await using var file = new FileStream(filePath, FileMode.Open, FileAccess.Read,
                FileShare.Read, RawBufferSize, useAsync: true);
            var buf = new byte[LanProtocol.SendChunk];
            long sent = 0;
            while (sent < size)
            {
                // For example, with size 600,000 the reads are 262,144, 262,144 and 75,712 bytes.
                int want = (int)Math.Min(buf.Length, size - sent);
                int n = await file.ReadAsync(buf.AsMemory(0, want), ct).ConfigureAwait(false);
                // Reaching end of file before size bytes throws; bytes beyond size are never read,
                // because the loop stops at size.
                if (n <= 0) throw new LanSendException("file shrank");
                // Each chunk gets its own FinalTimeout, so a long transfer is not limited to 30
                // seconds overall.
                await WriteAsync(stream, buf.AsMemory(0, n), LanProtocol.FinalTimeout, ct).ConfigureAwait(false);
                sent += n;
                // When size is 0 the loop never runs, so this division never sees a zero size.
                progress?.Report((double)sent / size);
            }
            // Final status; ok:true in the body is the only authoritative success.
            status = await reader.ReadStatusAsync(LanProtocol.FinalTimeout, ct).ConfigureAwait(false);
            string body = await reader.ReadBodyAsync(LanProtocol.FinalTimeout, ct).ConfigureAwait(false);
            // Both a 200 status and an ok body are required to count as success.
            if (status != 200 || !LanProtocol.IsOkBody(body))
                throw new LanSendException("failed", status);
        }
        catch (Exception ex) when ((ex is IOException or System.Net.Sockets.SocketException or
            ObjectDisposedException or OperationCanceledException) && !ct.IsCancellationRequested)
        {
            // Caller cancellation propagates; a timeout or transport failure becomes a send failure.
            throw new LanSendException(ex is OperationCanceledException ? "timeout" : "io " + ex.GetType().Name);
        }
    }

    /// <summary>
    /// The caller owns and disposes the returned source, which also stops its timer.
    /// </summary>
    private static CancellationTokenSource Deadline(CancellationToken ct, TimeSpan timeout)
    {
        var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        cts.CancelAfter(timeout);
        return cts;
    }

    private static async Task WriteAsync(Stream stream, ReadOnlyMemory<byte> data,
        TimeSpan timeout, CancellationToken ct)
    {
        using var cts = Deadline(ct, timeout);
        await stream.WriteAsync(data, cts.Token).ConfigureAwait(false);
    }

    private sealed class ResponseReader(Stream stream)
    {
        /// <summary>
        /// Caps the number of body bytes returned, even if the peer declares a larger
        /// Content-Length.
        /// </summary>
        private const int MaxBody = 64 * 1024;
        private readonly byte[] _buf = new byte[RawBufferSize];
        private int _len;
        /// <summary>
        /// Holds the headers from the latest ReadStatusAsync; ReadBodyAsync reads Content-Length
        /// from them.
        /// </summary>
        private Dictionary<string, string> _headers = new();

        public async Task<int> ReadStatusAsync(TimeSpan timeout, CancellationToken ct)
        {
            // If the deadline runs out, the read throws OperationCanceledException, which
            // SendAsync reports as "timeout".
            using var cts = Deadline(ct, timeout);
            while (true)
            {
                // The buffer is searched before reading, so a header that came in with earlier
                // bytes is found without waiting.
                int end = LanProtocol.FindHeaderEnd(_buf.AsSpan(0, _len));
                if (end >= 0)
                {
                    // Keep what trailed the header: it is the start of the body.
                    (int status, Dictionary<string, string> headers) = LanProtocol
                        .ParseResponseHead(System.Text.Encoding.UTF8.GetString(_buf, 0, end));
                    // With _len 40 and end 20, the 16 bytes after the terminator move to the front
                    // and _len becomes 16.
                    Buffer.BlockCopy(_buf, end + 4, _buf, 0, _len - end - 4);
                    _len -= end + 4;
                    _headers = headers;
                    return status != 0 ? status : throw new LanSendException("bad response");
                }
                // After 16 KiB with no terminator, the peer is not sending a valid head.
                if (_len >= LanProtocol.MaxHeaderBytes)
                    throw new LanSendException("bad response");
                int n = await stream.ReadAsync(_buf.AsMemory(_len), cts.Token).ConfigureAwait(false);
                // EOF before any complete header is a transport failure, not a peer verdict.
                if (n == 0) throw new LanSendException("closed before response");
                _len += n;
            }
        }

        // The buffer may already hold bytes past the header. When Content-Length
        // is present the whole body is read; otherwise it reads until the peer
        // closes, the buffer is full or the timeout runs out.
        public async Task<string> ReadBodyAsync(TimeSpan timeout, CancellationToken ct)
        {
            using var cts = Deadline(ct, timeout);
            // For example, with Content-Length 11 and 5 body bytes already buffered, the loop
            // reads until at least 11 bytes are held and returns the first 11.
            int? length = int.TryParse(_headers.GetValueOrDefault("content-length"), out int total)
                ? Math.Min(total, MaxBody) : null;
            while (length is not { } l || _len < l)
            {
                // A full buffer ends the read; the text returned is whatever has been collected.
                if (_len >= _buf.Length) break;
                int n = await stream.ReadAsync(_buf.AsMemory(_len), cts.Token).ConfigureAwait(false);
                // End of stream ends the read, so a peer that closes early gives a short body
                // rather than an error.
                if (n == 0) break;
                _len += n;
            }
            return System.Text.Encoding.UTF8.GetString(_buf, 0,
                length is { } l2 ? Math.Min(l2, _len) : _len);
        }
    }
}
