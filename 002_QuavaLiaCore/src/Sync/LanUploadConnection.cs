using QuavaLia.Core.Diagnostics;

namespace QuavaLia.Core.Sync
{
    /// <summary>One upload connection to the LAN receiver.</summary>
    internal sealed class LanUploadConnection
    {
        private const int ReadChunk = 65536;
        private readonly LanReceiver _owner;
        private readonly Stream _stream;
        private CancellationTokenSource _idle;

        public LanUploadConnection(LanReceiver owner, Stream stream)
        {
            _owner = owner;
            _stream = stream;
        }

        private async Task<int> ReadAsync(byte[] buffer)
        {
            var n = await _stream.ReadAsync(buffer.AsMemory(), _idle.Token).ConfigureAwait(false);
            if (n > 0) _idle.CancelAfter(LanProtocol.IdleTimeout);
            return n;
        }

        private async Task RespondAsync(int status, string error)
        {
            if (status != 200) AppLog.App.Information("lan receive: request failed with {Status}", status);
            var bytes = LanProtocol.BuildResponse(status, error == null ? "{\"ok\":true}" : LanProtocol.ErrorJson(error));
            try
            {
                await _stream.WriteAsync(bytes, _idle.Token).ConfigureAwait(false);
                await _stream.FlushAsync(_idle.Token).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is IOException or OperationCanceledException or ObjectDisposedException) { }
        }

        private static void TryDelete(string path)
        {
            try { File.Delete(path); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
