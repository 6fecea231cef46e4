using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using QuavaLia.App.Theme;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Localization;

namespace QuavaLia.App.Overlays;

/// <summary>
/// The non-activating HUD pill: bottom-centre of the screen with the focused window, click-through unless the
/// current state accepts the mouse. Owns the timer that dismisses the terminal-state toasts.
/// </summary>
public sealed partial class HudWindow : OverlayWindow, IHud
{
    private const double AnchorAboveBottom = 21;

    /// <summary>The overlay window's fixed size in dips. Only the Panel is animated; this window never resizes.</summary>
    private const double WindowW = 300, WindowH = 44;
    private const double ThinkingPillW = 119;
    private const double SealSeconds = 0.2;

    private readonly DispatcherTimer _dismissTimer = new();
    private readonly Func<double> _cleaningProgress;
    private readonly Func<bool> _showStageTimings;
    private readonly FrameworkElement[] _views;

    private HudState? _state;
    private FrameworkElement? _visibleView;
    private ulong _hideGeneration;
    private bool _progressTicking;
    private double _shownFraction;
    private DateTime? _sealStart;
    private double _sealFrom;

    /// <summary>Raised by the undo button.</summary>
    public event Action? UndoRequested;

    public HudWindow(Func<float> level, Func<double> cleaningProgressFraction, Func<bool> showStageTimings)
    {
        _cleaningProgress = cleaningProgressFraction;
        _showStageTimings = showStageTimings;
        InitializeComponent();
        _views = [ListeningView, ThinkingView, PartialView, ToastView, CancelView];

        Waveform.Level = level;
        CancelButton.Content = "✕";
        CommitButton.Content = "✓";
        UndoButton.Content = L.HudCancelledUndo;
        Strings.LanguageChanged += () => Dispatcher.BeginInvoke(() => UndoButton.Content = L.HudCancelledUndo);
        ThinkingFill.SetResourceReference(System.Windows.Shapes.Shape.FillProperty, "CinnabarBrush");

        CancelButton.Click += (_, _) => CancelRequested?.Invoke();
        CommitButton.Click += (_, _) => CommitRequested?.Invoke();
        UndoButton.Click += (_, _) => UndoRequested?.Invoke();
        _dismissTimer.Tick += (_, _) =>
        {
            _dismissTimer.Stop();
            HideCore();
        };
    }

    public event Action? CancelRequested;

    public event Action? CommitRequested;

    public void Show(HudState state) => OnUi(() => ShowCore(state));

    public void Hide() => OnUi(HideCore);

    public void SealCleaningProgress() => OnUi(() =>
    {
        if (_state is not (HudState.Transcribing or HudState.Cleaning) || _sealStart is not null)
            return;
        _sealFrom = _shownFraction;
        _sealStart = DateTime.UtcNow;
    });

    #region Core (UI thread)

    private void OnUi(Action action)
    {
        if (Dispatcher.CheckAccess())
            action();
        else
            Dispatcher.BeginInvoke(action);
    }

    private void ShowCore(HudState state)
    {
        if (state is HudState.Idle)
        {
            HideCore();
            return;
        }

        // The stage timings are settings-gated diagnostics: with the line switched off, a delivered
        // result hides the pill outright.
        if (state is HudState.Success && !_showStageTimings())
        {
            HideCore();
            return;
        }

        bool wasVisible = IsVisible;
        _hideGeneration++;
        BeginAnimation(OpacityProperty, null);
        Opacity = 1;

        bool sameCleaning = _state is HudState.Transcribing or HudState.Cleaning;
        _state = state;

        FrameworkElement next = Populate(state);
        var (width, height) = PreferredSize(state);
        bool animate = wasVisible && !Motion.ReduceMotion;
        Motion.Animate(Panel, WidthProperty, width, animate ? Motion.Micro : 0);
        Motion.Animate(Panel, HeightProperty, height, animate ? Motion.Micro : 0);
        SwitchView(next, crossfade: wasVisible);

        Waveform.Stop();
        if (state is HudState.Listening)
            Waveform.Start();

        if (state is HudState.Transcribing or HudState.Cleaning)
        {
            if (!sameCleaning)
            {
                _sealStart = null;
                _shownFraction = 0;
            }
            StartProgress();
        }
        else
        {
            StopProgress();
        }

        PlaceAndShow(OverlayAnchor.AboveWorkAreaBottom, AnchorAboveBottom, WindowW, WindowH);
        SetClickThrough(!state.AcceptsMouse);

        _dismissTimer.Stop();
        if (state.IsTerminal)
        {
            _dismissTimer.Interval = state.TerminalDelay;
            _dismissTimer.Start();
        }
    }

