using System.Diagnostics;
using System.Windows;
using System.Windows.Media;

namespace QuavaLia.App.Overlays;

/// <summary>
/// The pill's animated "listening" waveform: eleven white bars, heights driven by the
/// recorder's live 0–1 mic level with per-bar wave motion. Repainted on every system
/// rendering tick between <see cref="Start"/> and <see cref="Stop"/>.
/// </summary>
public sealed class WaveformControl : FrameworkElement
{
    private const int Bars = 11;
    private const double Spacing = 2;

    // The mic RMS reads ~0.012 (silence) to ~0.25+ (loud speech) — mapped linearly it leaves
    // the waveform nearly flat. So the level is taken relative to the silence floor, scaled
    // to full at FullScale, and lifted with a 0.4 power onto a 0–1 drive.
    private const double NoiseFloor = 0.012;
    private const double FullScale = 0.25;

    private static readonly Brush BarBrush = CreateBarBrush();

    private static Brush CreateBarBrush()
    {
        var brush = new SolidColorBrush(Colors.White);
        brush.Freeze();
        return brush;
    }

    private readonly Stopwatch _clock = Stopwatch.StartNew();
    private bool _running;


    public Func<float>? Level { get; set; }

    public void Start()
    {
        if (_running)
        {
            return;
        }
        _running = true;
        CompositionTarget.Rendering += OnRendering;
    }

    public void Stop()
    {
        if (!_running)
        {
            return;
        }
        _running = false;
        CompositionTarget.Rendering -= OnRendering;
    }

    private void OnRendering(object? sender, EventArgs e) => InvalidateVisual();

    protected override void OnRender(DrawingContext dc)
    {
        var width = ActualWidth;
        var height = ActualHeight;
        if (width <= 0 || height <= 0)
        {
            return;
        }

        var barWidth = Math.Max(1, (width - (Bars - 1) * Spacing) / Bars);
        var t = _clock.Elapsed.TotalSeconds;
        var level = Level?.Invoke() ?? 0f;
        var totalWidth = Bars * barWidth + (Bars - 1) * Spacing;
        var left = (width - totalWidth) / 2;
        for (var i = 0; i < Bars; i++)
        {
            var barHeight = BarHeight(i, height, t, level);
            dc.DrawRoundedRectangle(
                BarBrush,
                null,
                new Rect(left, (height - barHeight) / 2, barWidth, barHeight),
                barWidth / 2,
                barWidth / 2);
            left += barWidth + Spacing;
        }
    }

    private static double BarHeight(int i, double h, double t, float level)
    {
        var l = Math.Min(1f, Math.Max(0f, level));
        var raw = Math.Max(0, l - NoiseFloor) / (1 - NoiseFloor);
        var drive = Math.Pow(Math.Min(1, raw / FullScale), 0.4);
        var phase = i * 1.1;
        var wave = (Math.Sin(t * (2.2 + drive * 24) + phase * 1.6) + 1) / 2;
        // Resting motion ramps 10% → 44% of height with the drive; the wave burst rides on
        // top, 6% → 62% — bursts every bar to near full height while the mic is hot.
        var rest = 0.1 + drive * 0.34;
        var burst = 0.06 + drive * 0.56;
        return Math.Max(h * 0.1, Math.Min(h, h * (rest + burst * wave)));
    }
}
