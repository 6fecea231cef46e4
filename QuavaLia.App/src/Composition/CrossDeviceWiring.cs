/*
 * Links account sign-in state, the device link, the local clipboard, both file receivers and
 * profile sync through handlers attached once in the constructor. Signing in starts the LAN
 * receiver, registration, heartbeat, link and sync, and signing out stops them. Link readiness and
 * signals trigger pulls, and local copies are uploaded. Async work goes through Run, which logs
 * failures instead of propagating them.
 */
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Diagnostics;
using QuavaLia.Core.Sync;
using System.Runtime.InteropServices;

namespace QuavaLia.App.Composition;

/// <summary>
/// Cross-device wiring — connects sign-in/out, the signed-in device link's readiness and signals, clipboard
/// relay, file transfer and profile sync.
/// </summary>
internal sealed class CrossDeviceWiring
{
    private readonly AppServices _s;
    private readonly IPopups _popups;
    /// <summary>
    /// Count of files in the current burst, paired with _lastReceivedAt; both are guarded by
    /// _receivedLock because relay and LAN receipts arrive from different event sources.
    /// </summary>
    private int _receivedInBatch;
    private readonly object _receivedLock = new();
    private DateTimeOffset _lastReceivedAt;

    [DllImport("user32.dll")]
    private static extern uint GetClipboardSequenceNumber();

    public CrossDeviceWiring(AppServices services, IPopups popups)
    {
        _s = services;
        _popups = popups;

        _s.Account.SignedInChanged += OnSignedInChanged;
        _s.Devices.Revoked += _s.Account.SignOut;

        _s.DeviceLink.Ready += () =>
        {
            // On readiness, the clipboard and phrases are pulled only while relay is enabled;
            // pending files are pulled regardless.
            if (_s.ClipboardRelay.Enabled)
            {
                PullClipboard();
                PullPhrases();
            }
            PullFiles();
        };
        _s.DeviceLink.ClipboardSignal += PullClipboard;
        _s.DeviceLink.TransferSignal += PullFiles;
        _s.DeviceLink.FallbackPull += () => { PullClipboard(); PullFiles(); };
        // Resume forces a reconnect, while a network change lets the link decide whether one is
        // needed.
        _s.SystemEvents.Resumed += () => _s.DeviceLink.Reconnect(force: true);
        _s.SystemEvents.NetworkChanged += () => _s.DeviceLink.Reconnect(force: false);

        _s.Clipboard.TextCopied += OnLocalCopy;

        _s.FileTransfer.FileReceived += file => OnFileReceived(file, TransferRoute.Relay);
        // LAN receipts are named by looking up the sender's device; an unknown name becomes an
        // empty string before recording.
        _s.LanReceiver.FileReceived += file => Run(async () =>
        {
            var fromName = await DeviceNameAsync(file.FromDeviceId).ConfigureAwait(false) ?? "";
            OnFileReceived(file with { FromDeviceName = fromName }, TransferRoute.Lan);
        });

        // Saves made while remote terms are being applied are not reported back to sync.
        _s.Dictionary.Changed += () => { if (!_s.DictionarySource.IsApplyingRemote) _s.ProfileSync.NoteDictionaryChanged(); };
        _s.Dictionary.TermsRemoved += removed => _s.ProfileSync.NoteDictionaryRemoved(removed);
        _s.Phrases.LocallyChanged += (before, after) => _s.ProfileSync.NotePhrasesChanged(before, after);

        _s.Preferences.PropertyChanged += OnPrefsChanged;

        _s.ClipboardRelay.Enabled = _s.Preferences.CrossDevicePaste;
        _s.Clipboard.Start();

        // If already signed in at construction, start now, since SignedInChanged only reports
        // later changes.
        if (_s.Account.IsSignedIn)
        {
            StartSignedIn();
        }
    }

    private void OnSignedInChanged()
    {
        if (_s.Account.IsSignedIn)
        {
            StartSignedIn();
        }
        else
        {
            StopSignedOut();
        }
    }

    private void OnFileReceived(ReceivedFile file, string route)
    {
        lock (_receivedLock)
        {
            var now = DateTimeOffset.UtcNow;
            // A receipt within 15 seconds of the previous one extends the batch, otherwise it
            // starts a new one: files at 0 s, 10 s and 30 s give counts 1, 2, 1. The first receipt
            // compares against the default timestamp and gets 1.
            _receivedInBatch = (now - _lastReceivedAt) < TimeSpan.FromSeconds(15) ? _receivedInBatch + 1 : 1;
            _lastReceivedAt = now;

            _s.TransferHistory.RecordReceived(
                file.TransferId,
                file.Path,
                System.IO.Path.GetFileName(file.Path),
                file.Size,
                file.FromDeviceId,
                file.FromDeviceName,
                route);

            _popups.ShowFileReceived(file.Path, file.FromDeviceName, _receivedInBatch);
        }
    }

