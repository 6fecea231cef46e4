/*
 * Turns elapsed cleaning time into a progress fraction in [0,1] and learns a per-machine estimate
 * of how long cleaning takes. Begin stamps the start, Seal stamps the end and may fold the
 * measured duration into the estimate, and Fraction reads both timestamps to compute a value. All
 * three share the timestamps and the estimate under one lock, so they can be called from different
 * threads.
 */
namespace QuavaLia.Core.Dictation;

/// <summary>
/// 清理进度估算器：基于本机最近几次实测的清理时长维护一个指数滑动平均，对外给出 [0,1] 的
/// 进度分数，驱动 HUD 波浪上浪，让长清理也看得见在推进。
/// <para>曲线：清理开始后在 <b>估算时长的 45%</b>（至少 0.25 秒）处匀速走到 <b>75% 进度</b>；
/// 之后按时间常数为估算时长 55%（至少 0.4 秒）的指数衰减逼近上限 <c>r=0.99</c>，
/// 严格单调、永不到顶。</para>
/// <para>接住处理完成：<see cref="Seal"/> 按真实墙钟时长吸收这次的耗时，随后在 0.2 秒内
/// 淡到满，保证测量到的永远是"真实墙钟时长"，与进度如何显示无关。</para>
/// </summary>
public sealed class CleaningProgress
{
    private readonly TimeProvider _time;
    private readonly object _lock = new();
    private DateTimeOffset? _startAt;
    private DateTimeOffset? _sealedAt;
    /// <summary>
    /// Starting guess of 0.9 seconds, used until the first accepted sample from Seal replaces it.
    /// </summary>
    private double _estimate = 0.9;

    public CleaningProgress(TimeProvider? time = null) => _time = time ?? TimeProvider.System;

    /// <summary>当前估算的清理时长（秒）。</summary>
    public double EstimateSeconds { get { lock (_lock) return _estimate; } }

    /// <summary>清理开始（<c>ProgressTrackingHud</c> 进入 Cleaning 时调一次）。</summary>
    public void Begin()
    {
        lock (_lock) { _startAt = _time.GetUtcNow(); _sealedAt = null; }
    }

    /// <summary>清理落定：按真实耗时吸收进估算（滑动平均，单次异常值衰减缓冲），
    /// 进度在 0.2s 内快速淡到 1。极短/极长异常时只收掉波浪，
    /// <b>不改估算</b>，避免把"中断"或"无清理"的时长当样本。</summary>
    public void Seal()
    {
        lock (_lock)
        {
            // Seal before Begin, or a second Seal after the first, does nothing, so one run is
            // never counted twice.
            if (_startAt is not { } start || _sealedAt is not null) return;
            var now = _time.GetUtcNow();
            var elapsed = (now - start).TotalSeconds;
            // Worked example: with an estimate of 0.9 and a 2-second run, the new estimate is
            // 0.9×0.7 + 2×0.3 = 1.23.
            if (elapsed is > 0.15 and < 8) _estimate = _estimate * 0.7 + elapsed * 0.3;
            _sealedAt = now; // Seal 之后进度在 0.2 秒内淡到 1
        }
    }

    /// <summary>当前整体进度（测试/调试用）：清理已开始而尚未落定的基线，落定后再叠加 0.2s
    /// 快速淡出缓冲（线性补满）。</summary>
    public double Fraction(DateTimeOffset now)
    {
        lock (_lock)
        {
            if (_startAt is not { } start) return 0;
            if (_sealedAt is { } sealedAt)
            {
                // The baseline is frozen at the seal time, so after Seal the progress only climbs
                // from where it stood and never jumps back.
                var baseline = Base((sealedAt - start).TotalSeconds);
                var decay = Math.Min(1, (now - sealedAt).TotalSeconds / 0.2);
                return baseline + (1 - baseline) * decay;
            }
            return Base((now - start).TotalSeconds);
        }
    }

    private double Base(double elapsed)
    {
        const double r = 0.99; // 怎么着也得让波浪走完 100% 的固定高度
        var k = Math.Max(0.25, _estimate * 0.45); // 75% 落在估算时长的 45% 处匀速走完
        // With an estimate of 0.9, k is 0.405 and tau is 0.495; an elapsed time of 0.2 s gives
        // 0.2/0.405×0.75 ≈ 0.37.
        if (elapsed <= k) return elapsed / k * 0.75;
        var tau = Math.Max(0.4, _estimate * 0.55);
        var expo = 1 - Math.Exp(-(elapsed - k) / tau);
        return 0.75 + (r - 0.75) * expo;
    }
}
