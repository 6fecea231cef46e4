using QuavaLia.Core.Abstractions;
using QuavaLia.Core.AppMap;
using QuavaLia.Core.Asr;
using QuavaLia.Core.Dictation;
using QuavaLia.Core.Hotkey;
using QuavaLia.Core.Injection;
using QuavaLia.Core.Net;
using QuavaLia.Core.Refine;
using QuavaLia.Core.Storage;
using QuavaLia.Core.Text;
using QuavaLia.Tests.TestSupport;

namespace QuavaLia.Tests.Dictation;

/// <summary>The dictation pipeline joined as the App's <c>AppServices.CreateCoordinator</c> joins it: real stores in
/// a temp data folder, the real ASR and refine clients and account on the stand-in, doubles for the Windows pieces.
/// The press length is read from <see cref="Clock"/>, which the test moves.</summary>
public sealed class DictationRig : IDisposable
{
    private DictationRig()
    {
        var paths = Device.Paths;
        Prefs = Preferences.Load(paths);
        Dictionary = new DictionaryStore(paths);
        Snippets = new SnippetStore(paths);
        History = new HistoryStore(paths, Prefs);
        Recovery = new FailureRecovery(paths);
        var router = new InjectionRouter(AppMapTable.Shared);
        Device.Http.WebSocketFactory = RecordingWs.Factory(AsrFrames, () => NetworkDown);
        RefineClient = new OpsRefineClient(Device.Http, () => Device.Account.AccessToken ?? "");
        Refine = new RecordingRefine(RefineClient);
        Coordinator = new DictationCoordinator(new DictationDependencies
        {
            Audio = Audio,
            Asr = new RelayAsrClient(Device.Http, () => Device.Account.AccessToken ?? ""),
            Refine = Refine,
            Quota = Device.Account,
            Foreground = Foreground,
            FieldReader = FieldReader,
            Hud = Hud,
            Popups = Popups,
            Sounds = new QuietSounds(),
            Mute = new NoMute(),
            Keyboard = Keyboard,
            Injector = new TextInjector(Primitives, router, Foreground, FieldReader),
            Router = router,
            SceneModes = new SceneModeResolver(AppMapTable.Shared),
            Preferences = Prefs,
            Dictionary = Dictionary,
            Snippets = Snippets,
            History = History,
            Candidates = new DictionaryCandidates(paths, Dictionary, Prefs),
            StyleProfile = new StyleProfileStore(paths),
            FailureRecovery = Recovery,
            AudioArchive = new AudioArchive(paths),
            Time = Clock,
        });
    }

    /// <summary>A rig signed in to a new account, with <paramref name="remainingChars"/> of its weekly quota left.</summary>
    public static async Task<DictationRig> SignedInAsync(int? remainingChars = null)
    {
        var rig = new DictationRig();
        if (remainingChars is { } left) OpsServerHost.State.SetRemainingChars(rig.Email, left);
        await rig.Device.SignInAsync(rig.Email);
        return rig;
    }

    public string Email { get; } = OpsServerHost.NewEmail();
    public ClientDevice Device { get; } = new();
    public FakeTime Clock { get; } = new(DateTimeOffset.UtcNow);
    public FakeAudio Audio { get; } = new();
    public FakeKeyboard Keyboard { get; } = new();
    public RecordingHud Hud { get; } = new();
    public RecordingPopups Popups { get; } = new();
    public FakeForeground Foreground { get; } = new();
    public FakeFieldReader FieldReader { get; } = new();
    public RecordingPrimitives Primitives { get; } = new();
    /// <summary>Text frames sent on the ASR WebSocket.</summary>
    public Recorded<string> AsrFrames { get; } = new();
    /// <summary>While true the ASR relay cannot be reached.</summary>
    public bool NetworkDown { get; set; }
    public Preferences Prefs { get; }
    public DictionaryStore Dictionary { get; }
    public SnippetStore Snippets { get; }
    public HistoryStore History { get; }
    public FailureRecovery Recovery { get; }
    public OpsRefineClient RefineClient { get; }
    public RecordingRefine Refine { get; }
    public DictationCoordinator Coordinator { get; }

    /// <summary>Holds the hotkey for <paramref name="seconds"/> of speech, until the relay's first partial reached the
    /// HUD, then releases it; completes when the pipeline has.</summary>
    public async Task DictateAsync(double seconds = 1.0, HotkeyRole role = HotkeyRole.Primary)
    {
        var shown = Hud.States.Items.Count;
        Coordinator.HandlePressStart(role);
        Audio.Feed(seconds);
        await Hud.States.WaitForAsync(s => s is HudState.Partial, shown);
        await ReleaseAsync(seconds, role);
    }

    public Task ReleaseAsync(double seconds, HotkeyRole role = HotkeyRole.Primary)
    {
        Clock.Now += TimeSpan.FromSeconds(seconds);
        return Coordinator.HandlePressEndAsync(role).WaitAsync(TimeSpan.FromSeconds(20));
    }

    /// <summary>The HUD's states, live previews left out.</summary>
    public IEnumerable<string> HudSteps => Hud.States.Items.Where(s => s is not HudState.Partial).Select(s => s.GetType().Name);

    public void Dispose()
    {
        Dictionary.Dispose();
        Snippets.Dispose();
        Device.Dispose();
    }
}