    private void HideCore()
    {
        _dismissTimer.Stop();
        if (!IsVisible)
            return;

        ulong gen = ++_hideGeneration;
        if (Motion.ReduceMotion)
        {
            FinishHide();
            return;
        }
        Motion.Animate(this, OpacityProperty, 0, 0.14, completed: () =>
        {
            if (gen == _hideGeneration)
                FinishHide();
        });
    }

    private void FinishHide()
    {
        base.Hide();
        BeginAnimation(OpacityProperty, null);
        Opacity = 1;
        Waveform.Stop();
        StopProgress();
        _state = null;
    }

    private void SwitchView(FrameworkElement next, bool crossfade)
    {
        if (ReferenceEquals(_visibleView, next))
            return;

        FrameworkElement? prev = _visibleView;
        _visibleView = next;
        next.Visibility = Visibility.Visible;
        if (!crossfade)
        {
            foreach (FrameworkElement view in _views)
            {
                view.BeginAnimation(OpacityProperty, null);
                view.Opacity = 1;
                if (!ReferenceEquals(view, next))
                    view.Visibility = Visibility.Collapsed;
            }
            return;
        }

        next.BeginAnimation(OpacityProperty, null);
        next.Opacity = 0;
        Motion.Animate(next, OpacityProperty, 1, Motion.Micro);
        if (prev is not null)
            Motion.Animate(prev, OpacityProperty, 0, Motion.Micro, completed: () =>
            {
                if (!ReferenceEquals(_visibleView, prev))
                    prev.Visibility = Visibility.Collapsed;
            });
    }

    private FrameworkElement Populate(HudState state)
    {
        switch (state)
        {
            case HudState.Listening:
                return ListeningView;

            case HudState.Transcribing or HudState.Cleaning:
                return ThinkingView; // progress is driven by the frame tick

            case HudState.Partial p:
                PartialText.Text = TruncateMiddle(p.Text.Replace('\r', ' ').Replace('\n', ' '), PartialText, 234.25);
                return PartialView;

            case HudState.Success s:
                SetToast(state, (Geometry)FindResource("IconCheckmarkCircleFill"), TimingsText(s.Timings));
                return ToastView;

            case HudState.TooShort:
                SetToast(state, (Geometry)FindResource("IconHandRaisedFill"), L.StatusTooShort);
                return ToastView;

            case HudState.Error e:
                SetToast(state, (Geometry)FindResource("IconInfoCircle"), e.Message);
                return ToastView;

            default:
                return CancelView; // Cancelling / Cancelled
        }
    }

    private void SetToast(HudState state, Geometry icon, string text)
    {
        ToastIcon.Glyph = icon;
        ToastText.Text = text;
        // left-aligned content in a full-width window: the text column must know its width or the
        // TextBlock wraps a few glyphs per line and the pill draws as a pancake
        ToastText.MaxWidth = PreferredSize(state).Width - 24 - 15 - 8;
    }

    private static string TimingsText(StageTimings t)
    {
        var parts = new List<string>(3);
        if (t.ConnectMs is { } connect)
            parts.Add(L.HudTimingConnect(connect));
        if (t.AsrMs is { } asr)
            parts.Add(string.Create(CultureInfo.InvariantCulture, $"ASR {asr}ms"));
        if (t.LlmMs is { } llm)
            parts.Add(string.Create(CultureInfo.InvariantCulture, $"LLM {llm}ms"));
        return parts.Count == 0 ? L.StatusInserted(0) : string.Join("  ·  ", parts);
    }

    private static (double Width, double Height) PreferredSize(HudState state) => state switch
    {
        HudState.Listening or HudState.Transcribing or HudState.Cleaning => (128, 44),
        HudState.Partial => (280, 40),
        HudState.Success => (300, 40),
        HudState.TooShort or HudState.Error => (260, 40),
        HudState.Cancelled => (220, 40),
        _ => (126, 48), // Cancelling
    };

    private void StartProgress()
    {
        if (_progressTicking)
            return;
        _progressTicking = true;
        CompositionTarget.Rendering += OnProgressFrame;
        OnProgressFrame(null, EventArgs.Empty);
    }

    private void StopProgress()
    {
        if (!_progressTicking)
            return;
        _progressTicking = false;
        CompositionTarget.Rendering -= OnProgressFrame;
    }

