using QuavaLia.Core.Localization;

namespace QuavaLia.App.Overlays;

/// <summary>The "last transcript" banner shown when the text could not be typed into the app: a button copies it.</summary>
public sealed class CopyLastPopup : PopupCard
{
    private readonly Action<string> _copy;

    public CopyLastPopup(Action<string> copy)
    {
        _copy = copy;
    }

    public void Show(string text)
    {
        Body.Children.Clear();
        Body.Children.Add(Line(L.CopyLastTitle, "PrimaryTextBrush", 14, bold: true));
        Body.Children.Add(Line(L.CopyLastHint, "SecondaryTextBrush"));
        Body.Children.Add(Buttons((L.CopyLastButton, () =>
        {
            _copy(text);
            HideCard();
        })));
        Present(OverlayAnchor.AboveWorkAreaBottom, 60, 360, TimeSpan.FromSeconds(8));
    }
}
