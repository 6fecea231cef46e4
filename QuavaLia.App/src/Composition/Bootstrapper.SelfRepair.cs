using System.Diagnostics;
using QuavaLia.App.Windows;
using QuavaLia.Core.Diagnostics;
using QuavaLia.Platform.Injection;
using QuavaLia.Platform.SystemIntegration;

namespace QuavaLia.App.Composition;

internal static partial class Bootstrapper
{
    /// <summary>The self-repair window (tray item, Snippets page): built on first use over the live services, then
    /// shown and run.</summary>
    static void OpenSelfRepair()
    {
        if (_services is not { } s) return;
        _selfRepair ??= new SelfRepairWindow(
            new SelfRepairEngine(new SelfRepairProbes
            {
                IsMicrophoneAllowed = () => MicrophonePrivacy.Check() == MicrophonePrivacyState.Allowed,
                IsHotkeyHealthy = () => s.Keyboard.IsHealthy,
                ReinstallHotkey = s.Keyboard.Reinstall,
                ResetAudio = s.Audio.Reset,
                SelectedMicId = () => s.Preferences.MicDeviceId,
                ListMicDevices = s.Audio.ListDevices,
                IsSignedIn = () => s.Account.IsSignedIn,
                MeasureServiceLatency = async () =>
                {
                    if (!s.Account.IsSignedIn) return null;
                    var clock = Stopwatch.StartNew();
                    await s.Api.FetchQuotaAsync().ConfigureAwait(false);
                    return clock.Elapsed;
                },
                CountOtherInstances = () =>
                {
                    var others = OtherInstances();
                    foreach (var p in others) p.Dispose();
                    return others.Length;
                },
                TerminateOtherInstances = () =>
                {
                    foreach (var p in OtherInstances())
                    {
                        using (p)
                        {
                            try { p.Kill(); }
                            catch (Exception ex) { AppLog.App.Warning(ex, "self repair: terminate {Pid} failed", p.Id); }
                        }
                    }
                },
                LastForeground = () => _lastForeground,
                SelfElevated = ForegroundContext.IsSelfElevated,
                Version = AppVersion.Current,
            }),
            s.Shell,
            text => s.Clipboard.SetText(text, false));
        _selfRepair.ShowAndRun();
    }
}
