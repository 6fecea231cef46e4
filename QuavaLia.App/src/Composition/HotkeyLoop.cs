/*
 * Feeds keyboard events and preference changes into a push-to-talk state machine, then turns the
 * signals it returns into dictation coordinator calls or keyboard actions. The machine and the
 * capture depth are touched only under _lock. Signals are collected inside the lock and dispatched
 * after it is released. While capture is active, key events are dropped, so the machine sees
 * nothing until capture ends.
 */
using System.ComponentModel;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Dictation;
using QuavaLia.Core.Hotkey;
using QuavaLia.Core.Storage;

namespace QuavaLia.App.Composition;

/// <summary>
/// Owns the push-to-talk state machine: feeds it the keyboard source's key events and preference changes and
/// dispatches the resulting signals to the dictation coordinator.
/// </summary>
internal sealed class HotkeyLoop : IDisposable
{
    private readonly IKeyboardSource _keyboard;
    private readonly DictationCoordinator _coordinator;
    private readonly Preferences _prefs;
    private readonly HotkeyStateMachine _machine;
    /// <summary>
    /// Nesting count of BeginCapture calls; key events are ignored while it is above zero.
    /// </summary>
    private int _captureDepth;
    private readonly object _lock = new();

    public HotkeyLoop(IKeyboardSource keyboard, DictationCoordinator coordinator, Preferences prefs)
    {
        _keyboard = keyboard;
        _coordinator = coordinator;
        _prefs = prefs;
        _machine = new HotkeyStateMachine(
            prefs.HotkeyConfig, prefs.HotkeyConfigTranslate, prefs.HotkeyConfigAlt, prefs.HotkeyConfigTranslateAlt);
        // Applies the initial enabled preference and dispatches whatever signals that produces.
        Dispatch(_machine.SetEnabled(prefs.IsEnabled));

        _keyboard.KeyEvent += OnKey;
        _keyboard.Reinstalled += OnReinstalled;
        _prefs.PropertyChanged += OnPrefsChanged;
        // Esc is swallowed while the coordinator reports a live recording.
        _coordinator.RecordingStateChanged += recording => _keyboard.SwallowEscape = recording;
    }

    /// <summary>The shared hotkey's display parts.</summary>
    public IReadOnlyList<string> PrimaryParts => HotkeyDisplay.DisplayParts(_prefs.HotkeyConfig);

    /// <summary>
    /// Parks the machine for the shortcut recorder: ignore everything the keyboard reports until
    /// <see cref="EndCapture"/>, and dispatch the signals that fall out of force-ending a hold already in progress.
    /// </summary>
    public void BeginCapture()
    {
        IReadOnlyList<HotkeySignal> signals;
        lock (_lock)
        {
            _captureDepth++;
            // Force-ends any hold in progress so the coordinator gets its press-end before input
            // is parked.
            signals = _machine.EndActivePress();
        }
        Dispatch(signals);
    }

    public void EndCapture()
    {
        lock (_lock)
        {
            // The count never drops below zero, so an extra EndCapture leaves it at zero.
            if (_captureDepth > 0)
            {
                _captureDepth--;
            }
            // Clears key state so keys held while recording a shortcut don't carry into normal
            // processing.
            _machine.ResetKeyState();
        }
    }

    private void OnKey(KeyEvent e)
    {
        IReadOnlyList<HotkeySignal> signals;
        lock (_lock)
        {
            if (_captureDepth > 0)
            {
                return;
            }
            signals = _machine.Process(e);
        }
        Dispatch(signals);
    }

    private void OnReinstalled()
    {
        lock (_lock)
        {
            // After the keyboard hook is reinstalled, earlier key state is discarded.
            _machine.ResetKeyState();
        }
    }

    private void OnPrefsChanged(object? sender, PropertyChangedEventArgs e)
    {
        IReadOnlyList<HotkeySignal> signals = Array.Empty<HotkeySignal>();
        lock (_lock)
        {
            // Hotkey config changes only update the machine and yield no signals; IsEnabled
            // changes may yield signals.
            if (Preferences.HotkeySlotOf(e.PropertyName) is { } slot)
            {
                _machine.SetConfig(slot, _prefs.GetHotkey(slot));
            }
            else if (e.PropertyName == nameof(Preferences.IsEnabled))
            {
                signals = _machine.SetEnabled(_prefs.IsEnabled);
            }
        }
        Dispatch(signals);
    }

    private void Dispatch(IReadOnlyList<HotkeySignal> signals)
    {
        foreach (var signal in signals)
        {
            switch (signal.Kind)
            {
                case HotkeySignalKind.PressStarted:
                    _coordinator.HandlePressStart(signal.Role);
                    break;

                case HotkeySignalKind.PressEnded:
                    // Press-end is asynchronous; Observe logs its failure rather than leaving it
                    // unobserved.
                    Observe(_coordinator.HandlePressEndAsync(signal.Role));
                    break;

                case HotkeySignalKind.Escape:
                    // Escape only acts during a live recording; the signals from ending the press
                    // are discarded, since the recording was just cancelled.
                    if (_coordinator.IsRecording)
                    {
                        _coordinator.CancelCurrentRecording();
                        lock (_lock) _machine.EndActivePress();
                    }
                    break;

                case HotkeySignalKind.SuppressModifierSideEffect:
                    _keyboard.SuppressModifierSideEffect();
                    break;
            }
        }
    }

    /// <summary>
    /// async void, so callers don't wait; exceptions from the awaited task are logged as errors.
    /// </summary>
    private static async void Observe(Task task)
    {
        try
        {
            await task.ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Core.Diagnostics.AppLog.App.Error(ex, "hotkey: press-end pipeline faulted");
        }
    }

    public void Dispose()
    {
        _keyboard.KeyEvent -= OnKey;
        _keyboard.Reinstalled -= OnReinstalled;
        _prefs.PropertyChanged -= OnPrefsChanged;
    }
}
