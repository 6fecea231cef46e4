using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Account;
using QuavaLia.Core.AppMap;
using QuavaLia.Core.Storage;
using QuavaLia.Core.Sync;
using QuavaLia.Core.Text;

namespace QuavaLia.App.Prefs;

/// Bundles up the services the preferences panel needs, so call sites and tests don't have to
/// thread a long parameter list.
public sealed record PreferencesServices(
    Preferences Prefs,
    AccountStore Account,
    ReferralStore Referral,
    DeviceRegistry Devices,
    Func<FileSendBatch> NewTransferBatch,
    TransferHistoryStore TransferHistory,
    ProfileSync ProfileSync,
    HistoryStore History,
    AudioArchive AudioArchive,
    DictionaryStore Dictionary,
    DictionaryCandidates Candidates,
    StyleProfileStore Style,
    IKeyboardSource Keyboard,
    IAudioCapture Audio,
    IStartupRegistration Startup,
    IShell Shell,
    IDeviceIdentity Identity,
    IClipboardService Clipboard,
    Action<bool> SetHotkeyCapturing,
    Action CheckForUpdates,
    AppTonesStore AppTones)
{ }
