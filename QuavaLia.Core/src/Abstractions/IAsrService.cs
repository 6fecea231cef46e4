using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace QuavaLia.Core.Abstractions;

public interface IAsrService
{
    /// <summary>Create a standby stream session (<see cref="IAsrStreamSession.StartAsync"/> triggers the connection).</summary>
    IAsrStreamSession CreateStream(IReadOnlyList<string> hotwords);

    /// <summary>Single-shot transcription of a complete WAV clip (push path).</summary>
    Task<AsrResult> TranscribeAsync(byte[] wav, IReadOnlyList<string> hotwords, CancellationToken ct = default);
}

/// <summary>
/// Streaming ASR session lifecycle (spec §8.4).
/// - <c>StartAsync</c> starts the connection; ready when open.
/// - <c>SendAudio</c> caches PCM-S16LE frames before ready and sends them directly afterwards.
/// - <c>FinishAsync</c> sends the tail and waits for the final <see cref="AsrResult"/>.
/// - <c>Abort</c> tears the connection down immediately.
/// - <c>DisposeAsync</c> = unconditional teardown.
/// </summary>
public interface IAsrStreamSession : System.IAsyncDisposable
{
    /// <summary>Start connecting; the returned task completes when the session is ready to send.</summary>
    Task StartAsync(CancellationToken ct = default);

    /// <summary>Send a batch of PCM (S16LE) audio; may be cached or sent directly.</summary>
    void SendAudio(System.ReadOnlyMemory<byte> pcm);

    /// <summary>Live partial transcription, drives the HUD typewriter effect.</summary>
    event Action<string> PartialText;

    /// <summary>Preempt signal (account used elsewhere, spec §13.4).</summary>
    event Action Preempted;

    /// <summary>Finish: send tail audio and take the final result.</summary>
    Task<AsrResult> FinishAsync(CancellationToken ct = default);

    /// <summary>Abort immediately (Esc / watchdog): tear down the connection now.</summary>
    void Abort();
}
