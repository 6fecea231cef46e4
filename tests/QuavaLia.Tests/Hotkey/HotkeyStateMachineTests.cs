/*
 * Feeds scripted key sequences, written as short strings, into the hotkey state machine and the
 * recording session. Events turns each token into a KeyEvent. Run passes the events through the
 * machine and flattens the resulting signals into "Kind:Role" text for comparison. A machine keeps
 * its state between Run calls, so one press can be split across two calls. The capture tests keep
 * the session's last non-null result.
 */
using QuavaLia.Core.Hotkey;
using QuavaLia.Core.Storage;
using QuavaLia.Tests.TestSupport;

namespace QuavaLia.Tests.Hotkey;

public class HotkeyStateMachineTests
{
    /// <summary>
    /// A toggle chord of left Ctrl plus Space. Most tests use it as the translate slot.
    /// </summary>
    private static readonly HotkeyConfig CtrlSpace = new(HotkeyTrigger.Toggle, ModifierKeys.LCtrl, Vk.Space);

    /// <summary>
    /// Maps token names to virtual keys. AltGrCtrl reuses the left Ctrl key, but Events gives it
    /// the AltGr fake-Ctrl scan code, so the machine can tell the two apart.
    /// </summary>
    private static readonly Dictionary<string, int> Keys = new()
    {
        ["LCtrl"] = Vk.LControl, ["RCtrl"] = Vk.RControl, ["LShift"] = Vk.LShift, ["LWin"] = Vk.LWin,
        ["RAlt"] = Vk.RMenu, ["Space"] = Vk.Space, ["F1"] = Vk.F1, ["Escape"] = Vk.Escape, ["AltGrCtrl"] = Vk.LControl,
    };

    // "+Key" is a key-down, "-Key" a key-up, a leading "!" marks the app's own injected event.
    private static IEnumerable<KeyEvent> Events(string keys) => keys.Split(' ').Select(k =>
    {
        // The "!" is stripped before the sign is read, and [1..] then drops the sign. So "!+LCtrl"
        // gives own = true, name "LCtrl" and a key-down. The own flag fills two of the event's
        // fields.
        var own = k.StartsWith('!');
        var name = k.TrimStart('!')[1..];
        return new KeyEvent(Keys[name], name == "AltGrCtrl" ? Vk.AltGrFakeCtrlScan : 0, k.TrimStart('!')[0] == '+', own, own, 0);
    });

    /// <summary>
    /// SelectMany lets one event yield no signal or several. A sequence that yields no signals
    /// gives "".
    /// </summary>
    private static string Run(HotkeyStateMachine machine, string keys) =>
        string.Join(" ", Events(keys).SelectMany(machine.Process).Select(s => $"{s.Kind}:{s.Role}"));

    [Fact]
    public void HoldStartsOnTheComboAndEndsOnRelease()
    {
        var machine = new HotkeyStateMachine(HotkeyConfig.Default, null!);

        // Both signals arrive on the key-down that completes the default primary combo. The
        // release in the next call then ends the press.
        Assert.Equal("PressStarted:Primary SuppressModifierSideEffect:Primary", Run(machine, "+LCtrl +LWin"));
        Assert.Equal("PressEnded:Primary", Run(machine, "-LWin -LCtrl"));
    }

    [Fact]
    public void ToggleStartsOnOnePressAndEndsOnTheNext()
    {
        var machine = new HotkeyStateMachine(HotkeyConfig.Default, CtrlSpace);

        Assert.Equal("PressStarted:Translate", Run(machine, "+LCtrl +Space -Space"));
        // The machine kept the started press from the call above. The second Space press ends it,
        // and releasing Ctrl afterwards emits nothing.
        Assert.Equal("PressEnded:Translate", Run(machine, "+Space -Space -LCtrl"));
    }

