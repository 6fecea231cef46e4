/*
 * Computes sizes for the 11 recording-waveform bars. Each height comes from the clamped level, the
 * time and an index-based phase. The width is the inner area divided equally among the bars.
 */
namespace QuavaLia.Core.Dictation;

/// <summary>录音浮窗波形的几何计算：十一根竖条的高度随时间和音量变化。</summary>
public static class WaveformMath
{
    public const int Bars = 11;
    public const double Spacing = 2;

    // 归一化电平的底噪与满量程。满量程定在 0.25，和 LevelMeter.Gain=12 对齐
    private const double NoiseFloor = 0.012;
    private const double FullScale  = 0.25;

    /// <summary>第 i 根波形条的高度：音量越大条越高、动得越猛；安静时降到 10%。
    /// level 是归一化 0…1 的量；i = 0…(Bars-1)。</summary>
    public static double BarHeight(int i, double height, double t, double level)
    {
        double l = Math.Min(1, Math.Max(0, level));
        // Example: a level of 0.1 gives amp ≈ 0.089, and then f = (0.089 / 0.25)^0.4 ≈ 0.66.
        double amp = Math.Max(0, l - NoiseFloor) / (1 - NoiseFloor);  // 0 底噪…1 满量程
        double f = Math.Pow(Math.Min(1, amp / FullScale), 0.4);       // 人声段拉开光谱
        double phase = i * 1.1;
        // Louder input raises the sine's rate from 2.2 to 26.2 per unit of t, so the bars move
        // faster.
        double weave = (Math.Sin(t * (2.2 + f * 24) + phase * 1.6) + 1) / 2;
        const double baseMin = 0.10, baseK = 0.34, weaveMax = 0.06, weaveK = 0.56;
        double h = height * (baseMin + baseK * f + (weaveMax + weaveK * f) * weave);
        // In silence a bar spans 0.10–0.16 of height. At full level it can reach 1.06 and is
        // clipped to height.
        return Math.Max(height * 0.10, Math.Min(height, h));           // 下限 10%
    }

    /// <summary>波形条宽：内边距区域按条数均分，最小 1。</summary>
    public static double BarWidth(double width) => Math.Max(1, (width - 20) / Bars);
}
