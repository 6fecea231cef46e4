/*
 * Mirrors the onboarding view model's hotkey state on screen: the green dot fades with
 * TriggeredRecently, and the recording dot and keyboard icon swap with IsRecordingHotkey. Each new
 * data context is subscribed to and synced at once, and later changes sync with animation.
 */
using System.Windows;
using System.Windows.Controls;
using QuavaLia.App.Theme;

namespace QuavaLia.App.Onboarding;

public partial class HotkeyStep : UserControl
{
    public HotkeyStep()
    {
        InitializeComponent();
        DataContextChanged += (_, e) =>
        {
            if (e.OldValue is OnboardingViewModel oldVm)
            {
                // Unsubscribing keeps a replaced view model from still driving this control.
                oldVm.PropertyChanged -= OnVmChanged;
            }
            if (e.NewValue is OnboardingViewModel vm)
            {
                vm.PropertyChanged += OnVmChanged;
                Sync(vm, animate: false);
            }
        };
    }

    private void OnVmChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // An empty property name means all properties may have changed, so it also triggers a
        // sync.
        if (sender is OnboardingViewModel vm
            && (e.PropertyName == nameof(OnboardingViewModel.TriggeredRecently)
                || e.PropertyName == nameof(OnboardingViewModel.IsRecordingHotkey)
                || e.PropertyName == string.Empty))
        {
            Sync(vm, animate: true);
        }
    }

    private void Sync(OnboardingViewModel vm, bool animate)
    {
        Motion.Animate(
            GreenDot,
            OpacityProperty,
            vm.TriggeredRecently ? 1.0 : 0.0,
            animate ? Motion.Micro : 0);
        RecordingDot.Visibility = vm.IsRecordingHotkey ? Visibility.Visible : Visibility.Collapsed;
        KeyboardIcon.Visibility = vm.IsRecordingHotkey ? Visibility.Collapsed : Visibility.Visible;
    }
}
