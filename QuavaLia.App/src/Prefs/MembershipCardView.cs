/*
 * Draws a membership card as a Grid with three stacked children: a black rounded Border that
 * carries the drop shadow, a private CardFace that paints the gradient background and all text,
 * and a TierIcon in the bottom-right corner. MeasureOverride fixes the height from the width and
 * derives a scale factor s, where width / 350 gives s = 1 at 350 wide. It then restyles the shadow
 * and big icon and invalidates both visuals. The face reads Tier, GrantDays and StatusLabel back
 * from the owning view when it renders, and uses TrackedText for letter-spaced runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using QuavaLia.Core.Localization;

// Draws a premium membership card directly with DrawingContext. The card
// preserves its 1.586 aspect while allowing the page to supply the available width.
namespace QuavaLia.App.Prefs;

/// <summary>
/// A run of text with a fixed extra gap (tracking) after each text element, measured once when it
/// is built so the layout can use Width and Height before anything is drawn.
/// </summary>
internal sealed class TrackedText
{
    private readonly double _tracking;
    private readonly List<FormattedText> _glyphs = new();

    public TrackedText(Visual host, string text, double size, FontWeight weight, Brush brush, double tracking)
    {
        _tracking = tracking;
        var typeface = new Typeface(
            Application.Current?.TryFindResource("FontUi") as FontFamily
                ?? new FontFamily("Segoe UI"),
            FontStyles.Normal,
            weight,
            FontStretches.Normal);
        var pixelsPerDip = VisualTreeHelper.GetDpi(host).PixelsPerDip;
        // With tracking of zero or less the whole string becomes one FormattedText; otherwise each
        // text element gets its own FormattedText so the gap can be inserted between them.
        foreach (var element in tracking > 0 ? Elements(text) : [text])
        {
            _glyphs.Add(new FormattedText(
                element,
                CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                typeface,
                size,
                brush,
                pixelsPerDip));
        }
        // An empty string with positive tracking yields no glyphs, so Height and Width are both 0.
        // Width counts the tracking once per glyph, including after the last: "AB" at tracking 3
        // adds 6.
        Height = _glyphs.Count == 0 ? 0 : _glyphs.Max(g => g.Height);
        Width = _glyphs.Sum(g => g.WidthIncludingTrailingWhitespace) + tracking * _glyphs.Count;
    }

    public double Width { get; }
    public double Height { get; }

    /// <summary>
    /// Draws each piece left to right from (x, y), advancing by the piece's width plus the
    /// tracking, so the drawn width matches Width.
    /// </summary>
    public void DrawAt(DrawingContext dc, double x, double y)
    {
        foreach (var glyph in _glyphs)
        {
            dc.DrawText(glyph, new Point(x, y));
            x += glyph.WidthIncludingTrailingWhitespace + _tracking;
        }
    }

    /// <summary>
    /// Splits on text elements rather than chars, so a surrogate pair or a base letter with
    /// combining marks stays one glyph and is never separated by tracking.
    /// </summary>
    private static IEnumerable<string> Elements(string text)
    {
        var enumerator = StringInfo.GetTextElementEnumerator(text);
        while (enumerator.MoveNext())
        {
            yield return enumerator.GetTextElement();
        }
    }
}

/// <summary>
/// Draws the tier symbol, either as a standalone element (the big corner icon) or through the
/// static Draw that CardText calls for the footer icon.
/// </summary>
internal sealed class TierIcon : FrameworkElement
{
    public string Tier { get; set; } = "pro";
    public Brush Tint { get; set; } = Brushes.Black;

    protected override void OnRender(DrawingContext dc)
    {
        Draw(dc, Tier, Tint, new Rect(0, 0, ActualWidth, ActualHeight));
    }

    /// <summary>
    /// "ultra" draws the image resource stretched to the box, and "pro" draws the geometry filled
    /// with the tint. Any other tier, or a missing resource, draws nothing.
    /// </summary>
    public static void Draw(DrawingContext dc, string tier, Brush tint, Rect box)
    {
        if (tier == "ultra" &&
            Application.Current?.TryFindResource("MembershipDiamondImage") is ImageSource image)
        {
            dc.DrawImage(image, box);
        }
        else if (tier == "pro" &&
                 Application.Current?.TryFindResource("MembershipSparkleGeometry") is Geometry sparkle)
        {
            // The geometry is laid out on a 24-unit grid. It is scaled to the box and then moved
            // to its corner, so a 20×20 box scales by 20/24 ≈ 0.83. Both pushes are popped so
            // later drawing is unaffected.
            dc.PushTransform(new TranslateTransform(box.X, box.Y));
            dc.PushTransform(new ScaleTransform(box.Width / 24, box.Height / 24));
            dc.DrawGeometry(tint, null, sparkle);
            dc.Pop();
            dc.Pop();
        }
    }
}

public sealed class MembershipCardView : Grid
{
    /// <summary>
    /// All three properties use AffectsMeasure, so any change reruns MeasureOverride. That is the
    /// only place the shadow and icon are restyled and the face is invalidated.
    /// </summary>
    public static readonly DependencyProperty TierProperty =
        DependencyProperty.Register(nameof(Tier), typeof(string), typeof(MembershipCardView),
            new FrameworkPropertyMetadata("pro",
                FrameworkPropertyMetadataOptions.AffectsMeasure));

    public static readonly DependencyProperty GrantDaysProperty =
        DependencyProperty.Register(nameof(GrantDays), typeof(int), typeof(MembershipCardView),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsMeasure));

    public static readonly DependencyProperty StatusLabelProperty =
        DependencyProperty.Register(nameof(StatusLabel), typeof(string), typeof(MembershipCardView),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsMeasure));

    /// <summary>
    /// Height is width divided by this ratio: 350 wide gives about 220.7 tall.
    /// </summary>
    public const double AspectRatio = 1.586;

    private readonly CardFace _face;
    /// <summary>
    /// A solid black shape exists only to cast the DropShadowEffect. The face is added after it and
    /// covers it.
    /// </summary>
    private readonly Border _shadow = new();
    private readonly TierIcon _bigIcon = new()
    {
        HorizontalAlignment = HorizontalAlignment.Right,
        VerticalAlignment = VerticalAlignment.Bottom,
    };

    public MembershipCardView()
    {
        _face = new CardFace(this);
        Children.Add(_shadow);
        Children.Add(_face);
        Children.Add(_bigIcon);

        // The handler is attached only while loaded and removed on unload, so the event does not
        // hold a reference to a card that has left the tree.
        Loaded += (_, _) => Strings.LanguageChanged += OnLanguageChanged;
        Unloaded += (_, _) => Strings.LanguageChanged -= OnLanguageChanged;
    }

    private void OnLanguageChanged()
    {
        // Queues the re-measure on the element's dispatcher instead of calling it inline, so it
        // runs on the UI thread after the event handler returns.
        Dispatcher.BeginInvoke(InvalidateMeasure);
    }

    public string Tier
    {
        get => (string)GetValue(TierProperty);
        set => SetValue(TierProperty, value);
    }

    public int GrantDays
    {
        get => (int)GetValue(GrantDaysProperty);
        set => SetValue(GrantDaysProperty, value);
    }

    public string StatusLabel
    {
        get => (string)GetValue(StatusLabelProperty);
        set => SetValue(StatusLabelProperty, value);
    }

    internal bool IsUltra => Tier == "ultra";

    protected override Size MeasureOverride(Size constraint)
    {
        // An unbounded width, as inside a horizontal StackPanel, falls back to 350, giving s = 1.
        // A 700-wide constraint gives s = 2 and height ≈ 441.4.
        var width = double.IsInfinity(constraint.Width) ? 350.0 : constraint.Width;
        var size = new Size(width, width / AspectRatio);
        var s = width / 350.0;
        var ultra = IsUltra;

        _shadow.CornerRadius = new CornerRadius(12 * s);
        _shadow.Background = Brushes.Black;
        // Rgba stores alpha as a byte, and it is split back out here because the effect takes
        // opacity separately: 0.42 becomes 107, and 107 / 255 ≈ 0.42.
        var shadowColor = ultra ? Rgba(4, 18, 56, 0.55) : Rgba(80, 50, 0, 0.42);
        _shadow.Effect = new DropShadowEffect
        {
            Color = System.Windows.Media.Color.FromRgb(shadowColor.R, shadowColor.G, shadowColor.B),
            Opacity = shadowColor.A / 255.0,
            BlurRadius = 28 * s,
            ShadowDepth = 6 * s,
            Direction = 270,
        };

        var iconSize = (ultra ? 24.0 : 20.0) * s;
        _bigIcon.Width = _bigIcon.Height = iconSize;
        // These margins match the 15·s right and 13·s bottom insets in CardText, and the icon size
        // matches its footer-height floor, so the big icon lines up with the footer row.
        _bigIcon.Margin = new Thickness(0, 0, 15 * s, 13 * s);
        _bigIcon.Tier = Tier;
        _bigIcon.Tint = new SolidColorBrush(Rgba(255, 227, 133, 1));
        _bigIcon.Effect = new DropShadowEffect
        {
            Color = Colors.Black,
            Opacity = 0.30,
            BlurRadius = 10 * s,
            ShadowDepth = 4 * s,
            Direction = 270,
        };
        _bigIcon.InvalidateVisual();
        _face.InvalidateVisual();

        // Every child is measured at the full card size. The Grid has no rows or columns, so
        // arrange places all three in the same cell on top of each other.
        foreach (UIElement child in Children) child.Measure(size);
        return size;
    }

    /// <summary>
    /// Takes alpha as 0–1 and rounds it to a byte: 0.58 × 255 = 147.9, which becomes 148.
    /// </summary>
    internal static System.Windows.Media.Color Rgba(byte r, byte g, byte b, double a)
    {
        return System.Windows.Media.Color.FromArgb((byte)Math.Round(a * 255), r, g, b);
    }

    private sealed class CardFace : FrameworkElement
    {
        private readonly MembershipCardView _owner;

        public CardFace(MembershipCardView owner) => _owner = owner;

        protected override void OnRender(DrawingContext dc)
        {
            var w = ActualWidth;
            var h = ActualHeight;
            // Before the first arrange the size is zero, so nothing is drawn.
            if (w <= 0 || h <= 0) return;

            var s = w / 350.0;
            var ultra = _owner.IsUltra;
            var rect = new Rect(0, 0, w, h);
            var radius = 12 * s;
            // Background and text are clipped to the rounded corners. The stroke below is drawn
            // after the Pop, so the clip does not cut it.
            dc.PushClip(new RectangleGeometry(rect, radius, radius));
            DrawBackground(dc, rect, s, ultra);
            new CardText(this, dc, s, ultra, _owner).Draw();
            dc.Pop();

            // Inset by half a pixel so the 1-pixel pen falls inside the element bounds rather than
            // straddling the edge.
            var stroke = ultra ? Rgba(126, 179, 255, 0.62) : Rgba(255, 236, 155, 0.58);
            dc.DrawRoundedRectangle(null, new Pen(new SolidColorBrush(stroke), 1),
                new Rect(0.5, 0.5, w - 1, h - 1), radius, radius);
        }

        private static void DrawBackground(DrawingContext dc, Rect rect, double s, bool ultra)
        {
            // Each stop packs its colour as 0xRRGGBB with a position from 0 to 1 along the
            // top-left to bottom-right diagonal.
            var stops = ultra
                ? new (uint rgb, double pos)[] { (0x020816, 0.00), (0x071A3D, 0.28), (0x2D64B8, 0.54), (0x071C42, 0.74), (0x020714, 1.00) }
                : new (uint rgb, double pos)[] { (0x6A4610, 0.00), (0xD8AA34, 0.28), (0xFFE385, 0.50), (0xB78321, 0.74), (0x5D3A0A, 1.00) };
            var linear = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(1, 1) };
            foreach (var (rgb, pos) in stops)
            {
                // The byte casts keep only the low 8 bits, so shifting by 16, by 8 and by 0 yields
                // red, green and blue.
                linear.GradientStops.Add(new GradientStop(
                    Rgba((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb, 1), pos));
            }
            dc.DrawRectangle(linear, null, rect);

            var highlight = ultra
                ? Rgba(140, 193, 255, 0.52)
                : Rgba(255, 244, 185, 0.86);
            var center = ultra
                ? new Point(0.67 * rect.Width, 0.06 * rect.Height)
                : new Point(0.25 * rect.Width, 0.18 * rect.Height);
            var radius = (ultra ? 84.0 : 94.0) * s;
            // Absolute mapping puts the centre and radius in pixels. The brush fades to a fully
            // transparent copy of the same colour, so the glow blends with no dark fringe.
            var radial = new RadialGradientBrush(highlight, Color.FromArgb(0, highlight.R, highlight.G, highlight.B))
            {
                MappingMode = BrushMappingMode.Absolute,
                Center = center,
                GradientOrigin = center,
                RadiusX = radius,
                RadiusY = radius,
            };
            dc.DrawRectangle(radial, null, rect);

            // A diagonal white band peaks at 22% opacity at position 0.47 and is transparent
            // outside 0.30–0.62.
            var gloss = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(1, 1) };
            gloss.GradientStops.Add(new GradientStop(Color.FromArgb(0, 255, 255, 255), 0.30));
            gloss.GradientStops.Add(new GradientStop(Color.FromArgb((byte)Math.Round(0.22 * 255), 255, 255, 255), 0.47));
            gloss.GradientStops.Add(new GradientStop(Color.FromArgb(0, 255, 255, 255), 0.62));
            dc.DrawRectangle(gloss, null, rect);

            var rim = new Pen(new SolidColorBrush(ultra
                ? Rgba(142, 190, 255, 0.42)
                : Rgba(255, 235, 156, 0.42)), 1);
            dc.PushOpacity(0.80);
            // Five concentric ellipses are centred on the bottom-right corner and clipped to the
            // card, so only quarter arcs show. At s = 1 the radii run from 60×37.5 to 88×53.5.
            for (var index = 0; index < 5; index++) dc.DrawEllipse(null, rim, rect.BottomRight, (120 + index * 14) * s / 2, (75 + index * 8) * s / 2);
            dc.Pop();
        }
    }

    /// <summary>
    /// Holds everything one OnRender pass needs. It is created fresh per render and lays out the
    /// header, the centred plan name and the footer in that order.
    /// </summary>
    private readonly struct CardText
    {
        private readonly FrameworkElement _host;
        private readonly DrawingContext _dc;
        private readonly double _s;
        private readonly bool _ultra;
        private readonly MembershipCardView _owner;

        public CardText(FrameworkElement host, DrawingContext dc, double s, bool ultra, MembershipCardView owner)
        {
            _host = host;
            _dc = dc;
            _s = s;
            _ultra = ultra;
            _owner = owner;
        }

        public void Draw()
        {
            var title = _ultra ? Rgba(248, 251, 255, 1) : Rgba(48, 32, 6, 1);
            var subtitle = _ultra ? Rgba(148, 194, 255, 1) : Rgba(114, 80, 21, 1);
            var barColor = _ultra ? Rgba(156, 194, 255, 1) : Rgba(74, 47, 8, 1);
            var pillColor = _ultra ? Rgba(190, 218, 255, 0.76) : Rgba(255, 231, 150, 0.58);
            var left = 15 * _s;
            var top = 15 * _s;
            var right = _host.ActualWidth - 15 * _s;
            var bottom = _host.ActualHeight - 13 * _s;

            var brand = Text(L.MembershipCardBrand, 11 * _s, FontWeights.Bold, title, 0);
            var parenthetical = Text(_ultra ? L.MembershipCardUltraTitle : L.MembershipCardProTitle, 6 * _s, FontWeights.Medium, subtitle, 3 * _s);
            // The title row is at least 11·s tall, the height of the accent bar. The parenthetical
            // counts 2.5·s of extra top space so it sits lower than the brand.
            var titleRowHeight = Math.Max(Math.Max(11 * _s, brand.Height), parenthetical.Height + 2.5 * _s);
            var titleCenterY = top + titleRowHeight / 2;
            _dc.DrawRoundedRectangle(new SolidColorBrush(barColor), null,
                new Rect(left, titleCenterY - 5.5 * _s, 2 * _s, 11 * _s), _s, _s);
            var x = left + 2 * _s + 6 * _s;
            brand.DrawAt(_dc, x, titleCenterY - brand.Height / 2);
            x += brand.Width + 6 * _s;
            // Centres the parenthetical plus its 2.5·s pad on the row, then drops the text by that
            // pad so it lines up near the brand's lower part.
            parenthetical.DrawAt(_dc, x, titleCenterY - (parenthetical.Height + 2.5 * _s) / 2 + 2.5 * _s);

            var days = Text(L.MembershipCardGrantDays(_owner.GrantDays), 8.5 * _s, FontWeights.Bold, title, 0);
            var valid = Text(L.MembershipCardValidLabel, 4.5 * _s, FontWeights.Normal, subtitle, 2 * _s);
            // The days pill adds 7·s padding on each side and 3.5·s above and below the text. X is
            // set once the column width is known.
            var pill = new Rect(0, top, days.Width + 14 * _s, days.Height + 7 * _s);
            var dateWidth = Math.Max(pill.Width, valid.Width);
            // The pill and the "valid" label share a right-aligned column as wide as the wider of
            // the two, and each is centred within it.
            pill.X = right - dateWidth + (dateWidth - pill.Width) / 2;
            _dc.DrawRoundedRectangle(new SolidColorBrush(pillColor),
                new Pen(new SolidColorBrush(Rgba(255, 255, 255, 0.42)), 0.6),
                pill, pill.Height / 2, pill.Height / 2);
            days.DrawAt(_dc, pill.X + 7 * _s, pill.Y + 3.5 * _s);
            valid.DrawAt(_dc, right - dateWidth + (dateWidth - valid.Width) / 2, pill.Bottom + 3.5 * _s);

            // The header ends at whichever is lower: the title row or the pill plus the label
            // beneath it.
            var headerHeight = Math.Max(titleRowHeight, pill.Height + 3.5 * _s + valid.Height);
            var planText = Text(_ultra ? L.MembershipCardUltra : L.MembershipCardPro, 14 * _s, FontWeights.Medium, title, 6.5 * _s);
            var levelText = Text(L.MembershipCardPremium, 4.5 * _s, FontWeights.Medium, subtitle, 3 * _s);
            var tallStack = planText.Height + 4.5 * _s + levelText.Height;
            var footerText = Text(_owner.StatusLabel, 7.5 * _s, FontWeights.Medium, title, 0);
            var iconSize = (_ultra ? 12.0 : 10.0) * _s;
            // The footer is at least as tall as the big corner icon, so the status line stays
            // vertically centred against it.
            var footerHeight = Math.Max(Math.Max(iconSize, footerText.Height), (_ultra ? 24.0 : 20.0) * _s);
            // The plan stack is centred in the space between header and footer. If the content
            // overflows, the gap clamps to 0 and the stack starts right under the header.
            var available = Math.Max(0, bottom - top - headerHeight - tallStack - footerHeight);
            var stackY = top + headerHeight + available / 2;
            planText.DrawAt(_dc, left, stackY);
            levelText.DrawAt(_dc, left, stackY + planText.Height + 4.5 * _s);

            var footerY = bottom - footerHeight / 2;
            TierIcon.Draw(_dc, _owner.Tier, new SolidColorBrush(title),
                new Rect(left, footerY - iconSize / 2, iconSize, iconSize));
            footerText.DrawAt(_dc, left + iconSize + 5 * _s, footerY - footerText.Height / 2);
        }

        private TrackedText Text(string text, double size, FontWeight weight, System.Windows.Media.Color color, double tracking) =>
            new(_host, text, size, weight, new SolidColorBrush(color), tracking);
    }
}
