using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace QuavaLia.App.Controls;

/// <summary>Placeholder text drawn over a TextBox while it is empty.</summary>
public static class Hint
{
    public static readonly DependencyProperty TextProperty = DependencyProperty.RegisterAttached(
        "Text", typeof(string), typeof(Hint), new PropertyMetadata(null, OnTextChanged));

    public static string? GetText(DependencyObject d) => (string?)d.GetValue(TextProperty);

    public static void SetText(DependencyObject d, string? value) => d.SetValue(TextProperty, value);

    private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not TextBox box) return;
        if (box.IsLoaded) Attach(box);
        else box.Loaded += OnLoaded;
    }

    private static void OnLoaded(object sender, RoutedEventArgs e)
    {
        var box = (TextBox)sender;
        box.Loaded -= OnLoaded;
        Attach(box);
    }

    private static void Attach(TextBox box)
    {
        var layer = AdornerLayer.GetAdornerLayer(box);
        if (layer is null) return;
        if (layer.GetAdorners(box)?.OfType<HintAdorner>().FirstOrDefault() is { } existing)
        {
            existing.InvalidateVisual();
            return;
        }
        var adorner = new HintAdorner(box);
        layer.Add(adorner);
        box.TextChanged += (_, _) => adorner.InvalidateVisual();
        box.IsVisibleChanged += (_, _) => adorner.InvalidateVisual();
    }

    private sealed class HintAdorner : Adorner
    {
        private readonly TextBox _box;

        public HintAdorner(TextBox box) : base(box)
        {
            _box = box;
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext dc)
        {
            var text = GetText(_box);
            if (string.IsNullOrEmpty(text) || _box.Text.Length > 0 || !_box.IsVisible) return;
            var brush = _box.TryFindResource("TertiaryTextBrush") as Brush ?? Brushes.Gray;
            var formatted = new FormattedText(text, CultureInfo.CurrentUICulture, _box.FlowDirection,
                new Typeface(_box.FontFamily, _box.FontStyle, _box.FontWeight, _box.FontStretch),
                _box.FontSize, brush, VisualTreeHelper.GetDpi(_box).PixelsPerDip)
            {
                MaxTextWidth = Math.Max(1, _box.ActualWidth - _box.Padding.Left - _box.Padding.Right - 8),
                MaxLineCount = 1,
                Trimming = TextTrimming.CharacterEllipsis,
            };
            dc.DrawText(formatted, new Point(
                _box.BorderThickness.Left + _box.Padding.Left + 3,
                _box.BorderThickness.Top + _box.Padding.Top + 1));
        }
    }
}
