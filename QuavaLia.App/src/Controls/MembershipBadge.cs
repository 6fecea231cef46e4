using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using QuavaLia.App.Theme;
using QuavaLia.Core.Account;
using QuavaLia.Core.Localization;

namespace QuavaLia.App.Controls;

/// <summary>The tier chip beside the brand name, in <see cref="MembershipPalette"/>'s colours for the current
/// theme; Pro carries a sparkle. Hidden for <see cref="MembershipTier.Unknown"/>.</summary>
public sealed class MembershipBadge : Border
{
    public static readonly DependencyProperty TierProperty = DependencyProperty.Register(
        nameof(Tier), typeof(MembershipTier), typeof(MembershipBadge),
        new PropertyMetadata(MembershipTier.Unknown, (d, _) => ((MembershipBadge)d).Refresh()));

    private readonly QtIcon _sparkle = new() { Size = 11, Margin = new Thickness(0, 0, 3, 0) };
    private readonly TextBlock _label = new() { FontSize = 11, FontWeight = FontWeights.SemiBold };

    public MembershipBadge()
    {
        BorderThickness = new Thickness(1);
        CornerRadius = new CornerRadius(6);
        Padding = new Thickness(6, 1, 6, 1);
        VerticalAlignment = VerticalAlignment.Center;
        Child = new StackPanel { Orientation = Orientation.Horizontal, Children = { _sparkle, _label } };
        Loaded += (_, _) =>
        {
            ThemeManager.ThemeChanged += OnThemeChanged;
            Strings.LanguageChanged += OnLanguageChanged;
            Refresh();
        };
        Unloaded += (_, _) =>
        {
            ThemeManager.ThemeChanged -= OnThemeChanged;
            Strings.LanguageChanged -= OnLanguageChanged;
        };
        Refresh();
    }

    public MembershipTier Tier
    {
        get => (MembershipTier)GetValue(TierProperty);
        set => SetValue(TierProperty, value);
    }

    private void OnThemeChanged(bool dark) => Refresh();

    private void OnLanguageChanged() => Dispatcher.BeginInvoke(Refresh);

    private void Refresh()
    {
        var tier = Tier == MembershipTier.Unknown ? null : Tier.ToString().ToLowerInvariant();
        if (MembershipPalette.Resolve(tier, ThemeManager.IsDark) is not { } palette)
        {
            Visibility = Visibility.Collapsed;
            return;
        }
        Visibility = Visibility.Visible;
        _label.Text = palette.Label;
        _label.Foreground = Brush(palette.Foreground);
        Background = Brush(palette.Background);
        BorderBrush = Brush(palette.Border);
        _sparkle.Visibility = Tier == MembershipTier.Pro ? Visibility.Visible : Visibility.Collapsed;
        _sparkle.Glyph = TryFindResource("MembershipSparkleGeometry") as Geometry;
        _sparkle.Foreground = Brush(MembershipPalette.ProSparkleTint(ThemeManager.IsDark));
    }

    private static SolidColorBrush Brush(uint rgb) =>
        new(Color.FromRgb((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb));
}
