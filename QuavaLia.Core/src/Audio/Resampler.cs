/*
 * Converts interleaved float audio at any rate and channel count into mono int16 at the output
 * rate. It keeps state between Process calls, so chunk boundaries do not break the filtering. The
 * constructor reduces the rate ratio by the greatest common divisor into a step and a phase count,
 * builds the filter tables, and primes the buffer with zero frames. Each Process call downmixes
 * into the float buffer, emits samples while a full window fits, advances the position by
 * step/phases, and then discards consumed history. Equal rates skip filtering entirely. Reset
 * prepares the resampler for a new stream.
 */
namespace QuavaLia.Core.Audio;

/// <summary>
/// 任意输入采样率 → 16 kHz、单声道、int16 的流式重采样器。音频管线的唯一重采样实现，
/// 平台录音器（AVAudioConverter / WASAPI mix format）的产出不依赖设备格式。
///
/// 算法：带限 sinc 滤波（Blackman 窗，截止 = 0.85×输出奈奎斯特）。降采样时在输出率上滤波以止混叠
/// （如 48k→16k）；升采样按 min(1, out/in) 缩截止以止镜像。采样率比按最大公约数约分为多相步进。
/// 多声道先做平均下混。多相表最多 <see cref="MaxPhases"/> 套，相位数更多时按比例就近共享表。
/// </summary>
public sealed class Resampler
{
    private const double CutoffFraction = 0.85;
    /// <summary>
    /// This is the half-length at a ratio of 1; downsampling enlarges it. For 48 kHz to 16 kHz the
    /// ratio is 1/3, giving 72 half-taps and 144 taps per row.
    /// </summary>
    private const int BaseHalfTaps = 24;
    private const int MaxPhases = 1024;

    public int InputRate { get; }
    public int OutputRate { get; }
    public int Channels { get; }

    private readonly bool _passthrough;
    /// <summary>
    /// For 48,000 to 16,000, the divisor is 16,000, giving a step of 3 and 1 phase. For 44,100 to
    /// 16,000, the divisor is 100, giving a step of 441 and 160 phases.
    /// </summary>
    private readonly int _halfTaps, _step, _phases, _tablePhases;
    private readonly float[][] _table;

    private float[] _buf;      // 待处理帧（单声道 float）
    private int _len;          // 缓冲中帧数
    private int _ipos;         // 下一个输出的左侧帧位置（相对缓冲）
    /// <summary>
    /// This is the fractional part of the read position, in units of 1/_phases of an input frame.
    /// </summary>
    private int _phase;

    public Resampler(int inputRate, int channels, int outputRate = 16_000)
    {
        if (inputRate <= 0) throw new ArgumentOutOfRangeException(nameof(inputRate));
        if (outputRate <= 0) throw new ArgumentOutOfRangeException(nameof(outputRate));
        if (channels <= 0) throw new ArgumentOutOfRangeException(nameof(channels));
        InputRate = inputRate;
        OutputRate = outputRate;
        Channels = channels;
        _passthrough = inputRate == outputRate;

        int g = Gcd(inputRate, outputRate);
        _step = inputRate / g;
        _phases = outputRate / g;
        // For 44,101 to 16,000 the divisor is 1, so there are 16,000 phases. These share 1,024
        // tables, and phase p uses table p×1024/16000.
        _tablePhases = Math.Min(_phases, MaxPhases);
        double ratio = Math.Min(1.0, (double)outputRate / inputRate);
        double cutoff = CutoffFraction * ratio;
        _halfTaps = (int)Math.Ceiling(BaseHalfTaps / ratio);
        _table = _passthrough ? Array.Empty<float[]>() : BuildTable(_tablePhases, _halfTaps, cutoff);
        _buf = new float[Math.Max(4096, _halfTaps * 4)];
        Reset();
    }

    /// <summary>清空历史，回到与构造时等价的缓冲状态（会话启动时调用）。</summary>
    public void Reset()
    {
        Array.Clear(_buf);
        // The first _halfTaps frames are zeros that serve as history before the first real input,
        // so the first output already has a complete left half-window.
        _len = _halfTaps;
        _ipos = _halfTaps;
        _phase = 0;
    }