    /// <summary>
    /// Translate is stored as Ctrl+Space. A captured combo conflicts only when another slot already
    /// holds it, so recording the same combo for its own slot is allowed.
    /// </summary>
    [Theory]
    [InlineData("+LCtrl +Space", HotkeySlot.PrimaryAlt, true)]
    [InlineData("+LCtrl +Space", HotkeySlot.Translate, false)]             // re-recording its own slot
    [InlineData("+LWin +LCtrl -LWin -LCtrl", HotkeySlot.Translate, true)]  // the default primary hold
    [InlineData("+LShift +Space", HotkeySlot.PrimaryAlt, false)]
    public void RecordedCombinationTakenByAnotherSlotIsRefused(string keys, HotkeySlot forSlot, bool conflict)
    {
        // A temporary root gives fresh preferences, so the only stored hotkey that differs from
        // the defaults is the one this test sets.
        using var root = new TempRoot();
        var prefs = Preferences.Load(root.Paths);
        prefs.SetHotkey(HotkeySlot.Translate, CtrlSpace);
        var session = new HotkeyCaptureSession();

        // The session returns null until a combination is committed. The last non-null result is
        // the recorded combo.
        var captured = Events(keys).Select(session.Process).Last(c => c is not null)!;

        Assert.Equal(conflict, HotkeyConflicts.HasConflict(captured, forSlot, s => prefs.GetHotkey(s)!));
    }

    [Theory]
    [InlineData("+RCtrl +Space -Space +Space", "PressStarted:Translate PressEnded:Translate")] // either Ctrl
    [InlineData("+LCtrl +Space +Space +Space -Space", "PressStarted:Translate")]              // auto-repeat
    [InlineData("+Space -Space +LCtrl +LShift +Space", "")]                                    // other modifiers
    [InlineData("+AltGrCtrl +Space", "")]                                                      // AltGr's fake Ctrl
    [InlineData("!+LCtrl !+Space", "")]                                                        // own injection
    [InlineData("+LCtrl +Space +LWin", "PressStarted:Translate")]                              // one at a time
    [InlineData("+LCtrl +Space -Space +Escape", "PressStarted:Translate Escape:Primary")]
    public void ToggleChordRules(string keys, string signals)
    {
        // Each row starts from a fresh machine, so no press state carries over from another row.
        var machine = new HotkeyStateMachine(HotkeyConfig.Default, CtrlSpace);
        Assert.Equal(signals, Run(machine, keys));
    }

    [Theory]
    [InlineData("+RCtrl +RCtrl -RCtrl", "PressStarted:Primary PressEnded:Primary")]           // single modifier, repeat
    [InlineData("+LShift +F1 +F1 -LShift -F1", "PressStarted:Translate PressEnded:Translate")] // chord ends on its key
    [InlineData("+LWin +LCtrl +RCtrl -RCtrl -LCtrl",
        "PressStarted:Primary SuppressModifierSideEffect:Primary PressEnded:Primary")]          // alt can't cut in
    public void HoldRules(string keys, string signals)
    {
        // Translate becomes a Shift+F1 hold, and the alternate primary is right Ctrl alone. Its
        // key is 0, which is how the recording test renders a modifier-only hold.
        var machine = new HotkeyStateMachine(HotkeyConfig.Default,
            new HotkeyConfig(HotkeyTrigger.Hold, ModifierKeys.LShift, Vk.F1),
            primaryAlt: new HotkeyConfig(HotkeyTrigger.Hold, ModifierKeys.RCtrl, 0));
        Assert.Equal(signals, Run(machine, keys));
    }

    [Fact]
    public void DisablingEndsTheActivePressAndSilencesTheHotkey()
    {
        var machine = new HotkeyStateMachine(HotkeyConfig.Default, CtrlSpace);
        Run(machine, "+LCtrl +Space -Space");

        // Disabling mid-press returns PressEnded for the active translate press. After that, keys
        // yield nothing, and re-enabling returns no signals.
        Assert.Equal([new HotkeySignal(HotkeySignalKind.PressEnded, HotkeyRole.Translate)], machine.SetEnabled(false));
        Assert.Equal("", Run(machine, "+Space -Space"));
        Assert.Empty(machine.SetEnabled(true));
    }

    /// <summary>
    /// The AltGr row shows both the app's own injected Ctrl and AltGr's fake Ctrl being ignored. So
    /// F1 is recorded with no modifiers, while right Ctrl in the row above does count.
    /// </summary>
    [Theory]
    [InlineData("+LShift +LWin -LShift -LWin", "Hold LShift, LWin 0")] // commits when the last modifier is up
    [InlineData("+RCtrl +Space", "Toggle RCtrl 32")]
    [InlineData("!+LCtrl +AltGrCtrl +F1", "Toggle None 112")]
    public void RecordingCapturesChordsAndModifierOnlyHolds(string keys, string config)
    {
        var session = new HotkeyCaptureSession();
        var c = Events(keys).Select(session.Process).Last(c => c is not null)!;
        Assert.Equal(config, $"{c.Trigger} {c.Modifiers} {c.Vk}");
    }
}
