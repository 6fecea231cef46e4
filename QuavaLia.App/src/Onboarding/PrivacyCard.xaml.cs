using System.Windows.Controls;

namespace QuavaLia.App.Onboarding;

/// <summary>Brand-pane card shown beside the permissions step.</summary>
public partial class PrivacyCard : UserControl
{
    public PrivacyCard()
    {
        InitializeComponent();
    }
}