    private void StartSignedIn()
    {
        // Steps run in order in one background task: the LAN receiver's start result sets
        // DirectTransfer, and the device is registered before the heartbeat and link start.
        // Dictionary and phrase sync follow; a failure skips the remaining steps and is only
        // logged.
        Run(async () =>
        {
            _s.Devices.DirectTransfer = _s.LanReceiver.Start(_s.Devices.LocalName);
            await _s.Devices.EnsureRegisteredAsync().ConfigureAwait(false);
            _s.Devices.StartHeartbeat();
            _s.DeviceLink.Start();
            await _s.ProfileSync.SyncDictionaryAsync().ConfigureAwait(false);
            await _s.ProfileSync.PullPhrasesAsync(force: true).ConfigureAwait(false);
        });
        _s.Account.Refresh();
    }

    private void StopSignedOut()
    {
        _s.LanReceiver.Stop();
        _s.Devices.DirectTransfer = false;
        _s.DeviceLink.Stop();
        _s.Devices.StopHeartbeat();
        _s.Devices.Reset();
    }

    private void OnPrefsChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(Core.Storage.Preferences.CrossDevicePaste):
                _s.ClipboardRelay.Enabled = _s.Preferences.CrossDevicePaste;
                // Turning relay on while signed in pulls the current remote clipboard right away.
                if (_s.Preferences.CrossDevicePaste && _s.Account.IsSignedIn)
                {
                    PullClipboard();
                }
                break;

            case nameof(Core.Storage.Preferences.DictCloudSync):
                // Only enabling a sync preference triggers a sync here; disabling it does nothing
                // in this handler.
                if (_s.Preferences.DictCloudSync) Run(() => _s.ProfileSync.SyncDictionaryAsync());
                break;

            case nameof(Core.Storage.Preferences.PhraseCloudSync):
                if (_s.Preferences.PhraseCloudSync) Run(() => _s.ProfileSync.PullPhrasesAsync(force: true));
                break;
        }
    }

    private void OnLocalCopy(string text)
    {
        // Every local copy is recorded in history; upload needs both sign-in and relay enabled.
        _s.ClipboardHistory.Record(text);
        if (_s.Account.IsSignedIn && _s.ClipboardRelay.Enabled)
        {
            Run(() => _s.ClipboardRelay.UploadAsync(text));
        }
    }

    private void PullClipboard()
    {
        if (!_s.ClipboardRelay.Enabled) return;

        Run(async () =>
        {
            // The sequence number taken before the pull lets the relay check, through
            // clipboardUnchanged, whether a local copy happened while the pull was in flight.
            var before = GetClipboardSequenceNumber();
            var item = await _s.ClipboardRelay.PullAsync(clipboardUnchanged: () => GetClipboardSequenceNumber() == before)
                .ConfigureAwait(false);
            if (item is null) return;

            // NoteSelfWrite is called before SetText so the watcher is told of the write before it
            // happens.
            _s.Clipboard.NoteSelfWrite();
            _s.Clipboard.SetText(item.Content, false);
            _s.ClipboardHistory.Record(item.Content, fromDeviceId: item.FromDeviceId);
            await ResolveDeviceNameAsync(item.FromDeviceId).ConfigureAwait(false);
        });
    }

    private async Task ResolveDeviceNameAsync(string deviceId)
    {
        var name = await DeviceNameAsync(deviceId).ConfigureAwait(false);
        if (!string.IsNullOrEmpty(name))
        {
            _s.ClipboardHistory.SetDeviceName(name, deviceId);
        }
    }

    private async Task<string?> DeviceNameAsync(string deviceId)
    {
        if (string.IsNullOrEmpty(deviceId)) return null;

        // Checks the cached device list first and refreshes from the service only on a miss;
        // returns null for an empty id, an unknown device or an empty name.
        var device = _s.Devices.Devices.FirstOrDefault(d => d.DeviceId == deviceId);
        device ??= (await _s.Devices.RefreshAsync().ConfigureAwait(false))?
            .FirstOrDefault(d => d.DeviceId == deviceId);
        return string.IsNullOrEmpty(device?.Name) ? null : device.Name;
    }

    private void PullPhrases()
    {
        Run(() => _s.ProfileSync.PullPhrasesAsync());
    }

    private void PullFiles()
    {
        Run(() => _s.FileTransfer.PullAsync());
    }

    private static void Run(Func<Task> work)
    {
        // Fire-and-forget: the caller returns at once, and separate Run calls have no ordering
        // between them.
        _ = Task.Run(async () =>
        {
            try
            {
                await work().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                AppLog.App.Warning(ex, "cross-device: background task failed");
            }
        });
    }
}
