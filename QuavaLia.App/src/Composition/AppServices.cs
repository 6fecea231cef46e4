/*
 * Builds the app's single service graph: it loads preferences, then constructs platform services,
 * the HTTP stack and API clients, local stores and cross-device sync clients, each receiving
 * services built before it. Services that need the access token or signed-in state get lambdas
 * over Account instead of values, so they read the current state on every call. Alongside these
 * shared singletons, it hands out a new object for each file send and each dictation session.
 * Dispose stops the sync background work before releasing the keyboard hook, audio, mute, sound,
 * field-reader and clipboard resources.
 */
using System;
using System.IO;
using System.Net.Http;
using QuavaLia.Core.AppMap;
using QuavaLia.Core.Diagnostics;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Account;
using QuavaLia.Core.Asr;
using QuavaLia.Core.Dictation;
using QuavaLia.Core.Injection;
using QuavaLia.Core.Net;
using QuavaLia.Core.Refine;
using QuavaLia.Core.Storage;
using QuavaLia.Core.Sync;
using QuavaLia.Core.Text;
using QuavaLia.Platform.Audio;
using QuavaLia.Platform.Clipboard;
using QuavaLia.Platform.Injection;
using QuavaLia.Platform.Input;
using QuavaLia.Platform.SystemIntegration;

namespace QuavaLia.App.Composition;

/// <summary>
/// The service graph. One instance, built in <c>App.OnStartup</c>, threaded down into view models.
/// WPF gives no app-wide service locator, so singletons thread top-down through constructors instead.
/// </summary>
internal sealed class AppServices : IDisposable
{
    public AppServices(AppPaths paths)
    {
        Paths = paths;
        // Preferences is loaded first because HistoryStore, DictionaryCandidates,
        // QuickPhraseStore, DictionaryTermsSource and QuickPhrasesSource all take it as a
        // constructor argument.
        Preferences = Preferences.Load(paths);

        // Local-only surfaces: keyboard hook, mic, mute, paste primitives, the shell.
        Keyboard = new LowLevelKeyboardHook();
        Audio = new WasapiCapture16k();
        Mute = new SessionMute(paths);
        Sounds = new SoundCues();
        Foreground = new ForegroundContext();
        FieldReader = new UiaFieldContextReader();
        Clipboard = new ClipboardService();
        // Clipboard and FieldReader have to exist before this line because the injection
        // primitives are built on top of both.
        Primitives = new Win32InjectionPrimitives(Clipboard, FieldReader);
        Secrets = new DpapiSecretStore();
        Identity = new DeviceIdentity();
        Startup = new StartupRegistration("QuavaLia", null);
        Shell = new QuavaLia.Platform.SystemIntegration.Shell();
        SystemEvents = new PowerAndNetworkEvents();

        // Network surfaces: one mutable endpoint, one HTTP stack, the api client over it.
        OpsEndpoint.LoadOverrides(paths.EnvFile);
        // The endpoint keeps its state in endpoint.json under the app root, and it is created only
        // after the overrides from the env file have been loaded.
        Endpoint = new OpsEndpoint(Path.Combine(paths.Root, "endpoint.json"));
        Http = new OpsHttp(Endpoint, Identity, AppVersion.Current);
        // The token lambda is evaluated on each request, not here, so it does no harm that Account
        // is assigned on the next line, as long as nothing requests a token while the constructor
        // is still running.
        Api = new OpsApi(Http, () => Account.AccessToken);
        Account = new AccountStore(Api, Secrets);
        Asr = new RelayAsrClient(Http, () => Account.AccessToken);
        Refine = new OpsRefineClient(Http, () => Account.AccessToken);
        // The email is passed only while the account reports it is signed in, and it is read again
        // on every call.
        Referral = new ReferralStore(Api, () => Account.IsSignedIn ? Account.Email : "");
        // Each sign-in change starts a referral refresh with false, and the task is discarded, so
        // failures are not observed here and the event handler does not wait for it.
        Account.SignedInChanged += () => _ = Referral.RefreshAsync(false);

        // Local stores.
        Dictionary = new DictionaryStore(paths);
        Snippets = new SnippetStore(paths);
        History = new HistoryStore(paths, Preferences);
        Candidates = new DictionaryCandidates(paths, Dictionary, Preferences);
        StyleProfile = new StyleProfileStore(paths);
        Phrases = new QuickPhraseStore(paths, Preferences);
        ClipboardHistory = new ClipboardHistoryStore(paths);
        TransferHistory = new TransferHistoryStore(paths);
        FailureRecovery = new FailureRecovery(paths);
        AudioArchive = new AudioArchive(paths);
        AppTones = new AppTonesStore(paths);
        // The router and the scene-mode resolver both read the same shared app map, so any change
        // to that table shows up in both.
        Router = new InjectionRouter(AppMapTable.Shared);
        SceneModes = new SceneModeResolver(AppMapTable.Shared);
        // The injector combines the paste primitives, the per-app router, the foreground context
        // and the field reader, so all four must be built before it.
        Injector = new TextInjector(Primitives, Router, Foreground, FieldReader);

        // Cross-device sync: device roster, direct link, clipboard relay, LAN transfer, profile sync.
        Devices = new DeviceRegistry(Api, Identity, () => Account.IsSignedIn);
        DeviceLink = new DeviceLinkClient(Http, () => Account.AccessToken, Identity);
        ClipboardRelay = new ClipboardRelay(Api, () => Identity.Fingerprint);
        // The Downloads folder is resolved through a lambda each time it is needed, not captured
        // once at startup.
        FileTransfer = new FileTransferClient(Api, Identity, () => Account.IsSignedIn, () => KnownFolders.Downloads);
        LanDiscovery = new DnsSdDiscovery();
        LanReceiver = new LanReceiver(Api, Identity, new TcpLanListener(), LanDiscovery, () => KnownFolders.Downloads);
        DictionarySource = new DictionaryTermsSource(Dictionary, Preferences);
        // ProfileSync pushes dictionary terms and quick phrases through the API, stores its own
        // state in profile-sync.json under the app root, and checks the sign-in state on each use.
        ProfileSync = new ProfileSync(Api, DictionarySource, new QuickPhrasesSource(Phrases, Preferences),
            () => Account.IsSignedIn, Path.Combine(paths.Root, "profile-sync.json"));
    }

