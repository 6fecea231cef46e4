/*
 * Handles one inbound LAN upload on a stream. It buffers bytes until the header end is found,
 * parses the request head and asks the owning receiver to verify the ticket. It then optionally
 * sends a continue response and writes exactly the declared body length into a fresh temp file
 * before moving it into the owner's downloads directory. A linked cancellation source works as an
 * idle timer: each successful read pushes its deadline back, so a stalled sender is cut off while
 * an active one may run long. The temp file is deleted on any exit that happens before the move.
 */
using QuavaLia.Core.Diagnostics;

namespace QuavaLia.Core.Sync
{
    /// <summary>One upload connection to the LAN receiver.</summary>
    internal sealed class LanUploadConnection
    {
        private const int ReadChunk = 65536;
        private readonly LanReceiver _owner;
        private readonly Stream _stream;
        /// <summary>
        /// Created in RunAsync and linked to the caller's token; ReadAsync and RespondAsync use its
        /// token, so they only work while RunAsync is running.
        /// </summary>
        private CancellationTokenSource _idle;

        public LanUploadConnection(LanReceiver owner, Stream stream)
        {
            _owner = owner;
            _stream = stream;
        }

        /// <summary>
        /// Reads the header block, verifies the sender's ticket, answers 100-continue, stores the body in a temp file,
        /// moves it into the downloads folder and answers ok. Every refusal is answered with its status and closes.
        /// </summary>
        public async Task RunAsync(CancellationToken ct)
        {
            _idle = CancellationTokenSource.CreateLinkedTokenSource(ct);
            _idle.CancelAfter(LanProtocol.IdleTimeout);
            string? tmp = null;
            try
            {
                var head = new MemoryStream();
                var chunk = new byte[ReadChunk];
                int end;
                // GetBuffer can be longer than the written data, so the search is limited to
                // head.Length; a negative result means the terminator has not arrived yet.
                while ((end = LanProtocol.FindHeaderEnd(head.GetBuffer().AsSpan(0, (int)head.Length))) < 0)
                {
                    // The size is checked before each read, so head can exceed MaxHeaderBytes by
                    // up to one chunk before the 431 is sent.
                    if (head.Length >= LanProtocol.MaxHeaderBytes) { await RespondAsync(431, "header too large").ConfigureAwait(false); return; }
                    int n = await ReadAsync(chunk).ConfigureAwait(false);
                    // A zero-byte read means the sender closed, so no response is written.
                    if (n == 0) return;
                    head.Write(chunk, 0, n);
                }
                var raw = head.GetBuffer();
                var request = LanProtocol.ParseRequestHead(System.Text.Encoding.UTF8.GetString(raw, 0, end));
                if (!request.IsValid) { await RespondAsync(request.Status, request.Error).ConfigureAwait(false); return; }

                var verdict = await _owner.VerifyAsync(request.Ticket, request.From, _idle.Token).ConfigureAwait(false);
                if (verdict != LanVerdict.Ok)
                {
                    // Any verdict other than Ok or Rejected is answered with 503.
                    await RespondAsync(verdict == LanVerdict.Rejected ? 403 : 503,
                        verdict == LanVerdict.Rejected ? "ticket rejected" : "verify unavailable").ConfigureAwait(false);
                    return;
                }
                if (request.ExpectContinue)
                {
                    await _stream.WriteAsync(LanProtocol.ContinueResponse.ToArray(), _idle.Token).ConfigureAwait(false);
                    await _stream.FlushAsync(_idle.Token).ConfigureAwait(false);
                }

                tmp = Path.Combine(Path.GetTempPath(), $"lan-transfer-{Guid.NewGuid():N}");
                long received = 0;
                await using (var file = new FileStream(tmp, FileMode.CreateNew, FileAccess.Write, FileShare.None, ReadChunk, true))
                {
                    // The body starts four bytes past end. For example, if head holds 1000 bytes
                    // and end is 200, then 796 bytes follow the terminator; if request.Length is
                    // 500, only 500 of them are kept.
                    int early = (int)Math.Min(head.Length - end - 4, request.Length);   // body bytes that came with the header
                    if (early > 0) await file.WriteAsync(raw.AsMemory(end + 4, early), _idle.Token).ConfigureAwait(false);
                    received = Math.Max(early, 0);
                    while (received < request.Length)
                    {
                        int n = await ReadAsync(chunk).ConfigureAwait(false);
                        if (n == 0) break;
                        // This caps the write at the bytes still owed, so anything past
                        // request.Length in the chunk is dropped.
                        int take = (int)Math.Min(n, request.Length - received);
                        await file.WriteAsync(chunk.AsMemory(0, take), _idle.Token).ConfigureAwait(false);
                        received += take;
                    }
                }
                // A short body gets no response; the finally block removes the partial temp file.
                if (received < request.Length) return;   // the sender left mid-body

                var saved = FileTransferClient.MoveIntoDirectory(tmp, _owner.DownloadsDir, request.Filename);
                // Clearing tmp stops the finally block from deleting that path once the file has
                // been moved.
                tmp = null;
                await RespondAsync(200, null).ConfigureAwait(false);
                AppLog.App.Information("lan receive: received {Bytes} bytes", received);
                _owner.RaiseReceived(new ReceivedFile(Guid.NewGuid().ToString("N"), saved, received, request.From, ""));
            }
            catch (Exception ex) when (ex is IOException or OperationCanceledException or ObjectDisposedException
                                       or UnauthorizedAccessException)
            {
                AppLog.App.Information("lan receive: connection ended {Error}", ex.GetType().Name);
            }
            finally
            {
                if (tmp is not null) TryDelete(tmp);
                _idle.Dispose();
            }
        }

        private async Task<int> ReadAsync(byte[] buffer)
        {
            var n = await _stream.ReadAsync(buffer.AsMemory(), _idle.Token).ConfigureAwait(false);
            // Only reads that return data restart the idle deadline.
            if (n > 0) _idle.CancelAfter(LanProtocol.IdleTimeout);
            return n;
        }

        private async Task RespondAsync(int status, string? error)
        {
            if (status != 200) AppLog.App.Information("lan receive: request failed with {Status}", status);
            // A null error selects the success body; any other value is wrapped as an error body.
            var bytes = LanProtocol.BuildResponse(status, error == null ? LanProtocol.OkJson : LanProtocol.ErrorJson(error));
            // Write failures are swallowed, so answering a peer that has already gone does not
            // throw into RunAsync.
            try
            {
                await _stream.WriteAsync(bytes, _idle.Token).ConfigureAwait(false);
                await _stream.FlushAsync(_idle.Token).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is IOException or OperationCanceledException or ObjectDisposedException) { }
        }

        private static void TryDelete(string path)
        {
            // Deletion failures are ignored, which leaves the temp file in place.
            try { File.Delete(path); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
