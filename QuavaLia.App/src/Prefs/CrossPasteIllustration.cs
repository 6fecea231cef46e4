using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using AppMotion = QuavaLia.App.Theme.Motion;

namespace QuavaLia.App.Prefs;

/// <summary>
/// Drawn illustration for the Cross-Device Paste glass pane: a laptop, a phone, and a clipboard card that
/// travels from the laptop to the phone, then comes back as a small file page and settles on the laptop.
/// Transforms only; under Reduce Motion it shows a still composition with the card between the two devices.
/// </summary>
public sealed class CrossPasteIllustration : Grid
{
    private const double Flight = 0.46;
    private const double LineW = 1.8;

    private const double Gap = 44d;
    private const double LipW = 132d; // Laptop lip width
    private const double PhoneW = 46d; // Phone body width

    private const double Span = 222d;
    private const double DeskX = -45d; // Laptop resting x
    private const double PhoneX = 88d; // Phone resting x
    private const double MidX = 43d; // Card position in the still composition
    private const double LaptopBaseH = 12d;

    private static readonly double[] Beats = [0.6, 0.85, 0.55, 0.25, 1.05, 0.85, 0.55, 0.25, 1.05];

    private readonly FrameworkElement _laptop;
    private readonly FrameworkElement _phone;
    private readonly FrameworkElement _packet; // Copy clipboard card
    private readonly FrameworkElement _file; // Paste clipboard card (as small file page)
    private readonly TranslateTransform _packetX = new();
    private readonly ScaleTransform _packetScale = new(0.9, 0.9);
    private readonly TranslateTransform _fileX = new();
    private readonly ScaleTransform _fileScale = new(0.9, 0.9);
    private readonly DispatcherTimer _timer = new();
    private int _phase;

    public CrossPasteIllustration()
    {
        Height = 104; // Fits the 84px phone with some breathing room
        _laptop = Laptop();
        _phone = Phone();
        _packet = Packet();
        _file = FileCard();

        _laptop.RenderTransform = new TranslateTransform(DeskX, 6);
        _phone.RenderTransform = new TranslateTransform(PhoneX, 0);
        _packet.RenderTransform = new TransformGroup { Children = { _packetScale, _packetX } };
        _file.RenderTransform = new TransformGroup { Children = { _fileScale, _fileX } };
        foreach (FrameworkElement fe in new[] { _laptop, _phone, _packet, _file })
        {
            fe.HorizontalAlignment = HorizontalAlignment.Center;
            fe.VerticalAlignment = VerticalAlignment.Center;
            fe.RenderTransformOrigin = new Point(0.5, 0.5); // Scale from center
            Children.Add(fe);
        }
        IsHitTestVisible = false;
        _timer.Tick += (_, _) => Advance();
        Apply(animate: false);
        Loaded += (_, _) => Start();
        Unloaded += (_, _) => _timer.Stop();
    }

    private static bool Still => AppMotion.ReduceMotion;

    private static FrameworkElement Laptop()
    {
        // Lid outline above a base outline with a neck bar inside it, and a solid lip underneath.
        Border lid = InkBorder(114, 70, 7);
        var baseSet = new Grid { Width = 124, Height = 9 };
        baseSet.Children.Add(InkBorder(124, 9, 3));
        Border neck = InkFill(24, LineW);
        neck.Opacity = 0.72; // Neck in fainter ink than the base outline
        baseSet.Children.Add(neck);
        var laptop = new StackPanel();
        laptop.Children.Add(lid);
        laptop.Children.Add(baseSet);
        laptop.Children.Add(InkFill(LipW, 3)); // Front lip under the base
        return laptop;
    }

    private static FrameworkElement Phone()
    {
        var phone = new Grid { Width = PhoneW, Height = 84 };
        phone.Children.Add(InkBorder(PhoneW, 84, 10));
        Border screen = InkFill(16, LineW);
        screen.VerticalAlignment = VerticalAlignment.Bottom;
        screen.Margin = new Thickness(0, 0, 0, 7);
        phone.Children.Add(screen);
        return phone;
    }

    /// <summary>
    /// Clipboard card: three stacked text lines in cinnabar, each shorter than the one above.
    /// </summary>
    private static FrameworkElement Packet()
    {
        var stack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        double[] widths = [30, 24, 17];
        for (int i = 0; i < widths.Length; i++)
        {
            var line = new Border { Width = widths[i], Height = 3, CornerRadius = new CornerRadius(1.5), HorizontalAlignment = HorizontalAlignment.Left };
            line.SetResourceReference(Border.BackgroundProperty, "CinnabarBrush");
            if (i > 0)
            {
                line.Margin = new Thickness(0, 3.5, 0, 0);
            }

            stack.Children.Add(line);
        }
        var card = new Grid { Width = 30, Height = 20 };
        card.Children.Add(stack);
        return card;
    }

