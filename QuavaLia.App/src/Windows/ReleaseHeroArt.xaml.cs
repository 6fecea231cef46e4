/*
 * Shows one of several illustration panels, chosen by the Hero dependency property, and collapses
 * the rest. The constructor maps each ReleaseHero value to its named XAML element, builds the
 * heat-strip and sidebar decorations in code, then calls Refresh. Each later change to Hero calls
 * Refresh again through the property callback. Refresh also rewrites two localized labels, so
 * calling it again updates their text.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using QuavaLia.App.Prefs;
using QuavaLia.Core.Localization;
using QuavaLia.Core.ReleaseNotes;

namespace QuavaLia.App.Windows;

public partial class ReleaseHeroArt : UserControl
{
    /// <summary>
    /// The default is Pipeline, so a fresh control shows the pipeline panel until Hero is set.
    /// </summary>
    public static readonly DependencyProperty HeroProperty = DependencyProperty.Register(
        nameof(Hero), typeof(ReleaseHero), typeof(ReleaseHeroArt),
        new PropertyMetadata(ReleaseHero.Pipeline, (d, _) => ((ReleaseHeroArt)d).Refresh()));

    public ReleaseHero Hero
    {
        get => (ReleaseHero)GetValue(HeroProperty);
        set => SetValue(HeroProperty, value);
    }

    private readonly Dictionary<ReleaseHero, FrameworkElement> _arts;

    public ReleaseHeroArt()
    {
        InitializeComponent();
        // Each ReleaseHero value maps to its panel. A Hero value missing from this map leaves
        // every panel collapsed.
        _arts = new Dictionary<ReleaseHero, FrameworkElement>
        {
            [ReleaseHero.Membership] = MembershipArt,
            [ReleaseHero.Waveform] = WaveformArt,
            [ReleaseHero.Pipeline] = PipelineArt,
            [ReleaseHero.Login] = LoginArt,
            [ReleaseHero.DualHotkey] = DualHotkeyArt,
            [ReleaseHero.HomeOverview] = HomeOverviewArt,
            [ReleaseHero.Recovery] = RecoveryArt,
            [ReleaseHero.CrossDevice] = CrossDeviceArt,
            [ReleaseHero.Tiers] = TiersArt,
            [ReleaseHero.Streaming] = StreamingArt,
            [ReleaseHero.Sidebar] = SidebarArt,
            [ReleaseHero.Toggle] = ToggleArt,
            [ReleaseHero.Installer] = InstallerArt,
        };
        BuildHeatStrip();
        BuildSidebarRows();
        Refresh();
    }

    public void Refresh()
    {
        // Returns until the constructor has built the map. The constructor's own Refresh call then
        // applies the current Hero.
        if (_arts is null)
            return;
        foreach (var (hero, art) in _arts)
            art.Visibility = hero == Hero ? Visibility.Visible : Visibility.Collapsed;
        MembershipArt.StatusLabel = L.AccountWalletActivated;
        // The title string holds line breaks. English joins the lines with a space and other
        // languages join them directly, so "A\nB" becomes "A B" in English and "AB" otherwise.
        DualHotkeyTagline.Text = L.HomeHeroTitleWin.Replace("\n", Strings.Language == UiLanguage.En ? " " : "");
    }

    /// <summary>
    /// Looked up on every access, so each use resolves the resource from the control's current
    /// resource scope.
    /// </summary>
    private Brush Ink => (Brush)FindResource("HeroInk");

    private static readonly double[] HeatLevels =
        [0.08, 0.30, 0.08, 0.60, 0.90, 0.30, 0.08, 0.50, 1.0, 0.30, 0.08, 0.60, 0.30, 0.90];

    /// <summary>
    /// Adds 3 rows of 14 cells to HeatStrip. Each cell's opacity comes from index (col*3 + row*5)
    /// mod 14. Row 0, col 1 gives index 3 and opacity 0.60; row 1, col 0 gives index 5 and opacity
    /// 0.30. A gap of 3 follows every cell except after the last column and the last row.
    /// </summary>
    private void BuildHeatStrip()
    {
        for (var row = 0; row < 3; row++)
        {
            for (var col = 0; col < 14; col++)
            {
                HeatStrip.Children.Add(new Border
                {
                    Width = 15,
                    Height = 9,
                    Margin = new Thickness(0, 0, col < 13 ? 3 : 0, row < 2 ? 3 : 0),
                    CornerRadius = new CornerRadius(2),
                    Background = Ink,
                    Opacity = HeatLevels[(col * 3 + row * 5) % HeatLevels.Length]
                });
            }
        }
    }

    /// <summary>
    /// Builds five placeholder rows. Only the first is active: it has the muted background, a wider
    /// bar (60 against 48) and higher opacities. Every row after the first gets a top gap of 10.
    /// </summary>
    private void BuildSidebarRows()
    {
        for (var i = 0; i < 5; i++)
        {
            var active = i == 0;
            var row = new Border
            {
                Height = 26,
                Padding = new Thickness(8, 0, 8, 0),
                Margin = new Thickness(0, i == 0 ? 0 : 10, 0, 0),
                CornerRadius = new CornerRadius(7),
                Background = active ? (Brush)FindResource("HeroMuted") : Brushes.Transparent,
                Child = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    VerticalAlignment = VerticalAlignment.Center,
                    Children =
                    {
                        new Border
                        {
                            Width = 12,
                            Height = 12,
                            CornerRadius = new CornerRadius(3),
                            Background = Ink,
                            Opacity = active ? 0.85 : 0.35,
                            VerticalAlignment = VerticalAlignment.Center
                        },
                        new Border
                        {
                            Width = active ? 60 : 48,
                            Height = 6,
                            CornerRadius = new CornerRadius(3),
                            Background = Ink,
                            Opacity = active ? 0.75 : 0.25,
                            Margin = new Thickness(8, 0, 0, 0),
                            VerticalAlignment = VerticalAlignment.Center
                        }
                    }
                }
            };
            SidebarRows.Children.Add(row);
        }
    }
}
