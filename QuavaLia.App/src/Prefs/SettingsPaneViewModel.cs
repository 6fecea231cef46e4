/*
 * Backs the settings pane by exposing persisted preferences as bindable properties and running the
 * hotkey recorder. ToggleCapture starts a HotkeyCaptureSession and subscribes to keyboard events.
 * HandleKey feeds each event to that session until it yields a hotkey. The hotkey is then either
 * stored in its slot or, on a clash with another slot, flagged for three seconds through
 * ConflictSlot. The hotkey chip properties are computed from preferences plus RecordingSlot and
 * ConflictSlot, so they are re-raised whenever any of those change. Dispose removes the preference
 * and language handlers and ends any pending capture or conflict.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Diagnostics;
using QuavaLia.Core.Hotkey;
using QuavaLia.Core.Localization;
using QuavaLia.Core.Storage;

namespace QuavaLia.App.Prefs;

public sealed partial class SettingsPaneViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// How long a conflicting slot stays marked before ShowConflict clears it on its own.
    /// </summary>
    private static readonly TimeSpan ConflictDwell = TimeSpan.FromSeconds(3);
    private readonly Preferences _prefs;
    private readonly IKeyboardSource _keyboard;
    private readonly IStartupRegistration _startup;
    private readonly Action<bool> _setCapturing;
    /// <summary>
    /// Captured in the constructor, so the view model must be built on the UI thread. When it is
    /// null, key events and language changes are handled on whatever thread raises them.
    /// </summary>
    private readonly SynchronizationContext? _sync;
    /// <summary>
    /// Read once, so the mic option list never picks up devices added later.
    /// </summary>
    private readonly IReadOnlyList<MicDevice> _micDevices;

    /// <summary>
    /// Non-null only while a capture is in progress. CancelCapture treats it as the sign that the
    /// keyboard handler is still attached.
    /// </summary>
    private HotkeyCaptureSession? _session;
    /// <summary>
    /// Lets a newer conflict, or CancelConflict, stop an earlier pending auto-clear.
    /// </summary>
    private CancellationTokenSource? _conflictClear;

    [ObservableProperty] private HotkeySlot? _recordingSlot;
    [ObservableProperty] private HotkeySlot? _conflictSlot;

    /// <summary>
    /// Every chip state depends on these two slots, so all derived chip properties are re-raised.
    /// </summary>
    partial void OnRecordingSlotChanged(HotkeySlot? value) => NotifyChips();

    partial void OnConflictSlotChanged(HotkeySlot? value) => NotifyChips();

    public SettingsPaneViewModel(Preferences prefs, IKeyboardSource keyboard, IAudioCapture audio,
        IStartupRegistration startup, Action<bool> setHotkeyCapturing)
    {
        _prefs = prefs;
        _keyboard = keyboard;
        _startup = startup;
        _setCapturing = setHotkeyCapturing;
        _sync = SynchronizationContext.Current;
        _micDevices = audio.ListDevices();

        BuildOptions();
        // Both handlers are removed again in Dispose.
        _prefs.PropertyChanged += OnPrefsChanged;
        Strings.LanguageChanged += OnLanguageChanged;
    }

    [ObservableProperty] private IReadOnlyList<PrefsOption<UiLanguage>> _uiLanguageOptions = [];
    [ObservableProperty] private IReadOnlyList<PrefsOption<TranslationTarget>> _translateTargetOptions = [];
    [ObservableProperty] private IReadOnlyList<PrefsOption<string>> _micOptions = [];
    [ObservableProperty] private IReadOnlyList<PrefsOption<AppearanceMode>> _appearanceOptions = [];

    public HotkeyChipState Primary => ChipState(HotkeySlot.Primary);
    public HotkeyChipState PrimaryAlt => ChipState(HotkeySlot.PrimaryAlt);
    public HotkeyChipState Translate => ChipState(HotkeySlot.Translate);
    public HotkeyChipState TranslateAlt => ChipState(HotkeySlot.TranslateAlt);

    public bool CanAddPrimaryAlt => CanAdd(HotkeySlot.Primary, HotkeySlot.PrimaryAlt);
    public bool CanAddTranslateAlt => CanAdd(HotkeySlot.Translate, HotkeySlot.TranslateAlt);

    /// <summary>
    /// Role() folds an alt slot into its main role, so a clash on PrimaryAlt also sets
    /// PrimaryConflict.
    /// </summary>
    public bool PrimaryConflict => ConflictSlot is {} s && s.Role() == HotkeyRole.Primary;
    public bool TranslateConflict => ConflictSlot is {} s && s.Role() == HotkeyRole.Translate;

    public bool HoldToTalk
    {
        // Only the trigger stored in HotkeyConfig is read.
        get => _prefs.HotkeyConfig.Trigger == HotkeyTrigger.Hold;
        set
        {
            var trigger = value ? HotkeyTrigger.Hold : HotkeyTrigger.Toggle;
            // Rewrites the trigger on every configured slot and leaves unset slots null. No change
            // is raised here; HoldToTalk is re-raised from OnPrefsChanged when a hotkey preference
            // changes.
            foreach (var slot in HotkeySlots.All)
            {
                if (_prefs.GetHotkey(slot) is { } c)
                    _prefs.SetHotkey(slot, c with { Trigger = trigger });
            }
        }
    }

    [RelayCommand]
    private void ToggleCapture(HotkeySlot slot)
    {
        // Read before CancelCapture, which resets RecordingSlot. Pressing the recording chip again
        // just stops; pressing another chip switches the recording to that slot.
        var wasRecording = RecordingSlot == slot;
        CancelCapture();
        if (wasRecording) return;

        CancelConflict();
        RecordingSlot = slot;
        _session = new HotkeyCaptureSession();
        _keyboard.KeyEvent += OnKeyEvent;
        _setCapturing(true);
    }

    [RelayCommand]
    private void ClearHotkey(HotkeySlot slot)
    {
        if (slot == HotkeySlot.Primary) return; // the primary hotkey is required
        // Removing the translation main promotes the alt into its place.
        if (slot == HotkeySlot.Translate && _prefs.HotkeyConfigTranslateAlt is { } alt)
        {
            // Example: Translate=A and TranslateAlt=B becomes Translate=B and TranslateAlt unset.
            _prefs.HotkeyConfigTranslateAlt = null;
            _prefs.HotkeyConfigTranslate = alt;
            return;
        }
        // Clears the slot. Clearing Translate when it has no alt leaves no translation hotkey.
        _prefs.SetHotkey(slot, null);
    }

    public UiLanguage UiLanguage
    {
        get => _prefs.UiLanguage;
        // Changes both the stored preference and the active string language.
        set { _prefs.UiLanguage = value; Strings.Language = value; }
    }

    public TranslationTarget TranslateTarget
    {
        get => _prefs.TranslateTarget;
        set => _prefs.TranslateTarget = value;
    }

    public string MicDeviceId
    {
        get => _prefs.MicDeviceId;
        // Null is ignored so that a binding pushing null cannot erase the choice. An empty id
        // selects the automatic entry built in BuildOptions.
        set { if (value is not null) _prefs.MicDeviceId = value; }
    }

    public bool InteractionSounds
    {
        get => _prefs.InteractionSounds;
        set => _prefs.InteractionSounds = value;
    }

    public bool MuteWhileDictating
    {
        get => _prefs.MuteWhileDictating;
        set => _prefs.MuteWhileDictating = value;
    }

    public AppearanceMode Appearance
    {
        get => _prefs.AppearanceMode;
        set
        {
            _prefs.AppearanceMode = value;
            // Any value other than Dark or System is applied as the Light theme.
            Theme.ThemeManager.Apply(value switch
            {
                AppearanceMode.Dark => Theme.AppearanceMode.Dark,
                AppearanceMode.System => Theme.AppearanceMode.System,
                _ => Theme.AppearanceMode.Light,
            });
        }
    }

    public bool LaunchAtLogin
    {
        get => _startup.IsEnabled;
        set
        {
            // Skips the registration call when nothing would change.
            if (value == _startup.IsEnabled) return;
            try { _startup.SetEnabled(value); }
            catch (Exception ex) when (ex is System.IO.IOException or UnauthorizedAccessException or System.Security.SecurityException)
            {
                AppLog.App.Warning("launch-at-login toggle failed {Error}", ex.GetType().Name);
            }
            // Raised even after a failure, so a bound toggle rereads IsEnabled and snaps back.
            // Exceptions other than the three caught types propagate.
            OnPropertyChanged(nameof(LaunchAtLogin)); // re-read the true state
        }
    }

    public bool ShowInTaskbar
    {
        get => _prefs.ShowInTaskbar;
        set => _prefs.ShowInTaskbar = value;
    }

    public void Dispose()
    {
        CancelCapture();
        CancelConflict();
        _prefs.PropertyChanged -= OnPrefsChanged;
        Strings.LanguageChanged -= OnLanguageChanged;
    }

    private HotkeyChipState ChipState(HotkeySlot slot)
    {
        var config = _prefs.GetHotkey(slot);
        var recording = RecordingSlot == slot;
        // The recording text wins over the unset text, which wins over the hotkey name.
        var display = recording ? L.RecorderRecording
            : config is null ? L.RecorderUnset
            : HotkeyDisplay.DisplayName(config);
        // Main slots are always shown, while alt slots appear only when set or being recorded. For
        // example, an unset PrimaryAlt that is not recording is hidden.
        return new HotkeyChipState(
            display, recording, config is null, ConflictSlot == slot,
            CanClear: slot != HotkeySlot.Primary && config is not null && !recording,
            Tooltip: recording ? L.RecorderCancel : L.RecorderRecord,
            IsShown: (!HotkeySlots.IsAlt(slot) || config is not null) || recording);
    }

    /// <summary>
    /// Adding an alt requires a main hotkey, an empty alt and no recording already on that alt.
    /// </summary>
    private bool CanAdd(HotkeySlot main, HotkeySlot alt)
        => _prefs.GetHotkey(main) is not null && _prefs.GetHotkey(alt) is null && RecordingSlot != alt;

    private void OnKeyEvent(KeyEvent e)
    {
        if (_sync is null) { HandleKey(e); return; }
        // Keyboard events are marshalled onto the captured context before they touch bound state.
        _sync.Post(_ => HandleKey(e), null);
    }

    // Runs on the UI thread when a synchronization context was captured.
    private void HandleKey(KeyEvent e)
    {
        // Drops events that were posted before a capture was cancelled.
        if (_session is null || RecordingSlot is not {} slot) return;
        var captured = _session.Process(e);
        // A null result means the session has not finished a combination yet.
        if (captured is null) return;

        // Capture ends on the first finished combination whatever the outcome. A conflicting
        // hotkey is discarded rather than stored.
        CancelCapture();
        if (HotkeyConflicts.HasConflict(captured, slot, _prefs.GetHotkey))
        {
            ShowConflict(slot);
            return;
        }
        // The captured trigger is replaced so the new hotkey follows the shared hold/toggle mode.
        var config = captured with { Trigger = HoldToTalk ? HotkeyTrigger.Hold : HotkeyTrigger.Toggle };
        // Recording the translation alt when there is no translation main yet: the
        // captured hotkey becomes the translation main.
        var target = slot == HotkeySlot.TranslateAlt && _prefs.HotkeyConfigTranslate is null
            ? HotkeySlot.Translate : slot;
        // Example: recording TranslateAlt while Translate is unset stores the hotkey in Translate
        // instead.
        _prefs.SetHotkey(target, config);
    }

    private void CancelCapture()
    {
        // Safe to call repeatedly, because it returns early when no session exists.
        if (_session is null) return;
        _keyboard.KeyEvent -= OnKeyEvent;
        _session = null;
        RecordingSlot = null;
        _setCapturing(false);
    }

    private async void ShowConflict(HotkeySlot slot)
    {
        CancelConflict();
        // Stored so that a newer ShowConflict or a CancelConflict call can cut this delay short.
        var cts = _conflictClear = new CancellationTokenSource();
        ConflictSlot = slot;
        // On cancellation the method returns and leaves ConflictSlot to whoever cancelled it.
        try { await Task.Delay(ConflictDwell, cts.Token); }
        catch (TaskCanceledException) { return; }
        // Clears the marker only if it still belongs to this slot.
        if (ConflictSlot == slot) ConflictSlot = null;
    }

    private void CancelConflict()
    {
        _conflictClear?.Cancel();
        _conflictClear = null;
        ConflictSlot = null;
    }

    private void NotifyChips()
    {
        OnPropertyChanged(nameof(Primary));
        OnPropertyChanged(nameof(PrimaryAlt));
        OnPropertyChanged(nameof(Translate));
        OnPropertyChanged(nameof(TranslateAlt));
        OnPropertyChanged(nameof(CanAddPrimaryAlt));
        OnPropertyChanged(nameof(CanAddTranslateAlt));
        OnPropertyChanged(nameof(PrimaryConflict));
        OnPropertyChanged(nameof(TranslateConflict));
    }

    private void OnPrefsChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only preference names that map to a hotkey slot refresh the chips; other preferences are
        // ignored.
        if (Preferences.HotkeySlotOf(e.PropertyName) is null) return;
        NotifyChips();
        OnPropertyChanged(nameof(HoldToTalk));
    }

    private void OnLanguageChanged()
    {
        // Marshalled to the captured context in the same way as key events.
        if (_sync is null) { RefreshTexts(); return; }
        _sync.Post(_ => RefreshTexts(), null);
    }

    private void RefreshTexts()
    {
        BuildOptions();
        // An empty property name tells bindings that every property changed, so all localized text
        // is read again.
        OnPropertyChanged(string.Empty);
    }

    private void BuildOptions()
    {
        UiLanguageOptions =
        [
            new(UiLanguage.ZhHans, L.LanguageNameZhHans),
            new(UiLanguage.En, L.LanguageNameEn),
        ];
        TranslateTargetOptions =
        [
            new(TranslationTarget.English, L.LangEnglish),
            new(TranslationTarget.SimplifiedChinese, L.LangSimplifiedChinese),
            new(TranslationTarget.TraditionalChinese, L.LangTraditionalChinese),
            new(TranslationTarget.Japanese, L.LangJapanese),
            new(TranslationTarget.Korean, L.LangKorean),
            new(TranslationTarget.Spanish, L.LangSpanish),
            new(TranslationTarget.French, L.LangFrench),
            new(TranslationTarget.German, L.LangGerman),
        ];
        // The empty-id entry comes first and means automatic device choice. Real devices follow in
        // the order ListDevices returned them.
        List<PrefsOption<string>> mics =
        [
            new("", L.SettingsMicAuto),
        ];
        mics.AddRange(_micDevices.Select(d => new PrefsOption<string>(d.Id, d.Name)));
        MicOptions = mics;
        AppearanceOptions =
        [
            new(AppearanceMode.Light, L.SettingsAppearanceLight),
            new(AppearanceMode.Dark, L.SettingsAppearanceDark),
            new(AppearanceMode.System, L.SettingsAppearanceSystem),
        ];
    }
}
