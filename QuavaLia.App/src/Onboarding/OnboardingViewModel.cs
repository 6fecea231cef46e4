using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QuavaLia.App.Prefs;
using QuavaLia.Core.Account;
using QuavaLia.Core.Dictation;
using QuavaLia.Core.Hotkey;
using QuavaLia.Core.Localization;
using QuavaLia.Core.Net;

namespace QuavaLia.App.Onboarding;

/// <summary>
/// The four-step first-use guide wired to real services. Invite note / error copy shares its source with
/// the Prefs Account tab.
/// </summary>
public sealed partial class OnboardingViewModel : ObservableObject
{
    public const int StepCount = 4;

    private readonly OnboardingDependencies _deps;
    private readonly DispatcherTimer _ticker = new()
    {
        // Drives the two countdowns, so it must be lively — but it is started only while the window is
        // visible, so a hidden guide spends no wakeups.
        Interval = TimeSpan.FromSeconds(1),
    };
    private readonly Dispatcher _dispatcher;
    public event Action? FinishRequested;

    public OnboardingViewModel(OnboardingDependencies deps)
    {
        _deps = deps;
        _dispatcher = Dispatcher.CurrentDispatcher;
        Invite = new InviteCodeInput(deps.Referral);
        _ticker.Tick += (_, _) => Tick();
        _deps.Account.PropertyChanged += OnAccountChanged;
        _deps.Preferences.PropertyChanged += OnPreferencesChanged;
        // The watchdog/pipeline fire off the main thread → marshal before touching observable state.
        _deps.Demo.Changed += () => _dispatcher.BeginInvoke(RefreshDemo);
        Strings.LanguageChanged += () => _dispatcher.BeginInvoke(() =>
        {
            OnPropertyChanged(string.Empty);
            Invite.RefreshTexts();
            RefreshDemo();
        });
    }

    // ---- step engine -------------------------------------------------------------------------------

    /// <summary>Changing the step re-syncs every observer, so leaving the shortcut page stops listening.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsBlockedOnSignUp), nameof(CanGoBack), nameof(CtaText))]
    private int _step;

    /// <summary>The hosting window's Visibility — owned by the VM; changing it re-syncs activity.</summary>
    [ObservableProperty] private bool _isWindowVisible;

    public bool IsBlockedOnSignUp => Step == 0 && !_deps.Account.IsSignedIn;
    public bool CanGoBack => Step > 0;
    public string CtaText => Step == StepCount - 1 ? L.OnbFinish : L.OnbContinue;

    partial void OnStepChanged(int oldValue, int newValue) => SyncActivity();

    partial void OnIsWindowVisibleChanged(bool value) => SyncActivity();

    [RelayCommand]
    private void Advance()
    {
        if (IsBlockedOnSignUp) return; // already gated; keep the explicit guard for a programmatic caller
        if (Step < StepCount - 1) Step++;
        // On the last step the button becomes "Start using": Finish saves and closes in one go.
        else Finish();
    }

    [RelayCommand]
    private void Back()
    {
        if (Step > 0) Step--;
    }

    [RelayCommand]
    private void Finish()
    {
        _deps.Preferences.DidCompleteOnboarding = true;
        FinishRequested?.Invoke();
    }

    /// <summary>The step reaction: the demo dictates only on step 4; the keyboard
    /// watch runs (and the key is intercepted) only on step 3 — a capture always stops on leaving it.</summary>
    private void SyncActivity()
    {
        var visible = IsWindowVisible;
        if (visible) _ticker.Start(); else _ticker.Stop();
        SetKeyboardListening(visible && Step == 2);
        if (!visible || Step != 2)
        {
            if (IsRecordingHotkey) StopHotkeyCapture();
        }
        var onDemo = visible && Step == 3;
        if (onDemo && !_deps.Demo.Active)
        {
            _deps.Demo.Reset();
            _deps.Demo.Active = true;
        }
        else if (!onDemo && _deps.Demo.Active)
        {
            _deps.Demo.Active = false;
        }
        if (visible && Step == 1) RefreshPermissions();
        RefreshDemo(); // re-asserting Active must not strand a frozen "result" view
    }

    /// <summary>Counts down the two timers and re-reads permissions on the permissions step.</summary>
    private void Tick()
    {
        if (ResendLeft > 0) ResendLeft--;
        if (ExpiryLeft > 0) ExpiryLeft--;
        if (Step == 1) RefreshPermissions(); // no OS events for mic revoke / login-item removal
    }

