using System.Windows;
using System.Windows.Controls;
using QuavaLia.Core.Localization;

namespace QuavaLia.App.Overlays;

/// <summary>Shown after a too-short press: reminds which keys to hold.</summary>
public sealed class HotkeyHintPopup : PopupCard
{
    public void Show(IReadOnlyList<string> hotkeyParts)
    {
        var line = new WrapPanel { Margin = new Thickness(0, 0, 0, 6) };
        line.Children.Add(Line(L.HotkeyHintPrefix, "PrimaryTextBrush"));
        foreach (var part in hotkeyParts)
        {
            var chip = new Border
            {
                Child = Line(part, "PrimaryTextBrush", 12, bold: true),
                Padding = new Thickness(6, 6, 6, 0),
                Margin = new Thickness(4, 0, 4, 6),
                CornerRadius = new CornerRadius(4),
                BorderThickness = new Thickness(1),
            };
            chip.SetResourceReference(Border.BorderBrushProperty, "HairlineBrush");
            line.Children.Add(chip);
        }
        line.Children.Add(Line(L.HotkeyHintSuffix, "PrimaryTextBrush"));

        Body.Children.Clear();
        Body.Children.Add(line);
        Body.Children.Add(Buttons((L.HotkeyHintAck, HideCard)));
        Present(OverlayAnchor.AboveWorkAreaBottom, 60, 360, TimeSpan.FromSeconds(6));
    }
}
