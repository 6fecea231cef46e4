/*
 * Holds user preferences as one immutable record behind a lock, loaded once from the preferences
 * file. Each setter builds a changed copy with `with`. Set swaps the copy in, writes the whole
 * record to disk, and then raises PropertyChanged outside the lock; setting an equal value does
 * nothing. Hotkeys live in four slots, reached through GetHotkey and SetHotkey. HotkeySlotOf maps
 * a change notification back to its slot.
 */
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using QuavaLia.Core.Hotkey;
using QuavaLia.Core.Localization;

namespace QuavaLia.Core.Storage;

/// <summary>User preferences in <c>config/preferences.json</c>: every setter saves at once and raises
/// <see cref="PropertyChanged"/> with the property's name. Reads are safe from any thread.</summary>
public sealed class Preferences : INotifyPropertyChanged
{
    /// <summary>
    /// Enums are written as camel-case names. allowIntegerValues false makes a numeric enum value
    /// in the file fail to deserialize.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new(JsonDefaults.Pretty)
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, allowIntegerValues: false) },
    };

    private readonly JsonFile<Data> _file;
    private readonly object _lock = new();
    /// <summary>
    /// Replaced whole on each change and never mutated, so a reader sees either the old record or
    /// the new one.
    /// </summary>
    private Data _data;

    private Preferences(JsonFile<Data> file, Data data)
    {
        _file = file;
        _data = data;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>Reads the file; a missing or corrupt file gives the defaults, UI language from the OS.</summary>
    public static Preferences Load(AppPaths paths)
    {
        var file = new JsonFile<Data>(paths.PreferencesFile, Options);
        // A null load gives defaults. The UI language is Simplified Chinese when the OS UI culture
        // name starts with "zh" (zh-TW included) and English otherwise.
        var data = file.Load() ?? new Data
        {
            UiLanguage = CultureInfo.CurrentUICulture.Name.StartsWith("zh", StringComparison.OrdinalIgnoreCase)
                ? UiLanguage.ZhHans : UiLanguage.En,
        };
        return new Preferences(file, data);
    }

    /// <summary>
    /// Every setter goes through Set, where CallerMemberName supplies the property name. For
    /// example, setting MicDenoise raises PropertyChanged("MicDenoise").
    /// </summary>
    public HotkeyConfig HotkeyConfig { get => _data.HotkeyConfig; set => Set(d => d with { HotkeyConfig = value }); }
    public HotkeyConfig? HotkeyConfigTranslate { get => _data.HotkeyConfigTranslate; set => Set(d => d with { HotkeyConfigTranslate = value }); }
    public HotkeyConfig? HotkeyConfigAlt { get => _data.HotkeyConfigAlt; set => Set(d => d with { HotkeyConfigAlt = value }); }
    public HotkeyConfig? HotkeyConfigTranslateAlt { get => _data.HotkeyConfigTranslateAlt; set => Set(d => d with { HotkeyConfigTranslateAlt = value }); }
    public bool IsEnabled { get => _data.IsEnabled; set => Set(d => d with { IsEnabled = value }); }
    public string MicDeviceId { get => _data.MicDeviceId; set => Set(d => d with { MicDeviceId = value }); }
    public bool MicDenoise { get => _data.MicDenoise; set => Set(d => d with { MicDenoise = value }); }
    public bool ShowInTaskbar { get => _data.ShowInTaskbar; set => Set(d => d with { ShowInTaskbar = value }); }
    public bool DidCompleteOnboarding { get => _data.DidCompleteOnboarding; set => Set(d => d with { DidCompleteOnboarding = value }); }
    public bool CrossDevicePaste { get => _data.CrossDevicePaste; set => Set(d => d with { CrossDevicePaste = value }); }
    public bool PhraseCloudSync { get => _data.PhraseCloudSync; set => Set(d => d with { PhraseCloudSync = value }); }
    public bool DictCloudSync { get => _data.DictCloudSync; set => Set(d => d with { DictCloudSync = value }); }
    /// <summary>Days of history kept; null keeps it forever.</summary>
    public int? HistoryRetentionDays { get => _data.HistoryRetentionDays; set => Set(d => d with { HistoryRetentionDays = value }); }
    public bool SaveAudioEnabled { get => _data.SaveAudioEnabled; set => Set(d => d with { SaveAudioEnabled = value }); }
    public bool StripModalParticles { get => _data.StripModalParticles; set => Set(d => d with { StripModalParticles = value }); }
    public bool BgContext { get => _data.BgContext; set => Set(d => d with { BgContext = value }); }
    public bool ShowStageTimings { get => _data.ShowStageTimings; set => Set(d => d with { ShowStageTimings = value }); }
    public bool InteractionSounds { get => _data.InteractionSounds; set => Set(d => d with { InteractionSounds = value }); }
    public bool MuteWhileDictating { get => _data.MuteWhileDictating; set => Set(d => d with { MuteWhileDictating = value }); }
    public UiLanguage UiLanguage { get => _data.UiLanguage; set => Set(d => d with { UiLanguage = value }); }
    public TranslationTarget TranslateTarget { get => _data.TranslateTarget; set => Set(d => d with { TranslateTarget = value }); }
    public AppearanceMode AppearanceMode { get => _data.AppearanceMode; set => Set(d => d with { AppearanceMode = value }); }
    public string LastShownReleaseNotesVersion { get => _data.LastShownReleaseNotesVersion; set => Set(d => d with { LastShownReleaseNotesVersion = value }); }
    public bool TranslateMode { get => _data.TranslateMode; set => Set(d => d with { TranslateMode = value }); }
    public bool TwoPhasePaste { get => _data.TwoPhasePaste; set => Set(d => d with { TwoPhasePaste = value }); }
    public PolishStyle PolishStyle { get => _data.PolishStyle; set => Set(d => d with { PolishStyle = value }); }
    public CleanupMode CleanupMode { get => _data.CleanupMode; set => Set(d => d with { CleanupMode = value }); }
    /// <summary>0 = never auto-accept dictionary candidates, 1 = at once, n = after n sightings.</summary>
    public int AutoAcceptCandidatesThreshold { get => _data.AutoAcceptCandidatesThreshold; set => Set(d => d with { AutoAcceptCandidatesThreshold = value }); }

    /// <summary>
    /// Any slot other than the three named ones maps to the translate-alt hotkey.
    /// </summary>
    public HotkeyConfig? GetHotkey(HotkeySlot slot) => slot switch
    {
        HotkeySlot.Primary => HotkeyConfig,
        HotkeySlot.Translate => HotkeyConfigTranslate,
        HotkeySlot.PrimaryAlt => HotkeyConfigAlt,
        _ => HotkeyConfigTranslateAlt,
    };

    /// <summary>Stores a slot's hotkey; the primary hotkey is required, so null is ignored for it.</summary>
    public void SetHotkey(HotkeySlot slot, HotkeyConfig? config)
    {
        switch (slot)
        {
            // A null for Primary is dropped and raises no event. The other slots accept null to
            // clear themselves.
            case HotkeySlot.Primary: if (config is not null) HotkeyConfig = config; break;
            case HotkeySlot.Translate: HotkeyConfigTranslate = config; break;
            case HotkeySlot.PrimaryAlt: HotkeyConfigAlt = config; break;
            default: HotkeyConfigTranslateAlt = config; break;
        }
    }

    /// <summary>The hotkey slot whose property raised a change, or null for any other property.</summary>
    public static HotkeySlot? HotkeySlotOf(string? propertyName) => propertyName switch
    {
        nameof(HotkeyConfig) => HotkeySlot.Primary,
        nameof(HotkeyConfigTranslate) => HotkeySlot.Translate,
        nameof(HotkeyConfigAlt) => HotkeySlot.PrimaryAlt,
        nameof(HotkeyConfigTranslateAlt) => HotkeySlot.TranslateAlt,
        _ => null,
    };

    /// <summary>
    /// Record equality compares every member with its own Equals, so writing the current value
    /// returns early without saving or notifying. Saving inside the lock keeps the file in the same
    /// order as the in-memory updates. The event is raised after the lock is released, so a slow
    /// handler does not hold up writes from other threads. If Save throws, _data already holds the
    /// new record and no event is raised.
    /// </summary>
    private void Set(Func<Data, Data> change, [CallerMemberName] string name = "")
    {
        lock (_lock)
        {
            var next = change(_data);
            if (next == _data) return;
            _data = next;
            _file.Save(next);
        }
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    /// <summary>
    /// The initial values here also apply to properties missing from a loaded file. For example, a
    /// file without interactionSounds loads it as true.
    /// </summary>
    private sealed record Data
    {
        public HotkeyConfig HotkeyConfig { get; init; } = HotkeyConfig.Default;
        public HotkeyConfig? HotkeyConfigTranslate { get; init; }
        public HotkeyConfig? HotkeyConfigAlt { get; init; }
        public HotkeyConfig? HotkeyConfigTranslateAlt { get; init; }
        public bool IsEnabled { get; init; } = true;
        public string MicDeviceId { get; init; } = "";
        public bool MicDenoise { get; init; }
        public bool ShowInTaskbar { get; init; } = true;
        public bool DidCompleteOnboarding { get; init; }
        public bool CrossDevicePaste { get; init; }
        public bool PhraseCloudSync { get; init; } = true;
        public bool DictCloudSync { get; init; } = true;
        public int? HistoryRetentionDays { get; init; }
        public bool SaveAudioEnabled { get; init; }
        public bool StripModalParticles { get; init; }
        public bool BgContext { get; init; }
        public bool ShowStageTimings { get; init; }
        public bool InteractionSounds { get; init; } = true;
        public bool MuteWhileDictating { get; init; }
        /// <summary>
        /// Left at the enum's default here. Load sets it from the OS culture only when no file was
        /// loaded.
        /// </summary>
        public UiLanguage UiLanguage { get; init; }
        public TranslationTarget TranslateTarget { get; init; }
        public AppearanceMode AppearanceMode { get; init; } = AppearanceMode.System;
        public string LastShownReleaseNotesVersion { get; init; } = "";
        public bool TranslateMode { get; init; }
        public bool TwoPhasePaste { get; init; }
        public PolishStyle PolishStyle { get; init; }
        public CleanupMode CleanupMode { get; init; }
        public int AutoAcceptCandidatesThreshold { get; init; }
    }
}
