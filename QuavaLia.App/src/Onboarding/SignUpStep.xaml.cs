/*
 * Lets the view model ask for focus on the code input: it subscribes to CodeFocusRequested on each
 * new DataContext and releases the old one.
 */
using System.Windows;
using System.Windows.Controls;

namespace QuavaLia.App.Onboarding;

/// <summary>Step 1 — sign-up page with the six-digit code input.</summary>
public partial class SignUpStep : UserControl
{
    public SignUpStep()
    {
        InitializeComponent();
        DataContextChanged += (_, e) =>
        {
            if (e.OldValue is OnboardingViewModel oldVm)
            {
                oldVm.CodeFocusRequested -= FocusOtp;
            }
            if (e.NewValue is OnboardingViewModel newVm)
            {
                newVm.CodeFocusRequested += FocusOtp;
            }
        };
    }

    private void FocusOtp()
    {
        // Queued at Loaded priority, so focus is set after pending layout and loading work, when
        // the input can take it.
        Dispatcher.BeginInvoke(Otp.FocusInput, System.Windows.Threading.DispatcherPriority.Loaded);
    }
}
