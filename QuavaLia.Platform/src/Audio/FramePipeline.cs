using System.Buffers.Binary;
using QuavaLia.Core.Audio;

namespace QuavaLia.Platform.Audio;

/// <summary>
/// Device buffers in the endpoint's mix format → 16 kHz mono S16 through Core's <see cref="Resampler"/>,
/// with the optional high-pass of the denoise setting.
/// </summary>
internal sealed class FramePipeline
{
    // One-pole high-pass at about 100 Hz for 16 kHz: a = 1 / (1 + 2π·100/16000).
    private const float HighPassCoefficient = 0.9622f;

    private readonly bool _isFloat;
    private readonly int _bytesPerSample;
    private readonly Resampler _resampler;
    private readonly bool _highPass;
    private float _prevIn, _prevOut;

    public FramePipeline(bool isFloat, int bitsPerSample, int channels, int sampleRate, bool highPass)
    {
        if (!isFloat && bitsPerSample is not (16 or 24 or 32)) throw new NotSupportedException($"bits={bitsPerSample}");
        if (isFloat && bitsPerSample != 32) throw new NotSupportedException($"float bits={bitsPerSample}");
        _isFloat = isFloat;
        _bytesPerSample = bitsPerSample / 8;
        _resampler = new Resampler(sampleRate, channels);
        _highPass = highPass;
    }

    /// <summary>Converts one device buffer; <paramref name="silent"/> marks a buffer the device flagged as silence.</summary>
    public short[] Process(ReadOnlySpan<byte> buffer, bool silent)
    {
        int count = buffer.Length / _bytesPerSample;
        var samples = new float[count];
        if (!silent)
        {
            for (int i = 0; i < count; i++)
                samples[i] = ToFloat(buffer.Slice(i * _bytesPerSample, _bytesPerSample));
        }
        var output = _resampler.Process(samples);
        if (_highPass) HighPass(output);
        return output;
    }

    private float ToFloat(ReadOnlySpan<byte> s)
    {
        if (_isFloat) return BinaryPrimitives.ReadSingleLittleEndian(s);
        return _bytesPerSample switch
        {
            2 => BinaryPrimitives.ReadInt16LittleEndian(s) / 32768f,
            3 => ((s[2] << 24) | (s[1] << 16) | (s[0] << 8)) / 2147483648f,
            _ => BinaryPrimitives.ReadInt32LittleEndian(s) / 2147483648f,
        };
    }

    private void HighPass(short[] samples)
    {
        for (int i = 0; i < samples.Length; i++)
        {
            float x = samples[i];
            float y = HighPassCoefficient * (_prevOut + x - _prevIn);
            _prevIn = x;
            _prevOut = y;
            samples[i] = (short)Math.Clamp(y, short.MinValue, short.MaxValue);
        }
    }
}