    /// <summary>喂一段交织的 float 音频（±1，本机端），返回新增的 16 kHz int16 单声道。</summary>
    public short[] Process(ReadOnlySpan<float> interleaved)
    {
        // A trailing partial frame, with fewer values than Channels, is ignored.
        int inFrames = interleaved.Length / Channels;
        if (_passthrough)
        {
            var output = new short[inFrames];
            for (int f = 0; f < inFrames; f++) output[f] = ToInt16(Downmix(interleaved, f));
            return output;
        }

        EnsureCapacity(_len + inFrames);
        for (int f = 0; f < inFrames; f++) _buf[_len + f] = Downmix(interleaved, f);
        _len += inFrames;

        int written = 0;
        // This is an upper bound on the number of outputs for this call, plus 2 for rounding. The
        // unused tail is trimmed on return.
        var outBuf = new short[(int)((long)(inFrames + _halfTaps * 2) * _phases / _step) + 2];
        int taps = _halfTaps * 2;
        // An output is produced only when its last tap, at _ipos + _halfTaps, is already buffered;
        // otherwise it waits for the next call.
        while (_ipos + _halfTaps < _len)
        {
            // When tables are shared, the phase is scaled proportionally onto the nearest lower
            // table.
            float[] table = _tablePhases == _phases
                ? _table[_phase]
                : _table[(int)((long)_phase * _tablePhases / _phases)];
            int start = _ipos - _halfTaps + 1;
            double acc = 0;
            for (int k = 0; k < taps; k++) acc += _buf[start + k] * table[k];
            outBuf[written++] = ToInt16((float)acc);

            // For 44.1 kHz to 16 kHz, starting from phase 0: phase becomes 441, _ipos advances by
            // 2, and the phase becomes 121. The average advance is therefore 2.75625 frames per
            // output.
            _phase += _step;
            _ipos += _phase / _phases;
            _phase %= _phases;
        }

        // 丢弃不再需要的历史（保留左半窗）
        int drop = Math.Min(_ipos - _halfTaps + 1, _len);
        if (drop > 0)
        {
            Array.Copy(_buf, drop, _buf, 0, _len - drop);
            _len -= drop;
            _ipos -= drop;
        }
        return written == outBuf.Length ? outBuf : outBuf.AsSpan(0, written).ToArray();
    }

    private float Downmix(ReadOnlySpan<float> interleaved, int frame)
    {
        if (Channels == 1) return interleaved[frame];
        float sum = 0;
        int baseIdx = frame * Channels;
        for (int c = 0; c < Channels; c++) sum += interleaved[baseIdx + c];
        // Averaging rather than summing keeps full-scale input within ±1.
        return sum / Channels;
    }

    /// <summary>
    /// Values outside ±1 are clamped first. The scale of 32767 maps -1 to -32767, so -32768 is
    /// never produced.
    /// </summary>
    private static short ToInt16(float f) => (short)(Math.Clamp(f, -1f, 1f) * 32767f);

    private void EnsureCapacity(int needed)
    {
        if (needed <= _buf.Length) return;
        // The buffer at least doubles in size, so a long run of growing calls triggers only a few
        // reallocations.
        Array.Resize(ref _buf, Math.Max(needed, _buf.Length * 2));
    }

    /// <summary>构建多相表：第 p 套为分数延迟 p/<paramref name="phases"/> 的 Blackman 窗 sinc 滤波器，
    /// 每套归一化为直流增益 1。</summary>
    private static float[][] BuildTable(int phases, int halfTaps, double cutoff)
    {
        var table = new float[phases][];
        int taps = halfTaps * 2;
        for (int p = 0; p < phases; p++)
        {
            double frac = (double)p / phases;
            var row = new double[taps];
            double sum = 0;
            for (int k = 0; k < taps; k++)
            {
                // n is the distance from tap k to the fractional output point; at frac 0, tap
                // halfTaps-1 is the center, where n is 0.
                double n = (halfTaps - 1 - k) + frac;
                double w = Blackman(n / halfTaps);
                double v = cutoff * Sinc(cutoff * n) * w;
                row[k] = v;
                sum += v;
            }
            var normalized = new float[taps];
            // Dividing by the row sum gives each phase a DC gain of exactly 1, so a constant input
            // produces the same constant output.
            for (int k = 0; k < taps; k++) normalized[k] = (float)(row[k] / sum);
            table[p] = normalized;
        }
        return table;
    }

    private static double Sinc(double x) =>
        Math.Abs(x) < 1e-12 ? 1.0 : Math.Sin(Math.PI * x) / (Math.PI * x);

    private static double Blackman(double u) =>
        Math.Abs(u) >= 1.0 ? 0.0 : 0.42 + 0.5 * Math.Cos(Math.PI * u) + 0.08 * Math.Cos(2 * Math.PI * u);

    private static int Gcd(int a, int b)
    {
        while (b != 0) (a, b) = (b, a % b);
        // For example, Gcd(44100, 16000) steps through (16000, 12100), (12100, 3900), (3900, 400),
        // (400, 300), (300, 100), (100, 0) and returns 100.
        return a;
    }
}
