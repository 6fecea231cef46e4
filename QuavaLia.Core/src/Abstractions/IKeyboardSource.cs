using QuavaLia.Core.Hotkey;

namespace QuavaLia.Core.Abstractions;

public interface IKeyboardSource
{
    event Action<KeyEvent> KeyEvent;
    void Start();
    void Stop();
    bool IsHealthy { get; }
    /// <summary>Tear down and re-install the hook (recovery after silent eviction).</summary>
    void Reinstall();
    event Action Reinstalled;
    bool SwallowEscape { get; set; }
    void SuppressModifierSideEffect();
    ModifierKeys CurrentModifiers();
}
