/*
 * Turns 16-bit PCM frames into a 0…1 level. Update takes the frame's RMS, multiplies it by Gain
 * and caps it at 1. Push then blends that value into the stored level, rising fast and falling
 * slowly. The stored level uses volatile writes so a polling reader sees recent values, and Reset
 * puts it back to 0.
 */
using System.Threading;

namespace QuavaLia.Core.Audio;

/// <summary>
/// 麦克风电平平滑：把 PCM 16LE 的瞬时电平变成录音浮窗波形可用的量。
/// 只产出电平，不做任何持久化。
/// </summary>
public sealed class LevelMeter
{
    /// <summary>RMS→电平的放大倍数。</summary>
    public const float Gain = 12f;

    /// <summary>上冲快（说话起来波形立刻跳），下落慢（收声后整体缓降的垂落感）。</summary>
    public const float Attack = 0.75f;
    public const float Release = 0.22f;

    private float _level;

    /// <summary>当前电平 0…1（读线程在计时器轮询，写线程在音频回调——volatile 读写）。</summary>
    public float Level => Volatile.Read(ref _level);

    /// <summary>喂入一帧 PCM，返回平滑后的电平。</summary>
    public float Update(ReadOnlySpan<short> samples)
    {
        if (samples.IsEmpty) return Level;
        double sumSquares = 0;
        foreach (short s in samples)
        {
            // Dividing by 32768 maps short.MinValue to exactly -1.
            double v = s / 32768.0;
            sumSquares += v * v;
        }
        float rms = (float)Math.Sqrt(sumSquares / samples.Length);
        // Example: an RMS of 0.05 gives 0.6, while 0.1 gives 1.2, which is capped to 1.
        return Push(Math.Min(1f, rms * Gain));
    }

    /// <summary>直接送入已归一化的电平（0…1）做平滑，平滑常量仍然只有 Attack/Release 一处。</summary>
    public float Push(float instant)
    {
        float current = _level;
        float rate = instant > current ? Attack : Release;
        // Exponential smoothing: one step from 0 toward 1 gives 0.75, and one step from 1 toward 0
        // gives 0.78.
        float next = current * (1 - rate) + instant * rate;
        Volatile.Write(ref _level, next);
        return next;
    }

    public void Reset() => Volatile.Write(ref _level, 0);
}