    private void OnAccountChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(AccountStore.IsSignedIn) or nameof(AccountStore.Email))
        {
            OnPropertyChanged(nameof(IsSignedIn));
            OnPropertyChanged(nameof(SignedInEmail));
            OnPropertyChanged(nameof(IsBlockedOnSignUp));
        }
    }

    /// <summary>A shortcut change can also happen from Preferences (or an in-window capture) while the
    /// guide — or only the shortcut step — is on screen.</summary>
    private void OnPreferencesChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(QuavaLia.Core.Storage.Preferences.HotkeyConfig)) return;
        _dispatcher.BeginInvoke(() =>
        {
            OnPropertyChanged(nameof(HotkeyName));
            OnPropertyChanged(nameof(HotkeyRecommend));
            OnPropertyChanged(nameof(DemoBlurb));
            RefreshDemo();
        });
    }

    // ---- step 1 · sign-up ---------------------------------------------------------------------------

    /// <summary>The invite code — the same observable the Prefs Account tab uses.</summary>
    public InviteCodeInput Invite { get; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasReferralNote))]
    private string _referralNote = "";

    public bool HasReferralNote => ReferralNote.Length > 0;

    public bool IsSignedIn => _deps.Account.IsSignedIn;
    public string SignedInEmail => _deps.Account.Email;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanSend))]
    private string _email = "";

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanVerify), nameof(VerifyOpacity))]
    private string _code = "";

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanSend), nameof(CanVerify), nameof(VerifyOpacity), nameof(NotBusy))]
    private bool _busy;
    [ObservableProperty] private string _errorText = "";
    [ObservableProperty, NotifyPropertyChangedFor(nameof(SendButtonText))]
    private bool _codeSent;
    /// <summary>60 → 0: countdown before “Resend” unlocks.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(SendButtonText), nameof(CanSend))]
    private int _resendLeft;
    /// <summary>600 → 0 → "expired; send a new one".</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ExpiryText), nameof(ExpiryActive))]
    private int _expiryLeft;

    private bool EmailLooksValid
    {
        get
        {
            var t = Email.Trim();
            var at = t.IndexOf('@');
            return at > 0 && t[(at + 1)..].Contains('.');
        }
    }

    public bool NotBusy => !Busy;
    public bool CanSend => !Busy && EmailLooksValid && ResendLeft == 0;
    public bool CanVerify => !Busy && Code.Trim().Length == 6;
    public double VerifyOpacity => CanVerify ? 1.0 : 0.4;
    public string SendButtonText => ResendLeft > 0 ? L.OnbSignUpResendIn(ResendLeft)
        : CodeSent ? L.OnbSignUpResend : L.OnbSignUpSendCode;
    public bool ExpiryActive => ExpiryLeft > 0;
    public string ExpiryText => ExpiryLeft > 0
        ? L.OnbSignUpCodeValidFor($"{ExpiryLeft / 60:00}:{ExpiryLeft % 60:00}")
        : L.OnbSignUpCodeExpired;

    /// <summary>Where focus goes after a send — the Window wires it to its code field.</summary>
    public event Action? CodeFocusRequested;

    [RelayCommand]
    private async Task SendCodeAsync()
    {
        if (!CanSend) return;
        Busy = true;
        ErrorText = "";
        try
        {
            await _deps.Account.SendLoginCodeAsync(Email.Trim());
            CodeSent = true;
            ResendLeft = 60;
            ExpiryLeft = 600;
            Code = "";
            CodeFocusRequested?.Invoke();
        }
        catch (Exception e) { ErrorText = Describe(e); }
        Busy = false;
    }

    [RelayCommand]
    private async Task VerifyAsync()
    {
        if (!CanVerify) return;
        Busy = true;
        ErrorText = "";
        try
        {
            var invite = Invite.Code;
            var bind = await _deps.Account.VerifyLoginCodeAsync(Email.Trim(), Code.Trim(), invite);
            ReferralNote = invite.Length > 0 && bind is not null ? ReferralStore.BindNote(bind) : "";
            // The session persists asynchronously → IsSignedIn flips → OnAccountChanged updates the guide.
            Invite.Reset();
            Code = "";
            CodeSent = false;
            ResendLeft = 0;
            ExpiryLeft = 0;
        }
        catch (Exception e) { ErrorText = Describe(e); }
        Busy = false;
    }

    private static string Describe(Exception e) => e is OpsException ops
        ? ops.ServerMessage ?? (ops.Kind == OpsErrorKind.BadResponse ? L.OpsErrorBadResponse : L.OpsErrorServer(ops.Status))
        : e.Message;

    // ---- step 2 · permissions -----------------------------------------------------------------------

    /// <summary>Cached at synchronization points — the mic query blocks briefly, never per binding read.</summary>
    [ObservableProperty] private bool _micGranted = true;

    [ObservableProperty] private bool _autostartEnabled;

    private void RefreshPermissions()
    {
        MicGranted = _deps.IsMicrophoneAllowed();
        AutostartEnabled = _deps.Startup.IsEnabled;
    }

    [RelayCommand]
    private void RequestMic()
    {
        if (!MicGranted) _deps.Shell.OpenMicrophonePrivacySettings();
        // (No in-app prompt exists — the data path opens the device per dictation.)
    }

    [RelayCommand]
    private void ToggleAutostart()
    {
        _deps.Startup.SetEnabled(!AutostartEnabled);
        AutostartEnabled = _deps.Startup.IsEnabled; // re-read — a blocked write must leave the toggle off
    }

    // ---- step 3 · try the shortcut (chosen the same way the Prefs shortcut tab chooses it) ----------

    private HotkeyCaptureSession? _capture;
    private bool _listening;
    private DispatcherTimer? _triggerTimer;

    public string HotkeyName => HotkeyDisplay.DisplayName(_deps.Preferences.HotkeyConfig);
    public string HotkeyRecommend => L.OnbHotkeyRecommend(HotkeyName);

    [ObservableProperty, NotifyPropertyChangedFor(nameof(ChangeButtonText))]
    private bool _isRecordingHotkey;

    public string ChangeButtonText => IsRecordingHotkey ? L.OnbHotkeyRecording : L.OnbHotkeyChange;

    [RelayCommand]
    private void ToggleHotkeyRecording()
    {
        if (IsRecordingHotkey) StopHotkeyCapture();
        else
        {
            _capture = new HotkeyCaptureSession();
            IsRecordingHotkey = true;
            _deps.SetHotkeyCaptureActive(true); // arms the keyboard-level hook
        }
    }

    private void StopHotkeyCapture()
    {
        _capture = null;
        IsRecordingHotkey = false;
        _deps.SetHotkeyCaptureActive(false);
    }

    private void SetKeyboardListening(bool on)
    {
        if (on == _listening) return;
        _listening = on;
        if (on) _deps.Keyboard.KeyEvent += OnKeyEvent;
        else _deps.Keyboard.KeyEvent -= OnKeyEvent;
    }

    /// <summary>The OS hook thread — never touch state here.</summary>
    private void OnKeyEvent(KeyEvent e) => _dispatcher.BeginInvoke(() => HandleKey(e));

    /// <summary>The guide borrows the keyboard watch while on its shortcut step.
    /// A full capture session owns the key — same single owner as the Prefs tab.</summary>
    private void HandleKey(KeyEvent e)
    {
        var active = _capture;
        if (active is not null)
        {
            if (active.Process(e) is { } captured)
            {
                // Only the chord changes here — the trigger mode keeps its current value.
                _deps.Preferences.HotkeyConfig = captured with { Trigger = _deps.Preferences.HotkeyConfig.Trigger };
                StopHotkeyCapture();
            }
            return;
        }
        if (e.IsDown && MatchesCurrentBinding(e.Vk)) FlashTriggered();
    }

    /// <summary>Usage mode counts the configured chord as "the shortcut works"; a modifier-only
    /// binding matches on any of its modifiers.</summary>
    private bool MatchesCurrentBinding(int vk)
    {
        var cfg = _deps.Preferences.HotkeyConfig;
        return cfg.IsModifierOnly
            ? (Vk.ToModifier(vk) & cfg.Modifiers) != 0
            : vk == cfg.Vk;
    }

    private void FlashTriggered()
    {
        TriggeredRecently = true;
        _triggerTimer ??= CreateTriggerTimer();
        _triggerTimer.Stop();
        _triggerTimer.Start();
    }

    private DispatcherTimer CreateTriggerTimer()
    {
        var t = new DispatcherTimer { Interval = TimeSpan.FromSeconds(0.6) };
        t.Tick += (_, _) => { t.Stop(); TriggeredRecently = false; };
        return t;
    }

    [ObservableProperty] private bool _triggeredRecently;

    // ---- step 4 · demo / sound check ----------------------------------------------------------------

    public string DemoBlurb => L.OnbDemoBlurb(HotkeyName);

    [ObservableProperty] private DemoStage _demoStage;
    public bool DemoBusy => DemoStage is DemoStage.Listening or DemoStage.Transcribing or DemoStage.Cleaning;

    partial void OnDemoStageChanged(DemoStage value) => OnPropertyChanged(nameof(DemoBusy));

    [ObservableProperty] private string _demoLabel = "";
    [ObservableProperty] private string _demoResult = "";
    [ObservableProperty] private string _demoError = "";

    [RelayCommand]
    private void DemoAgain()
    {
        _deps.Demo.Reset();
    }

    /// <summary>Marshal + project the demo's state into the observable texts.</summary>
    private void RefreshDemo()
    {
        var demo = _deps.Demo;
        DemoStage = demo.Stage;
        DemoLabel = demo.Stage switch
        {
            DemoStage.Idle => L.OnbDemoIdle(HotkeyName),
            DemoStage.Listening => L.StatusListening,
            DemoStage.Transcribing => L.StatusTranscribing,
            DemoStage.Cleaning => L.StatusCleaning,
            DemoStage.Done => L.OnbDemoDone,
            _ => L.OnbDemoErrorLabel,
        };
        // The result falls back to the raw text — it is never blank just because the cleanup
        // engine was not asked to run.
        DemoResult = demo.Cleaned.Length == 0 ? demo.Raw : demo.Cleaned;
        DemoError = demo.ErrorMessage;
    }
}
