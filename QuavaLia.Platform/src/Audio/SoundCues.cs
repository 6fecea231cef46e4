using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Audio;

namespace QuavaLia.Platform.Audio;

/// <summary>
/// The start and stop earcons: two short synthesised blips (rising, falling), played asynchronously from
/// memory in this process's own audio session, which <see cref="SessionMute"/> leaves alone.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class SoundCues : ISoundCues, IDisposable
{
    private const uint SND_ASYNC = 0x0001;
    private const uint SND_NODEFAULT = 0x0002;
    private const uint SND_MEMORY = 0x0004;

    // Pinned for the object's lifetime, as SND_ASYNC|SND_MEMORY requires.
    private readonly byte[] _start = Pinned(Tone(660, 880));
    private readonly byte[] _stop = Pinned(Tone(880, 660));
    private volatile bool _disposed;

    public void PlayStart() => Play(_start);

    public void PlayStop() => Play(_stop);

    public void Dispose()
    {
        _disposed = true;
        PlaySound(0, 0, 0);
    }

    private void Play(byte[] wav)
    {
        if (_disposed) return;
        PlaySound(Marshal.UnsafeAddrOfPinnedArrayElement(wav, 0), 0, SND_ASYNC | SND_MEMORY | SND_NODEFAULT);
    }

    private static byte[] Pinned(byte[] bytes)
    {
        var pinned = GC.AllocateArray<byte>(bytes.Length, pinned: true);
        bytes.CopyTo(pinned, 0);
        return pinned;
    }

    /// <summary>A 70 ms two-step blip from <paramref name="fromHz"/> to <paramref name="toHz"/>, 16 kHz mono.</summary>
    internal static byte[] Tone(double fromHz, double toHz)
    {
        const int rate = WavWriter.SampleRate;
        const int length = rate * 70 / 1000;
        const int fade = rate * 6 / 1000;
        var samples = new short[length];
        double phase = 0;
        for (int i = 0; i < length; i++)
        {
            double hz = i < length / 2 ? fromHz : toHz;
            phase += 2 * Math.PI * hz / rate;
            double envelope = Math.Min(1.0, Math.Min(i, length - 1 - i) / (double)fade);
            samples[i] = (short)(Math.Sin(phase) * envelope * 0.25 * short.MaxValue);
        }
        return WavWriter.Encode(samples);
    }

    [DllImport("winmm.dll")]
    private static extern bool PlaySound(nint pszSound, nint hmod, uint fdwSound);
}
