using System.Windows.Controls;

namespace QuavaLia.App.Prefs;

/// <summary>偏好设置 → 关于 — the product info page, bound to <see cref="AboutPaneViewModel"/>.</summary>
public partial class AboutPane : UserControl
{
    /// <summary>The view-model owns the device-code copy feedback and every link and
    /// update-check command.</summary>
    public AboutPane(AboutPaneViewModel vm)
    {
        InitializeComponent();
        DataContext = vm;
    }
}
