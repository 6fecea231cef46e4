using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Localization;

namespace QuavaLia.App.Overlays;

/// <summary>"File received" notice: the file is already saved; offers to open it or show it in its folder.</summary>
public sealed class FileReceivedPopup : PopupCard
{
    private readonly IShell _shell;

    public FileReceivedPopup(IShell shell)
    {
        _shell = shell;
    }

    public void Show(string filePath, string fromDeviceName, int totalCount)
    {
        var name = Line("", "SecondaryTextBrush");
        name.TextWrapping = System.Windows.TextWrapping.NoWrap;
        MiddleTrimText.SetText(name, System.IO.Path.GetFileName(filePath));

        Body.Children.Clear();
        Body.Children.Add(Line(L.TransferReceivedTitle(fromDeviceName), "PrimaryTextBrush", 14, bold: true));
        Body.Children.Add(name);
        if (totalCount > 1)
            Body.Children.Add(Line(L.TransferMoreFiles(totalCount), "TertiaryTextBrush", 12));
        Body.Children.Add(Buttons(
            (L.TransferOpen, () => { _shell.OpenFile(filePath); HideCard(); }),
            (L.TransferShowInFinder, () => { _shell.RevealInExplorer(filePath); HideCard(); }),
            (L.TransferClose, HideCard)));
        Present(OverlayAnchor.TopRight, 16, 340, TimeSpan.FromSeconds(8));
    }
}
