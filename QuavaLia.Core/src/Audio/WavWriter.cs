/*
 * Writes 16-bit samples as little-endian bytes, either behind a 44-byte RIFF/WAVE header or as a
 * bare payload. Encode and ToPcmBytes share WritePcm for the sample bytes. The header always
 * declares one channel, 16 bits and PCM format, and only the sample rate can be chosen.
 * RelayAsrClient skips exactly HeaderSize bytes, so the layout written here is what it relies on.
 */
using System.Buffers.Binary;
using System.Runtime.InteropServices;

namespace QuavaLia.Core.Audio;

/// <summary>
/// PCM16 → WAV（16 kHz/mono/16bit）编码。
/// mac 端 WAVEncoder 对应实现；与 AudioCues（WavData/WavReader）结构一致。
/// </summary>
public static class WavWriter
{
    public const int HeaderSize = 44;
    public const int SampleRate = 16_000;

    /// <summary>编码为带 44 字节 RIFF/WAVE 头的 16kHz mono PCM16 字节。</summary>
    public static byte[] Encode(ReadOnlySpan<short> samples, int sampleRate = SampleRate)
    {
        // Each sample takes two bytes. For example, 16,000 samples give 32,000 data bytes and a
        // 32,044-byte file.
        int dataSize = samples.Length * 2;
        var bytes = new byte[HeaderSize + dataSize];
        Span<byte> w = bytes.AsSpan();
        "RIFF"u8.CopyTo(w);
        // The RIFF size excludes the first 8 bytes, so it equals the total length minus 8, which
        // is 36 plus the data size.
        BinaryPrimitives.WriteUInt32LittleEndian(w[4..], (uint)(36 + dataSize));
        "WAVE"u8.CopyTo(w[8..]);
        "fmt "u8.CopyTo(w[12..]);
        BinaryPrimitives.WriteUInt32LittleEndian(w[16..], 16);                    // fmt 块大小
        BinaryPrimitives.WriteUInt16LittleEndian(w[20..], 1);                     // PCM
        BinaryPrimitives.WriteInt16LittleEndian(w[22..], 1);                      // mono
        // Only the header records this rate; the samples are written unchanged.
        BinaryPrimitives.WriteUInt32LittleEndian(w[24..], (uint)sampleRate);
        // For example, 16,000 × 2 gives 32,000 bytes per second.
        BinaryPrimitives.WriteUInt32LittleEndian(w[28..], (uint)(sampleRate * 16 / 8)); // 字节率
        BinaryPrimitives.WriteInt16LittleEndian(w[32..], 2);                      // 块对齐
        BinaryPrimitives.WriteInt16LittleEndian(w[34..], 16);                     // 位深
        "data"u8.CopyTo(w[36..]);
        BinaryPrimitives.WriteUInt32LittleEndian(w[40..], (uint)dataSize);
        WritePcm(samples, w[HeaderSize..]);
        return bytes;
    }

    /// <summary>PCM16 little-endian 原始负载（不含 WAV 头），用于拼接上传体。</summary>
    public static byte[] ToPcmBytes(ReadOnlySpan<short> samples)
    {
        var bytes = new byte[samples.Length * 2];
        WritePcm(samples, bytes);
        return bytes;
    }

    /// <summary>short[] → little-endian PCM16 字节写入 <paramref name="dest"/>。LE 平台为一次块拷贝，
    /// 避免逐元素写入的跨度校验。</summary>
    private static void WritePcm(ReadOnlySpan<short> samples, Span<byte> dest)
    {
        if (BitConverter.IsLittleEndian)
        {
            // On a little-endian machine the in-memory layout of shorts already matches the file
            // order. dest must hold at least twice as many bytes as there are samples, or CopyTo
            // throws.
            MemoryMarshal.AsBytes(samples).CopyTo(dest);
        }
        else
        {
            // On big-endian machines each sample is written separately with its bytes reversed
            // into little-endian order.
            for (int i = 0; i < samples.Length; i++)
                BinaryPrimitives.WriteInt16LittleEndian(dest[(i * 2)..], samples[i]);
        }
    }
}
