using System.Windows;
using Serilog;
using QuavaLia.Core.Account;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Storage;
using QuavaLia.Core.Dictation;

namespace QuavaLia.App.Onboarding;

/// <summary>
/// Dependencies for Onboarding's interactive demo, each typed as its public type from
/// QuavaLia.Core, plus the app-supplied delegates the demo needs.
/// </summary>
public sealed class OnboardingDependencies
{
    public required AccountStore Account { get; init; }
    public required Preferences Preferences { get; init; }
    public required IKeyboardSource Keyboard { get; init; }
    public required OnboardingDemo Demo { get; init; }
    public required IStartupRegistration Startup { get; init; }
    public required IShell Shell { get; init; }
    /// <summary>Whether microphone capture is currently allowed.</summary>
    public required Func<bool> IsMicrophoneAllowed { get; init; }
    /// <summary>Arms or disarms the app's hotkey capture state for a capture the demo owns.</summary>
    public required Action<bool> SetHotkeyCaptureActive { get; init; }
    /// <summary>Device-wide shared referral-code store.</summary>
    public required ReferralStore Referral { get; init; }
}
