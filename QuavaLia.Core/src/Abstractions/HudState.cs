using System;

namespace QuavaLia.Core.Abstractions;

/// <summary>
/// HUD state machine, spec §7.1. Nine states; each variant may carry display data.
/// Terminal states: Success, Cancelled, Error, TooShort (each drives the HUD exit animation).
/// </summary>
public abstract record HudState
{
    private HudState() { }

    /// <summary>true for Success / Cancelled / Error / TooShort.</summary>
    public bool IsTerminal => this is Success or TooShort or Error or Cancelled;

    /// <summary>§7.1: after reaching a terminal state, the HUD waits this delay before playing its exit animation.</summary>
    public TimeSpan TerminalDelay => this switch
    {
        Success => TimeSpan.FromSeconds(3.5),
        Cancelled => TimeSpan.FromSeconds(2.4),
        _ => TimeSpan.FromSeconds(1.6),
    };

    /// <summary>§7.1: click-through (NoActivate) except for Listening and Cancelled.</summary>
    public bool AcceptsMouse => this is Listening or Cancelled;

    /// <summary>Idle: HUD hidden.</summary>
    public sealed record Idle : HudState;

    /// <summary>Listening: recording.</summary>
    public sealed record Listening : HudState;

    /// <summary>Partial: live transcription continuously updated while recording.</summary>
    public sealed record Partial(string Text) : HudState;

    /// <summary>Transcribing: transcription in progress after recording ends.</summary>
    public sealed record Transcribing : HudState;

    /// <summary>Cleaning: LLM text cleanup in progress.</summary>
    public sealed record Cleaning : HudState;

    /// <summary>Success: output completed (carries per-stage times).</summary>
    public sealed record Success(StageTimings Timings) : HudState;

    /// <summary>TooShort: recording too short / no speech detected.</summary>
    public sealed record TooShort : HudState;

    /// <summary>Error: network/quota errors etc., with a short reason.</summary>
    public sealed record Error(string Message) : HudState;

    /// <summary>Cancelled: user cancelled the recording.</summary>
    public sealed record Cancelled : HudState;
}

/// <summary>Per-stage durations (ms) for the Success state; null = skipped (e.g. LLM cleanup disabled).</summary>
/// <param name="ConnectMs">ASR websocket connect time.</param>
/// <param name="AsrMs">ASR transcription time.</param>
/// <param name="LlmMs">LLM cleanup time (null = skipped/kept original text).</param>
public sealed record StageTimings(int? ConnectMs, int? AsrMs, int? LlmMs);
