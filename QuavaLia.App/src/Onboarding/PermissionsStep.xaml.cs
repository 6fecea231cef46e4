/*
 * Code-behind for the permissions step; it only loads its markup.
 */
using System.Windows.Controls;

namespace QuavaLia.App.Onboarding;

/// <summary>Step 2 — the permissions page.</summary>
public partial class PermissionsStep : UserControl
{
    public PermissionsStep()
    {
        InitializeComponent();
    }
}