    private void OnProgressFrame(object? sender, EventArgs e)
    {
        double target = Math.Clamp(_cleaningProgress(), 0, 1);
        if (_sealStart is { } sealStart)
        {
            double t = Math.Min(1, (DateTime.UtcNow - sealStart).TotalSeconds / SealSeconds);
            target = Math.Max(target, _sealFrom + (1 - _sealFrom) * t);
        }
        _shownFraction = target;
        ThinkingFill.Width = ThinkingPillW * target;
    }

    /// <summary>
    /// Middle-truncates <paramref name="text"/> to fit <paramref name="maxWidth"/> DIPs, using the same
    /// typeface as the TextBlock (a binary search over text-element counts).
    /// </summary>
    private static string TruncateMiddle(string text, TextBlock tb, double maxWidth)
    {
        double size = tb.FontSize;
        var typeface = new Typeface(tb.FontFamily, tb.FontStyle, tb.FontWeight, tb.FontStretch);
        double pixelsPerDip = VisualTreeHelper.GetDpi(tb).PixelsPerDip;
        if (Measure(text) <= maxWidth)
            return text;

        int[] starts = System.Globalization.StringInfo.ParseCombiningCharacters(text);
        int lo = 0, hi = starts.Length;
        while (lo < hi)
        {
            int keep = (lo + hi + 1) / 2;
            if (Measure(Candidate(keep)) <= maxWidth)
                lo = keep;
            else
                hi = keep - 1;
        }
        return Candidate(lo);

        double Measure(string s)
            => new FormattedText(s, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, typeface, size,
                    Brushes.White, pixelsPerDip)
                .WidthIncludingTrailingWhitespace;

        string Candidate(int keep)
        {
            int front = (keep + 1) / 2, back = keep - front;
            int backStart = front < starts.Length ? starts[front] : text.Length;
            int resumeAt = back == 0 ? text.Length : starts[starts.Length - back];
            return text[..backStart] + "…" + text[resumeAt..];
        }
    }
    #endregion
}

/// <summary>An attached property that sets a TextBlock's text with the MIDDLE truncated by a "…" to fit its
/// actual width.</summary>
public static class MiddleTrimText
{
    public static readonly DependencyProperty TextProperty
        = DependencyProperty.RegisterAttached("Text", typeof(string), typeof(MiddleTrimText),
            new PropertyMetadata(null, OnTextChanged));

    public static string? GetText(DependencyObject d) => (string?)d.GetValue(TextProperty);

    public static void SetText(DependencyObject d, string? value) => d.SetValue(TextProperty, value);

    private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not TextBlock tb)
            return;
        tb.SizeChanged -= OnSizeChanged; tb.SizeChanged += OnSizeChanged;
        Apply(tb);
    }

    private static void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (e.WidthChanged)
            Apply((TextBlock)sender);
    }

    private static void Apply(TextBlock tb)
    {
        string text = GetText(tb) ?? "";
        if (tb.ActualWidth <= 0)
        {
            tb.Text = text;
            return;
        }
        var typeface = new Typeface(tb.FontFamily, tb.FontStyle, tb.FontWeight, tb.FontStretch);
        tb.Text = Trim(text, tb.ActualWidth, typeface, tb.FontSize, VisualTreeHelper.GetDpi(tb).PixelsPerDip);
    }

    public static double Measure(string text, Typeface typeface, double size, double pixelsPerDip)
        => new FormattedText(text, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                typeface, size, Brushes.White, pixelsPerDip)
            .WidthIncludingTrailingWhitespace;

    /// <summary>Returns <paramref name="text"/> shortened with a middle "…" so it fits <paramref name="maxWidth"/>;
    /// unchanged if it already fits. Keeps the head and tail, drops the middle.</summary>
    public static string Trim(string text, double maxWidth, Typeface typeface, double size, double pixelsPerDip)
    {
        if (Measure(text, typeface, size, pixelsPerDip) <= maxWidth || text.Length <= 2)
            return text;

        int lo = 0, hi = text.Length - 1;
        string bestStr = "…";
        while (lo <= hi)
        {
            int keep = (lo + hi) / 2;
            string candidate = text[..((keep + 1) / 2)] + "…" + text[^(keep / 2)..];
            if (Measure(candidate, typeface, size, pixelsPerDip) <= maxWidth)
            {
                bestStr = candidate;
                lo = keep + 1;
            }
            else
            {
                hi = keep - 1;
            }
        }
        return bestStr;
    }
}
