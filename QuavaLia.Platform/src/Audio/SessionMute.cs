using System.Collections.Concurrent;
using System.Runtime.Versioning;
using System.Text.Json;
using NAudio.CoreAudioApi;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Diagnostics;
using QuavaLia.Core.Storage;

namespace QuavaLia.Platform.Audio;

/// <summary>
/// "Mute while dictating": silences other processes' audio sessions on every active output and un-mutes
/// exactly those afterwards. The sessions are written to a journal before they are muted, so a crash
/// cannot leave them muted: the next start restores them. COM work runs on one worker thread.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class SessionMute : ISystemMute
{
    private static readonly TimeSpan BlockingLimit = TimeSpan.FromSeconds(2);

    private readonly MuteJournal _journal;
    private readonly BlockingCollection<Action> _work = new();
    private readonly List<SimpleAudioVolume> _muted = []; // worker thread only

    public SessionMute(AppPaths paths)
    {
        _journal = new MuteJournal(paths.MuteJournalFile);
        var worker = new Thread(WorkLoop) { IsBackground = true, Name = "session-mute" };
        worker.SetApartmentState(ApartmentState.MTA);
        worker.Start();
    }

    public void MuteOthers() => _work.Add(DoMute);

    public void Restore() => _work.Add(DoRestore);

    public void RecoverFromCrash() => _work.Add(DoRecover);

    /// <summary>Restores before returning (at exit), bounded to a couple of seconds.</summary>
    public void RestoreBlocking()
    {
        using var done = new ManualResetEventSlim();
        _work.Add(() =>
        {
            DoRestore();
            done.Set();
        });
        done.Wait(BlockingLimit);
    }

    private void WorkLoop()
    {
        foreach (var action in _work.GetConsumingEnumerable())
        {
            try { action(); }
            catch (Exception e) { AppLog.App.Warning("session mute failed: {Error}", e.GetType().Name); }
        }
    }

    private void DoMute()
    {
        if (_muted.Count > 0) return;
        int self = Environment.ProcessId;
        var targets = new List<(string Id, SimpleAudioVolume Volume)>();
        ForEachSession(session =>
        {
            if (session.IsSystemSoundsSession || session.GetProcessID == self) return;
            var volume = session.SimpleAudioVolume;
            if (!volume.Mute) targets.Add((session.GetSessionIdentifier, volume));
        });
        if (targets.Count == 0) return;

        _journal.Write(targets.Select(t => t.Id).Distinct());
        foreach (var (_, volume) in targets)
        {
            try
            {
                volume.Mute = true;
                _muted.Add(volume);
            }
            catch (Exception e)
            {
                AppLog.App.Warning("muting a session failed: {Error}", e.GetType().Name);
            }
        }
    }

    private void DoRestore()
    {
        foreach (var volume in _muted)
        {
            try
            {
                if (volume.Mute) volume.Mute = false;
            }
            catch (Exception e)
            {
                AppLog.App.Warning("un-muting a session failed: {Error}", e.GetType().Name);
            }
        }
        _muted.Clear();
        _journal.Delete();
    }

    private void DoRecover()
    {
        var ids = _journal.Read();
        if (ids.Count == 0) return;
        AppLog.App.Information("restoring {Count} sessions muted by a previous run", ids.Count);
        ForEachSession(session =>
        {
            if (!ids.Contains(session.GetSessionIdentifier)) return;
            var volume = session.SimpleAudioVolume;
            if (volume.Mute) volume.Mute = false;
        });
        _journal.Delete();
    }

    private static void ForEachSession(Action<AudioSessionControl> visit)
    {
        using var enumerator = new MMDeviceEnumerator();
        foreach (var device in enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active))
        {
            try
            {
                var manager = device.AudioSessionManager;
                manager.RefreshSessions();
                var sessions = manager.Sessions;
                for (int i = 0; i < sessions.Count; i++)
                {
                    try { visit(sessions[i]); }
                    catch (Exception e) { AppLog.App.Warning("audio session skipped: {Error}", e.GetType().Name); }
                }
            }
            catch (Exception e)
            {
                AppLog.App.Warning("audio sessions of an output unavailable: {Error}", e.GetType().Name);
            }
        }
    }
}

/// <summary>The session identifiers muted by this app, on disk while they are muted.</summary>
internal sealed class MuteJournal(string path)
{
    public void Write(IEnumerable<string> sessionIds)
    {
        var tmp = path + ".tmp";
        File.WriteAllText(tmp, JsonSerializer.Serialize(sessionIds.ToArray()));
        File.Move(tmp, path, overwrite: true);
    }

    public HashSet<string> Read()
    {
        try
        {
            if (!File.Exists(path)) return [];
            return new HashSet<string>(JsonSerializer.Deserialize<string[]>(File.ReadAllText(path)) ?? [], StringComparer.Ordinal);
        }
        catch (Exception e) when (e is IOException or JsonException or UnauthorizedAccessException)
        {
            return [];
        }
    }

    public void Delete()
    {
        try { File.Delete(path); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
    }
}
