using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace QuavaLia.App.Overlays;

/// <summary>
/// Base for the small notice popups: a card of lines and buttons in a non-activating overlay that takes clicks,
/// hidden again after a while or when one of its buttons is used.
/// </summary>
public abstract class PopupCard : OverlayWindow
{
    private readonly DispatcherTimer _hideTimer = new();
    private readonly Border _card;

    protected PopupCard()
    {
        _card = new Border
        {
            Child = Body,
            Margin = new Thickness(8),
            Padding = new Thickness(16, 14, 16, 14),
            CornerRadius = new CornerRadius(12),
            BorderThickness = new Thickness(1),
        };
        _card.SetResourceReference(Border.BackgroundProperty, "PaperBrush");
        _card.SetResourceReference(Border.BorderBrushProperty, "HairlineBrush");
        Content = _card;
        _hideTimer.Tick += (_, _) => HideCard();
    }

    protected StackPanel Body { get; } = new();

    /// <summary>Sizes the window to the card at <paramref name="width"/> dips, places it <paramref name="inset"/> dips
    /// in from the anchored edges (for the bottom anchor: its lower edge that far above the work area's bottom) and
    /// starts the hide timer.</summary>
    protected void Present(OverlayAnchor anchor, double inset, double width, TimeSpan showFor)
    {
        _card.Measure(new Size(width, double.PositiveInfinity));
        double height = _card.DesiredSize.Height;
        PlaceAndShow(anchor, anchor == OverlayAnchor.AboveWorkAreaBottom ? inset + height / 2 : inset, width, height);
        SetClickThrough(false);
        _hideTimer.Stop();
        _hideTimer.Interval = showFor;
        _hideTimer.Start();
    }

    protected void HideCard()
    {
        _hideTimer.Stop();
        Hide();
    }

    protected static TextBlock Line(string text, string brushKey, double size = 13, bool bold = false)
    {
        var t = new TextBlock
        {
            Text = text,
            FontSize = size,
            FontWeight = bold ? FontWeights.SemiBold : FontWeights.Normal,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 6),
        };
        t.SetResourceReference(TextBlock.ForegroundProperty, brushKey);
        return t;
    }

    protected static StackPanel Buttons(params (string Label, Action OnClick)[] actions)
    {
        var row = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 6, 0, 0),
        };
        foreach (var (label, onClick) in actions)
        {
            var b = new Button { Content = label, Padding = new Thickness(10, 3, 10, 3), Margin = new Thickness(8, 0, 0, 0) };
            b.Click += (_, _) => onClick();
            row.Children.Add(b);
        }
        return row;
    }
}
