/*
 * Mirrors the onboarding view model's demo state onto the ready step: the blurb text, a stage icon
 * and its colour, a pulsing opacity while the demo is busy, and the result or error cards. It
 * subscribes to whichever view model becomes its DataContext and releases the old one. It re-syncs
 * whenever DemoStage, DemoBlurb or all properties change.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using QuavaLia.App.Controls;
using QuavaLia.App.Theme;
using QuavaLia.Core.Dictation;

namespace QuavaLia.App.Onboarding;

/// <summary>
/// Step 4 — the live first-run demo. Same bold-markdown blurb, same mini mic surface, same
/// pulsing microphone: the demo session draws through <see cref="DemoStage"/> exactly like
/// a real one.
/// </summary>
public partial class ReadyStep : UserControl
{
    public ReadyStep()
    {
        InitializeComponent();
        // Unsubscribing from the previous view model keeps a replaced one from still driving this
        // control.
        DataContextChanged += (_, e) =>
        {
            if (e.OldValue is OnboardingViewModel oldVm)
            {
                oldVm.PropertyChanged -= OnVmChanged;
            }
            if (e.NewValue is OnboardingViewModel vm)
            {
                vm.PropertyChanged += OnVmChanged;
                // Synced at once, so the view shows the state the view model already holds when it
                // arrives.
                Sync(vm);
            }
        };
    }

    private void OnVmChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (sender is OnboardingViewModel vm && e.PropertyName is nameof(OnboardingViewModel.DemoStage)
                or nameof(OnboardingViewModel.DemoBlurb) or "")
        {
            Sync(vm);
        }
    }

    private void Sync(OnboardingViewModel vm)
    {
        SetBlurb(vm.DemoBlurb);
        var stage = vm.DemoStage;

        // Stages without their own glyph, Error among them, fall back to the triangle icon.
        StageIcon.Glyph = (Geometry)FindResource(stage switch
        {
            DemoStage.Listening => "IconMic",
            DemoStage.Transcribing => "LocalIconWaveform",
            DemoStage.Cleaning => "IconSparkles",
            DemoStage.Done => "IconCheckmarkCircleFill",
            _ => "LocalIconTriangleFill",
        });
        StageIcon.SetResourceReference(QtIcon.ForegroundProperty, stage switch
        {
            DemoStage.Transcribing => "SystemRedBrush",
            DemoStage.Done => "SystemGreenBrush",
            DemoStage.Error => "LocalSystemOrangeBrush",
            _ => "LocalAccentBlueBrush",
        });
        // Busy stages pulse the icon's opacity between 1 and 0.35 every 0.6 seconds, reversing
        // endlessly; reduced motion skips the pulse.
        if (vm.DemoBusy && !Motion.ReduceMotion)
        {
            StageIcon.BeginAnimation(OpacityProperty, new DoubleAnimation(1, 0.35, TimeSpan.FromSeconds(0.6))
            {
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever,
                EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut },
            });
        }
        else
        {
            // Passing null removes the pulse, so the icon returns to its base opacity.
            StageIcon.BeginAnimation(OpacityProperty, null);
        }

        ResultCard.Visibility = stage == DemoStage.Done ? Visibility.Visible : Visibility.Collapsed;
        ErrorCard.Visibility = stage == DemoStage.Error ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>Render **bold** spans as Run bolds — no markdown engine, just literal spans.</summary>
    private void SetBlurb(string text)
    {
        Blurb.Inlines.Clear();
        // Odd indexes lie between a pair of ** markers: "Say **hi** now" splits into "Say ", "hi"
        // and " now", so "hi" is bold.
        var parts = text.Split("**", StringSplitOptions.None);
        for (var i = 0; i < parts.Length; i++)
        {
            // Empty pieces, from text that starts with ** or from adjacent markers, are skipped
            // but still counted, so the bold parity is unchanged.
            if (parts[i].Length == 0)
            {
                continue;
            }
            Blurb.Inlines.Add(i % 2 == 1 ? new Bold(new Run(parts[i])) : new Run(parts[i]));
        }
    }
}
