using System;

namespace QuavaLia.Core.Abstractions;

public interface IAudioCapture
{
    /// <summary>Start the capture engine (opens the device but does not record).</summary>
    void StartEngine();
    /// <summary>Stop the device.</summary>
    void StopEngine();
    /// <summary>Start recording.</summary>
    void BeginCapture();
    /// <summary>Stop recording, return the accumulated WAV bytes.</summary>
    byte[] EndCapture();
    /// <summary>PCM stream (16 kHz/mono/S16LE), for ASR WS realtime transcription (spec §8.4).</summary>
    event Action<ReadOnlyMemory<byte>> PcmFrame;
    /// <summary>Last RMS mapped to 0~1 (HUD animation, §7.1).</summary>
    float Level { get; }
    string DeviceId { get; set; }      // null = default device

    /// <summary>Noise-suppression switch (§9.5): true = denoise + high-pass; false = raw 16 kHz PCM.
    /// Takes effect on the next <see cref="StartEngine"/>.</summary>
    bool Denoise { get; set; }
    System.Collections.Generic.IReadOnlyList<MicDevice> ListDevices();
    /// <summary>Raised when the audio-device list changes (plug/unplug/priority change, §9.7).</summary>
    event Action DevicesChanged;
    /// <summary>true when microphone access is denied.</summary>
    bool IsAccessDenied { get; }

    /// <summary>Close the engine: called on backend reset / shutdown.</summary>
    void Reset();
}
