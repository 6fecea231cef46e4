/*
 * Creates the control by loading its markup in the constructor.
 */
using System.Windows.Controls;

namespace QuavaLia.App.Onboarding;

public partial class HotkeyHero : UserControl
{
    public HotkeyHero()
    {
        InitializeComponent();
    }
}
