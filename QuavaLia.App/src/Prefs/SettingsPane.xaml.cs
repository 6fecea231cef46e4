/*
 * Settings view whose bindings read from the view-model supplied through its constructor.
 */
using System.Windows;
using System.Windows.Controls;
namespace QuavaLia.App.Prefs;
public partial class SettingsPane : UserControl
{
    public SettingsPane(SettingsPaneViewModel vm)
    {
        InitializeComponent();
        DataContext = vm;
    }
}
