using QuavaLia.Core.Net;

namespace QuavaLia.Core.Asr;

public sealed partial class RelayAsrStreamSession
{
    /// <summary>Connects to the relay, sends the start frame, then runs the send and receive loops.
    /// A refused upgrade is read by its status: 401 and 429 end the session as the relay's own errors would.</summary>
    private async Task RunAsync()
    {
        var ws = _http.WebSocketFactory();
        lock (_lock)
        {
            if (_tornDown) { ws.Dispose(); return; }
            _ws = ws;
        }
        try
        {
            await ws.ConnectAsync(OpsHttp.WebSocketUri(_base, _http.Endpoints.AsrStream),
                _http.Headers(_token), _life.Token).ConfigureAwait(false);
        }
        catch (WsHandshakeException e) when (e.StatusCode is 401 or 429)
        {
            OnServerError(e.StatusCode == 401 ? "UNAUTHORIZED" : "QUOTA_EXCEEDED", e.Message);
            return;
        }
        catch (OperationCanceledException) when (_life.IsCancellationRequested) { return; }
        catch (Exception e) when (e is not OutOfMemoryException)
        {
            OnSocketDown(e);
            return;
        }
        _http.Endpoint.NoteConnectOk(_base);
        _outbox.Writer.TryWrite(StartFrame()); // ahead of any audio: frames queue only after "started"
        _ = SendLoopAsync(ws);
        _ = ReceiveLoopAsync(ws);
    }
}
