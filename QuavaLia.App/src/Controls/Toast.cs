using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using QuavaLia.App.Theme;

namespace QuavaLia.App.Controls;

/// <summary>A transient pill: <see cref="Show"/> fades the text in and hides it again after two seconds.
/// Never takes the mouse.</summary>
public sealed class Toast : Border
{
    private readonly TextBlock _text = new() { TextWrapping = TextWrapping.Wrap, FontSize = 13 };
    private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromSeconds(2) };

    public Toast()
    {
        IsHitTestVisible = false;
        Opacity = 0;
        HorizontalAlignment = HorizontalAlignment.Center;
        Margin = new Thickness(16);
        Padding = new Thickness(14, 8, 14, 8);
        CornerRadius = new CornerRadius(16);
        SetResourceReference(BackgroundProperty, "InkBrush");
        _text.SetResourceReference(TextBlock.ForegroundProperty, "PaperBrush");
        Child = _text;
        _timer.Tick += (_, _) =>
        {
            _timer.Stop();
            Motion.Animate(this, OpacityProperty, 0, Motion.Popover);
        };
    }

    public void Show(string text)
    {
        _text.Text = text;
        Motion.Animate(this, OpacityProperty, 1, Motion.Hover);
        _timer.Stop();
        _timer.Start();
    }
}
