/*
 * Draws a horizontal row of thin rounded dark bars whose heights cycle through a fixed pattern
 * multiplied by Scale, building the bars once Count and Scale are set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace QuavaLia.App.Windows;

public sealed class HeroWave : StackPanel
{
    private static readonly double[] Pattern =
        [10, 18, 30, 24, 38, 20, 14, 28, 42, 32, 18, 12];

    private static readonly Brush Ink = Freeze(new SolidColorBrush(Color.FromRgb(0x17, 0x17, 0x1A)));

    public int Count { get; set; } = 21;
    public double Scale { get; set; } = 1.0;

    public HeroWave()
    {
        Orientation = Orientation.Horizontal;
        // Bars are built on Initialized rather than in the constructor, so Count and Scale values
        // set from XAML attributes are already applied.
        Initialized += (_, _) =>
        {
            for (var i = 0; i < Count; i++)
            {
                // Heights wrap through the twelve-entry Pattern: with Count 21, bar 12 reuses 10
                // and bar 20 uses 42; only the first bar has no left gap.
                Children.Add(new Border
                {
                    Width = 3.5,
                    Height = Pattern[i % Pattern.Length] * Scale,
                    CornerRadius = new CornerRadius(1.75),
                    Margin = new Thickness(i == 0 ? 0 : 3, 0, 0, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                    Background = Ink,
                    Opacity = 0.85,
                });
            }
        };
    }

    /// <summary>
    /// A frozen brush can be shared by every bar and across threads without change tracking.
    /// </summary>
    private static Brush Freeze(Brush b)
    {
        b.Freeze();
        return b;
    }
}
