/*
 * Turns a finished WAV buffer into a recognition result by replaying its PCM through the same
 * streaming session used for live recording, so both paths produce the same session traffic.
 * CreateStream and CreateSession read the token delegate on every call and return null when it is
 * empty, which callers take as the cue to go local. TranscribeAsync starts a session, sends
 * fixed-size slices with a wait between them, checks for early termination before each slice, then
 * calls FinishAsync for the final text. The session is disposed on every exit path, including
 * failures and cancellation.
 */
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Audio;
using QuavaLia.Core.Diagnostics;
using QuavaLia.Core.Net;

namespace QuavaLia.Core.Asr;

/// <summary>
/// 可降级异常：404/409/503/会话被 close 等场景。VoiceController 接收后只走本地 ASR，确保不落文本。
/// </summary>
public sealed class AsrStreamException : Exception
{
    /// <summary>
    /// Carries an AsrFailure category, so callers can build an AsrResult from it without parsing
    /// the message.
    /// </summary>
    public AsrStreamException(AsrFailure failure, string message) : base(message) => Failure = failure;
    public AsrFailure Failure { get; }
}

/// <summary>
/// 在线流式 ASR（中转 WS 通道）。录音线程边说边把 PCM 喂入。
/// 客户端在停录指令触发后再取一次最终确认并关闭会话。
/// </summary>
public sealed class RelayAsrClient : IAsrService
{
    // 客户端语音识别只走 WSS；HTTP 上传识别仅服务器端内部可使用。
    private readonly OpsHttp _http;
    /// <summary>
    /// Invoked anew for each session, so every session uses whatever token is current at that
    /// moment.
    /// </summary>
    private readonly Func<string> _token;
    // 内部属性保留为测试接缝；公开构造只暴露认证 HTTP 客户端和 token，维持仍在使用的契约形状。
    internal TimeSpan StartTimeout { get; set; } = TimeSpan.FromSeconds(5);
    internal TimeSpan FinishTimeout { get; set; } = TimeSpan.FromSeconds(2);
    internal TimeSpan ReplayInterval { get; set; } = TimeSpan.FromMilliseconds(20);
    /// <summary>
    /// One slice is 1600 samples, which is 100 ms at the 32,000 bytes per second assumed by the log
    /// below. With a 20 ms wait per slice, a 10 s file (320,000 bytes) takes 100 slices and at
    /// least about 2 s of waiting.
    /// </summary>
    internal const int ReplayChunkBytes = 3200;
    /// <summary>
    /// TranscribeAsync skips exactly this many bytes and does not parse chunks, so it expects the
    /// 44-byte layout that WavWriter.Encode produces.
    /// </summary>
    internal const int WavHeaderBytes = WavWriter.HeaderSize;

    public RelayAsrClient(OpsHttp http, Func<string> token)
    {
        _http = http;
        _token = token;
    }

    public IAsrStreamSession? CreateStream(IReadOnlyList<string> hotwords) => CreateSession(hotwords);

    /// <summary>创建单次会话；token 为空（未登录）时返回 null（上层改走本地）。</summary>
    internal RelayAsrStreamSession? CreateSession(IReadOnlyList<string> hotwords)
    {
        string token = _token();
        return string.IsNullOrEmpty(token) ? null
            : new RelayAsrStreamSession(_http, token, hotwords, StartTimeout, FinishTimeout);
    }

    /// <summary>
    /// 批（文件转写）：WAV 已落盘后调用。按实时分片节拍（20ms 墙钟/3200B）将 PCM 回放进流式会话，
    /// 复用同一会话形状，服务端无感知。
    /// </summary>
    public async Task<AsrResult> TranscribeAsync(byte[] wav, IReadOnlyList<string> hotwords, CancellationToken ct = default)
    {
        // A file of 44 bytes or fewer holds no PCM, so it is reported as failed without creating a
        // session.
        if (wav.Length <= WavHeaderBytes)
            return new AsrResult("", AsrFailure.Server, "audio too short");
        // The session is created before the try block so that the finally clause disposes it; a
        // null session is handled inside the try.
        RelayAsrStreamSession? session = CreateSession(hotwords);
        try
        {
            if (session is null)
                return new AsrResult("", AsrFailure.Unauthorized, null);
            // For example, a 320,044-byte file gives 320,000 PCM bytes, logged as about 10.0 s.
            int pcmBytes = wav.Length - WavHeaderBytes;
            AppLog.Asr.Information("relay-batch replay begin: {Bytes} bytes ≈ {Seconds:0.0}s audio",
                pcmBytes, pcmBytes / 32_000.0);
            var replayStart = DateTimeOffset.UtcNow;
            try
            {
                // Only AsrStreamException is mapped to a result here; other exceptions, including
                // cancellation, propagate after the finally clause runs.
                await session.StartAsync(ct).ConfigureAwait(false);
            }
            catch (AsrStreamException ex)
            {
                return new AsrResult("", ex.Failure, ex.Message);
            }
            // 逐片推进，每片之间按回放节拍等待。
            for (int offset = WavHeaderBytes; offset < wav.Length; offset += ReplayChunkBytes)
            {
                // Checked before each slice, so no more audio is sent once the session has ended
                // on its own.
                if (session.IsTerminated)
                {
                    // FinishAsync just closes the socket once terminated; surface the reader's
                    // definitive failure, falling back to a network failure.
                    var ended = await session.FinishAsync(ct).ConfigureAwait(false);
                    // Unknown means the session recorded no definite failure, so the result is
                    // reported as a network failure while the connect time is kept.
                    return ended.Failure != AsrFailure.Unknown
                        ? ended
                        : new AsrResult("", AsrFailure.Network, "audio replay interrupted", ended.ConnectMs);
                }
                // The last slice may be short. With 3,300 PCM bytes, the slices start at 44 (3,200
                // bytes) and at 3,244 (100 bytes).
                int size = Math.Min(ReplayChunkBytes, wav.Length - offset);
                session.SendAudio(wav.AsMemory(offset, size));
                // A cancelled token makes this await throw, which ends the replay; the session is
                // still disposed in the finally clause.
                await Task.Delay(ReplayInterval, ct).ConfigureAwait(false);
            }
            var result = await session.FinishAsync(ct).ConfigureAwait(false);
            AppLog.Asr.Information("relay-batch replay done in {Seconds:0.0}s → {Chars} chars",
                (DateTimeOffset.UtcNow - replayStart).TotalSeconds, result.Text.Length);
            return result;
        }
        finally
        {
            if (session is not null) await session.DisposeAsync();
        }
    }

}
