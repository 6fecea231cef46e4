/*
 * Hosts the invite page and uses the view model passed to its constructor as the binding source.
 */
using System.Windows.Controls;
using QuavaLia.Core.Account;

namespace QuavaLia.App.Prefs;

/// <summary>邀请好友面板。</summary>
public partial class InvitePane : UserControl
{
    public InvitePane(InvitePaneViewModel vm)
    {
        InitializeComponent();
        DataContext = vm;
    }
}
