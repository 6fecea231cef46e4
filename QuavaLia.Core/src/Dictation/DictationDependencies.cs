/*
 * Holds the services and stores the dictation flow uses as one object: audio capture, speech
 * recognition, refinement, quota, foreground and field context, HUD, popups, sounds, mute,
 * keyboard, text injection and routing, scene modes, and storage for preferences, dictionary,
 * snippets, history and audio. Every member except Time is required, so an object initializer must
 * set each of them.
 */
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Injection;
using QuavaLia.Core.Refine;
using QuavaLia.Core.Storage;
using QuavaLia.Core.Text;

namespace QuavaLia.Core.Dictation;

public sealed class DictationDependencies
{
    public required IAudioCapture Audio { get; init; }
    public required IAsrService Asr { get; init; }
    public required IRefineService Refine { get; init; }
    public required IQuotaGate Quota { get; init; }
    public required IForegroundContext Foreground { get; init; }
    public required IFieldContextReader FieldReader { get; init; }
    public required IHud Hud { get; init; }
    public required IPopups Popups { get; init; }
    public required ISoundCues Sounds { get; init; }
    public required ISystemMute Mute { get; init; }
    public required IKeyboardSource Keyboard { get; init; }
    public required TextInjector Injector { get; init; }
    public required InjectionRouter Router { get; init; }
    public required SceneModeResolver SceneModes { get; init; }
    public required Preferences Preferences { get; init; }
    public required DictionaryStore Dictionary { get; init; }
    public required SnippetStore Snippets { get; init; }
    public required HistoryStore History { get; init; }
    public required DictionaryCandidates Candidates { get; init; }
    public required StyleProfileStore StyleProfile { get; init; }
    public required FailureRecovery FailureRecovery { get; init; }
    public required AudioArchive AudioArchive { get; init; }
    /// <summary>
    /// Time is the only optional member and falls back to the system clock, so a caller can pass in
    /// another TimeProvider to control the clock.
    /// </summary>
    public TimeProvider Time { get; init; } = TimeProvider.System;
}
