using System.Windows.Controls;

namespace QuavaLia.App.Prefs;

/// <summary>偏好设置 → 账号与设备, bound to <see cref="AccountPaneViewModel"/>.</summary>
public partial class AccountPane : UserControl
{
    public AccountPane(AccountPaneViewModel vm)
    {
        InitializeComponent();
        DataContext = vm;
    }
}
