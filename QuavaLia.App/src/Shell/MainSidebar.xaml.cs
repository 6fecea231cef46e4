/*
 * Puts the localized app name into the sidebar brand row and caps its width at the row width minus
 * the logo area and badge, recomputed whenever either resizes.
 */
using System.Windows;
using System.Windows.Controls;
using QuavaLia.Core.Localization;

namespace QuavaLia.App.Shell;

public partial class MainSidebar : UserControl
{
    // Logo area (36 + 8).
    private const double LogoAndGaps = 44;

    public MainSidebar()
    {
        InitializeComponent();
        BrandNameBox.Child = new TextBlock { Text = L.AppDisplayName, FontSize = 17, FontWeight = FontWeights.SemiBold };

        // Refit whenever the row or the badge changes size.
        BrandRow.SizeChanged += (_, _) => FitBrandName();
        BrandBadge.SizeChanged += (_, _) => FitBrandName();
    }

    private void FitBrandName()
    {
        // A 200-wide row with a 40-wide badge gives 116; Math.Max keeps a too-narrow row from
        // producing a negative width.
        BrandNameBox.MaxWidth = Math.Max(
            0, BrandRow.ActualWidth - LogoAndGaps - BrandBadge.ActualWidth);
    }
}
