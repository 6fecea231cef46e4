/*
 * Parses a RIFF/WAVE byte span by walking its chunks from byte 12. It takes the format fields from
 * the fmt chunk and the PCM bytes from the first data chunk, then stops. Chunk sizes are clamped
 * to the bytes actually present, so a truncated file yields whatever data it holds rather than
 * failing. WavData then supplies the frame size, the duration and a 16-bit sample conversion over
 * those bytes.
 */
using System.Buffers.Binary;

namespace QuavaLia.Core.Audio;

/// <summary>从 WAV 字节解出的音频数据。</summary>
public sealed record WavData(int FormatTag, int Channels, int SampleRate, int BitsPerSample, byte[] Pcm)
{
    /// <summary>
    /// For example, stereo 16-bit audio gives 4 bytes per frame.
    /// </summary>
    public int BlockAlign => Channels * BitsPerSample / 8;
    public TimeSpan Duration => BlockAlign == 0 || SampleRate == 0
        ? TimeSpan.Zero
        : TimeSpan.FromSeconds((double)(Pcm.Length / BlockAlign) / SampleRate);

    /// <summary>16 bit PCM → short[]（bits≠16 时抛出，调用方自行处理 8 bit 或重采样）。</summary>
    public short[] ToInt16()
    {
        if (BitsPerSample != 16) throw new NotSupportedException($"bits={BitsPerSample}");
        // An odd trailing byte does not form a sample and is dropped.
        var result = new short[Pcm.Length / 2];
        for (int i = 0; i < result.Length; i++)
            result[i] = BinaryPrimitives.ReadInt16LittleEndian(Pcm.AsSpan(i * 2));
        return result;
    }
}

/// <summary>最小化 WAV 解析。格式：RIFF/WAVE，遍历 LIST/data 等块。</summary>
public static class WavReader
{
    public static WavData Read(ReadOnlySpan<byte> wav)
    {
        if (wav.Length < 12 || !wav[..4].SequenceEqual("RIFF"u8) || !wav[8..12].SequenceEqual("WAVE"u8))
            throw new InvalidDataException("not a RIFF/WAVE file");

        int? format = null, channels = null, rate = null, bits = null;
        byte[]? data = null;
        int offset = 12;
        while (offset + 8 <= wav.Length)
        {
            var id = wav.Slice(offset, 4);
            uint raw = BinaryPrimitives.ReadUInt32LittleEndian(wav[(offset + 4)..]);
            int start = offset + 8;
            // A declared size larger than the remaining bytes is cut down to what is left, which
            // keeps every slice within bounds.
            int size = (int)Math.Min(raw, (uint)(wav.Length - start));
            if (id.SequenceEqual("fmt "u8))
            {
                if (size < 16) throw new InvalidDataException("fmt chunk too short");
                var f = wav.Slice(start, size);
                format = BinaryPrimitives.ReadUInt16LittleEndian(f);
                channels = BinaryPrimitives.ReadUInt16LittleEndian(f[2..]);
                rate = (int)BinaryPrimitives.ReadUInt32LittleEndian(f[4..]);
                bits = BinaryPrimitives.ReadUInt16LittleEndian(f[14..]);
                // For the extensible format, the first two bytes of the SubFormat field at offset
                // 24 give the real format tag.
                if (format == 0xFFFE && size >= 26) // WAVE_FORMAT_EXTENSIBLE → 真实格式在 SubFormat
                    format = BinaryPrimitives.ReadUInt16LittleEndian(f[24..]);
            }
            else if (id.SequenceEqual("data"u8))
            {
                // A declared size of zero takes every remaining byte as data.
                var d = wav.Slice(start, raw == 0 ? wav.Length - start : size);
                data = d.ToArray();
                // Chunks after data are never read, so a fmt chunk placed after the data still
                // ends in the missing-fmt error.
                break;
            }
            // An odd declared size is followed by one padding byte. For a size of 3, the next
            // chunk starts at start+4.
            offset = start + size + (int)(raw & 1); // RIFF 块按偶数字节对齐
        }

        if (format is null || channels is null || rate is null || bits is null)
            throw new InvalidDataException("missing fmt chunk");
        if (data is null) throw new InvalidDataException("missing data chunk");
        return new WavData(format.Value, channels.Value, rate.Value, bits.Value, data);
    }
}
