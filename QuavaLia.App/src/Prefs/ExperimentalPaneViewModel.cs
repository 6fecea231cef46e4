/*
 * Five boolean settings are wrapped as pass-through properties that read and write the shared
 * Preferences object, so this class keeps no copy of their values. Change notifications come back
 * from two places: the Preferences PropertyChanged event and the static language event, and this
 * class re-raises each of them. The saved-count text is rebuilt on every read. Dispose has to be
 * called to unhook both handlers, because the static event otherwise keeps this instance alive.
 */
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Localization;
using QuavaLia.Core.Storage;

namespace QuavaLia.App.Prefs;

/// <summary>The experimental pane's data side — script stripping, background context, mic
/// denoise, stage timings and audio saving. Every control is bound straight to the shared
/// <see cref="Preferences"/> record.</summary>
public sealed partial class ExperimentalPaneViewModel : ObservableObject, IDisposable
{
    private readonly Preferences _prefs;
    private readonly AudioArchive _archive;
    private readonly IShell _shell;

    public ExperimentalPaneViewModel(Preferences prefs, AudioArchive archive, IShell shell)
    {
        _prefs = prefs;
        _archive = archive;
        _shell = shell;
        _prefs.PropertyChanged += OnPrefsChanged;
        Strings.LanguageChanged += OnLanguageChanged;
    }

    public bool StripModalParticles
    {
        get => _prefs.StripModalParticles;
        set => _prefs.StripModalParticles = value;
    }

    public bool BgContext
    {
        get => _prefs.BgContext;
        set => _prefs.BgContext = value;
    }

    public bool MicDenoise
    {
        get => _prefs.MicDenoise;
        set => _prefs.MicDenoise = value;
    }

    public bool ShowStageTimings
    {
        get => _prefs.ShowStageTimings;
        set => _prefs.ShowStageTimings = value;
    }

    public bool SaveAudioEnabled
    {
        get => _prefs.SaveAudioEnabled;
        set => _prefs.SaveAudioEnabled = value;
    }

    /// <summary>
    /// The archive is counted on every read, so the text updates only when a notification for this
    /// property is raised.
    /// </summary>
    public string SavedCountText => L.SettingsAudioSaveCount(_archive.Count());

    [RelayCommand]
    private void RevealArchive()
    {
        // The folder is created first so that it can be revealed before any audio exists; if the
        // folder is already there, this does nothing.
        Directory.CreateDirectory(_archive.Directory);
        _shell.RevealInExplorer(_archive.Directory);
    }

    public void Dispose()
    {
        _prefs.PropertyChanged -= OnPrefsChanged;
        Strings.LanguageChanged -= OnLanguageChanged;
    }

    private void OnPrefsChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Re-raising the same name works because each wrapper property has the same name as the
        // preference it wraps.
        OnPropertyChanged(e.PropertyName);
        if (e.PropertyName == nameof(Preferences.SaveAudioEnabled))
            OnPropertyChanged(nameof(SavedCountText));
    }

    private void OnLanguageChanged() => OnPropertyChanged(nameof(SavedCountText));
}