    public AppPaths Paths { get; }
    public Preferences Preferences { get; }

    // Local-only
    public LowLevelKeyboardHook Keyboard { get; }
    public WasapiCapture16k Audio { get; }
    public SessionMute Mute { get; }
    public SoundCues Sounds { get; }
    public ForegroundContext Foreground { get; }
    public UiaFieldContextReader FieldReader { get; }
    public ClipboardService Clipboard { get; }
    public Win32InjectionPrimitives Primitives { get; }
    public DpapiSecretStore Secrets { get; }
    public DeviceIdentity Identity { get; }
    public StartupRegistration Startup { get; }
    public QuavaLia.Platform.SystemIntegration.Shell Shell { get; }
    public PowerAndNetworkEvents SystemEvents { get; }

    // Network
    public OpsEndpoint Endpoint { get; }
    public OpsHttp Http { get; }
    public OpsApi Api { get; }
    public AccountStore Account { get; }
    public RelayAsrClient Asr { get; }
    public OpsRefineClient Refine { get; }
    public ReferralStore Referral { get; }

    // Stores
    public DictionaryStore Dictionary { get; }
    public SnippetStore Snippets { get; }
    public HistoryStore History { get; }
    public DictionaryCandidates Candidates { get; }
    public StyleProfileStore StyleProfile { get; }
    public QuickPhraseStore Phrases { get; }
    public ClipboardHistoryStore ClipboardHistory { get; }
    public TransferHistoryStore TransferHistory { get; }
    public FailureRecovery FailureRecovery { get; }
    public AudioArchive AudioArchive { get; }
    public AppTonesStore AppTones { get; }
    public InjectionRouter Router { get; }
    public SceneModeResolver SceneModes { get; }
    public TextInjector Injector { get; }

    // Sync
    public DeviceRegistry Devices { get; }
    public DeviceLinkClient DeviceLink { get; }
    public ClipboardRelay ClipboardRelay { get; }
    public FileTransferClient FileTransfer { get; }
    public DnsSdDiscovery LanDiscovery { get; }
    public LanReceiver LanReceiver { get; }
    public DictionaryTermsSource DictionarySource { get; }
    public ProfileSync ProfileSync { get; }

    /// <summary>Per-send batches so two concurrent transfers never share a session.</summary>
    public FileSendBatch NewTransferBatch() => new(Api, FileTransfer, LanDiscovery, Identity.Fingerprint);

    /// <summary>One per recording, because the coordinator is a single-flight session. Wires the pure
    /// pipeline to whatever hud/popups the active shell provides.</summary>
    public DictationCoordinator CreateCoordinator(IHud hud, IPopups popups)
    {
        // Each call returns a new coordinator that shares the app-wide singletons; only the hud
        // and popups come from the caller, so different shells can drive the same pipeline.
        return new DictationCoordinator(new DictationDependencies
        {
            Audio = Audio,
            Asr = Asr,
            Refine = Refine,
            Quota = Account,
            Foreground = Foreground,
            FieldReader = FieldReader,
            Hud = hud,
            Popups = popups,
            Sounds = Sounds,
            Mute = Mute,
            Keyboard = Keyboard,
            Injector = Injector,
            Router = Router,
            SceneModes = SceneModes,
            Preferences = Preferences,
            Dictionary = Dictionary,
            Snippets = Snippets,
            History = History,
            Candidates = Candidates,
            StyleProfile = StyleProfile,
            FailureRecovery = FailureRecovery,
            AudioArchive = AudioArchive,
        });
    }

    // Clean exit restores the mic — loitering with the mic muted would itself break "I didn't know".
    public void Dispose()
    {
        // The sync loops are stopped first, so that no link, LAN or heartbeat work is still
        // running while the local resources below are being released.
        DeviceLink.Stop();
        LanReceiver.Stop();
        Devices.StopHeartbeat();
        Keyboard.Dispose();
        Audio.Dispose();
        // The mute is restored after audio capture has been disposed, and it blocks until it
        // finishes, so the restore has completed before the process exits.
        Mute.RestoreBlocking();
        Sounds.Dispose();
        FieldReader.Dispose();
        Clipboard.Dispose();
    }
}