    /// <summary>
    /// File card: a small document page with a folded corner and two faint content lines.
    /// </summary>
    private static FrameworkElement FileCard()
    {
        const double l = 0.9, r = 23.1, t = 0.9, b = 27.1, cw = 7;

        var body = FormattableString.Invariant($"M{l},{t} L{r - cw},{t} L{r},{t + cw} L{r},{b} L{l},{b} Z");

        var shapes = new Grid { Width = 24, Height = 28 };
        var sheet = new Path { Data = Geometry.Parse(body) };
        sheet.SetResourceReference(Shape.FillProperty, "PaperBrush");
        var fold = new Path
        {
            Data = Geometry.Parse(body + FormattableString.Invariant($" M{r - cw},{t} L{r - cw},{t + cw} L{r},{t + cw}")),
            StrokeThickness = LineW,
            StrokeLineJoin = PenLineJoin.Round,
            Opacity = 0.85,
        };
        fold.SetResourceReference(Shape.StrokeProperty, "InkBrush");
        shapes.Children.Add(sheet);
        shapes.Children.Add(fold);

        var lines = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 8, 0, 0) };
        foreach (double w in new double[] { 11, 7 })
        {
            Border line = InkFill(w, 2);
            line.Opacity = 0.55;
            line.HorizontalAlignment = HorizontalAlignment.Left;
            if (lines.Children.Count > 0)
            {
                line.Margin = new Thickness(0, 4, 0, 0);
            }

            lines.Children.Add(line);
        }
        shapes.Children.Add(lines);
        return shapes;
    }

    /// <summary>Hollow ink outline with rounded corners.</summary>
    private static Border InkBorder(double w, double h, double radius)
    {
        var b = new Border { Width = w, Height = h, CornerRadius = new CornerRadius(radius), BorderThickness = new Thickness(LineW) };
        b.SetResourceReference(Border.BorderBrushProperty, "InkBrush");
        return b;
    }

    /// <summary>Solid ink bar (neck / screen bar / lip / text line).</summary>
    private static Border InkFill(double w, double h)
    {
        var b = new Border { Width = w, Height = h, CornerRadius = new CornerRadius(h / 2) };
        b.SetResourceReference(Border.BackgroundProperty, "InkBrush");
        return b;
    }

    private void Start()
    {
        _timer.Stop();
        Apply(animate: false);
        if (Still) return; // Frozen mid composition serves as still life
        _timer.Interval = TimeSpan.FromSeconds(Beats[_phase]);
        _timer.Start();
    }

    private void Advance()
    {
        _phase = (_phase + 1) % Beats.Length;
        _timer.Interval = TimeSpan.FromSeconds(Beats[_phase]);
        Apply(animate: true);
    }

    private void Apply(bool animate)
    {
        bool still = Still;
        int phase = _phase;
        double fast = animate ? 0.2 : 0, slow = animate ? Flight : 0;
        void Fade(UIElement target, double value) => AppMotion.Animate(target, UIElement.OpacityProperty, value, fast);
        void ScaleTo(DependencyProperty p, double value) => AppMotion.Animate(_packetScale, p, value, fast);
        void FileScaleTo(DependencyProperty p, double value) => AppMotion.Animate(_fileScale, p, value, fast);
        // A device brightens while the card rests enlarged on it.
        Fade(_laptop, phase == 7 && !still ? 0.85 : 0.6);
        Fade(_phone, phase == 3 && !still ? 0.85 : 0.6);

        // ---- Copy clipboard card (travels laptop -> phone) ----
        bool pOn = still || (phase >= 1 && phase <= 4);
        double pScale = phase == 3 && !still ? 1.1 : pOn ? 1 : 0.9;
        Fade(_packet, pOn ? 1 : 0);
        ScaleTo(ScaleTransform.ScaleXProperty, pScale);
        ScaleTo(ScaleTransform.ScaleYProperty, pScale);
        AppMotion.Animate(_packetX, TranslateTransform.XProperty, still ? MidX : phase <= 1 || phase == 8 ? DeskX : PhoneX, slow, AppMotion.EaseInOutSpline);

        // ---- Paste clipboard card (as file sheet, phone -> laptop) ----
        bool fileOn = !still && phase >= 5;
        double fScale = phase == 7 ? 1.1 : fileOn ? 1 : 0.9;
        Fade(_file, fileOn ? 1 : 0);
        FileScaleTo(ScaleTransform.ScaleXProperty, fScale);
        FileScaleTo(ScaleTransform.ScaleYProperty, fScale);
        AppMotion.Animate(_fileX, TranslateTransform.XProperty, phase >= 6 || phase == 0 ? DeskX : PhoneX, slow, AppMotion.EaseInOutSpline);
    }
}
