using System.Windows.Controls;

namespace QuavaLia.App.Onboarding;

/// <summary>Brand-pane hero shown beside the sign-up step.</summary>
public partial class SignUpHero : UserControl
{
    public SignUpHero()
    {
        InitializeComponent();
    }
}
