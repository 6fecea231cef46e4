/*
 * Sets the update window's title, button captions and download hint from localized strings once
 * its elements exist. It also binds the background, foreground and close-button style to theme
 * resources, so they follow theme switches.
 */
using System.Windows;
using QuavaLia.Core.Localization;

namespace QuavaLia.App.Updates;

public partial class UpdateProgressWindow
{
    /// 视图里这几处文案是空的：元素建好（InitializeComponent 内）就填上，并跟随主题配色。
    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);
        Title = L.UpdateWindowTitle;
        SetResourceReference(BackgroundProperty, "PaperBrush");
        SetResourceReference(ForegroundProperty, "PrimaryTextBrush");
        CloseButton.Content = "✕";
        CloseButton.SetResourceReference(StyleProperty, "PlainButton");
        ActionButton.Content = L.UpdateRestartNow;
        CancelButton.Content = L.UpdateCancel;
        HintText.Text = L.UpdateDownloadHint;
    }
}
