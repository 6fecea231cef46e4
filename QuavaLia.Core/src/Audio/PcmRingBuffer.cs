/*
 * Keeps the most recent fixed number of 16-bit samples in time order, overwriting the oldest once
 * the buffer is full. Every member that touches the indices takes the same lock, so writes,
 * snapshots and clears may come from different threads. Snapshot returns a new array that later
 * writes do not change.
 */
namespace QuavaLia.Core.Audio;

/// <summary>
/// 线程安全的 PCM short 环形缓冲。容量默认 4800 =（16kHz 下的 300ms 采样数），
/// 与 mac 端 PCMRingBuffer 保持一致；预录前缀与 VAD 触发时回溯。
/// </summary>
public sealed class PcmRingBuffer
{
    public const int DefaultCapacity = 4800;

    private readonly short[] _buf;
    private readonly object _gate = new();
    /// <summary>
    /// Always in the range 0 to Capacity-1. Together with _count it describes a span that may wrap
    /// past the end of _buf.
    /// </summary>
    private int _start;   // 最老样本下标
    private int _count;   // 已存样本数

    public PcmRingBuffer(int capacity = DefaultCapacity)
    {
        if (capacity <= 0) throw new ArgumentOutOfRangeException(nameof(capacity));
        _buf = new short[capacity];
    }

    public int Capacity => _buf.Length;

    public int Count
    {
        get { lock (_gate) return _count; }
    }

    public void Write(ReadOnlySpan<short> samples)
    {
        lock (_gate)
        {
            // The input fills the buffer on its own. With capacity 4,800 and 5,000 input samples,
            // the first 200 are skipped and the indices are reset.
            if (samples.Length >= _buf.Length)
            {
                // 比容量还长：只保留末尾
                int cap = _buf.Length;
                int skip = samples.Length - cap;
                samples.Slice(skip, cap).CopyTo(_buf);
                _start = 0;
                _count = cap;
                return;
            }
            foreach (short s in samples)
            {
                int i = (_start + _count) % _buf.Length;
                _buf[i] = s;
                // Once the buffer is full, each new sample overwrites the oldest one and moves the
                // start forward by one.
                if (_count < _buf.Length) _count++;
                else _start = (_start + 1) % _buf.Length;
            }
        }
    }

    /// <summary>按时间顺序返回全部已缓冲样本。</summary>
    public short[] Snapshot()
    {
        lock (_gate)
        {
            var result = new short[_count];
            // The copy is split where the span wraps. With capacity 4,800, start 4,000 and count
            // 4,800, it copies 800 samples from the tail and then 4,000 from the front.
            int first = Math.Min(_count, _buf.Length - _start);
            Array.Copy(_buf, _start, result, 0, first);
            Array.Copy(_buf, 0, result, first, _count - first);
            return result;
        }
    }

    public void Clear()
    {
        lock (_gate)
        {
            _start = 0;
            _count = 0;
        }
    }
}
