/*
 * Runs six checks in a fixed order: microphone permission, hotkey, audio reset, service latency,
 * duplicate instances and elevated foreground window. Every check goes through probes injected via
 * SelfRepairProbes. Each step moves from Pending through Running to Passed, Warning or Failed by
 * way of Set, which replaces the step record under the lock and raises Changed. A plain-text
 * report is rebuilt from the probes and step results when a run ends and after
 * TerminateDuplicates. All waiting goes through an injectable delay function.
 */
using System.Linq;
using System.Text;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Localization;
using QuavaLia.Core.Net;

namespace QuavaLia.Core.Diagnostics;

/// <summary>
/// Immutable step record. Set swaps in a modified copy, so a list already returned by Steps never
/// changes under its reader.
/// </summary>
public sealed record RepairStep(int Id, string Title, RepairStepState State, string Message, RepairFix Fix);

/// <summary>
/// Every member is required, so an object initializer must assign each one.
/// </summary>
public sealed class SelfRepairProbes
{
    public required Func<bool> IsMicrophoneAllowed { get; init; }
    /// <summary>
    /// Required only forces assignment, not a non-null value. A null here makes step 2 Failed and
    /// the report show the hotkey as abnormal.
    /// </summary>
    public required Func<bool> IsHotkeyHealthy { get; init; }
    public required Action ReinstallHotkey { get; init; }
    /// <summary>
    /// A null here marks step 3 Failed without touching audio.
    /// </summary>
    public required Action ResetAudio { get; init; }
    /// <summary>
    /// An empty id means the default device in step 3's message.
    /// </summary>
    public required Func<string> SelectedMicId { get; init; }
    public required Func<IReadOnlyList<MicDevice>> ListMicDevices { get; init; }
    public required Func<bool> IsSignedIn { get; init; }
    /// <summary>测一次服务端往返耗时；返回 null 时按未登录处理。</summary>
    public required Func<Task<TimeSpan?>> MeasureServiceLatency { get; init; }
    /// <summary>除自己以外的实例数。</summary>
    public required Func<int> CountOtherInstances { get; init; }
    public required Action TerminateOtherInstances { get; init; }
    /// <summary>最近的前台应用上下文；IsElevated=true 说明前台窗口是管理员权限
    /// （UIPI 下本应用的注入按键、热键会被静默丢弃）。</summary>
    public required Func<AppContextSnapshot> LastForeground { get; init; }
    /// <summary>本应用自身是否以管理员运行——是的话跳过那条 UIPI 警告。</summary>
    public required bool SelfElevated { get; init; }
    public required AppVersion Version { get; init; }
}

/// <summary>
/// 功能自检与自愈。探针和入口操作注入进来，引擎本身平台无关、全部可测。
/// </summary>
public sealed class SelfRepairEngine
{
    /// <summary>
    /// Only latencies strictly above 3 s give a Warning, so exactly 3 s still passes.
    /// </summary>
    public static readonly TimeSpan SlowServiceThreshold = TimeSpan.FromSeconds(3);

    private readonly SelfRepairProbes _probes;
    /// <summary>
    /// Every pause in the checks goes through this function. The default is Task.Delay, and tests
    /// can pass one that completes at once.
    /// </summary>
    private readonly Func<TimeSpan, Task> _delay;
    private readonly object _lock = new();
    /// <summary>
    /// Replaced by a fresh list at the start of each run. Set then edits entries in place.
    /// </summary>
    private List<RepairStep> _steps = [];
    private bool _isRunning;
    private string _report = "";
    /// <summary>
    /// Count of other instances from the last check. It is reset to 0 when a run starts and after
    /// TerminateDuplicates.
    /// </summary>
    private int _duplicateCount;

    public SelfRepairEngine(SelfRepairProbes probes, Func<TimeSpan, Task>? delay = null)
    {
        _probes = probes;
        _delay = delay ?? (d => Task.Delay(d));
    }

    /// <summary>
    /// Returns a copy, so callers can enumerate it without holding the lock.
    /// </summary>
    public IReadOnlyList<RepairStep> Steps { get { lock (_lock) return [.. _steps]; } }
    public bool IsRunning { get { lock (_lock) return _isRunning; } }
    public string Report { get { lock (_lock) return _report; } }
    /// <summary>最近一轮检测到的重复实例数；界面据此决定是否显示"结束重复实例"按钮。</summary>
    public int DuplicateInstanceCount { get { lock (_lock) return _duplicateCount; } }
    /// <summary>
    /// Raised outside the lock, on whatever thread made the change. Because of
    /// ConfigureAwait(false), that may not be the thread that started the run.
    /// </summary>
    public event Action? Changed;

    public async Task RunAsync()
    {
        lock (_lock)
        {
            // A second call during a run returns at once and does not wait for the first run to
            // finish.
            if (_isRunning) return;
            _isRunning = true;
            _duplicateCount = 0;
            // Ids 1–6 are the keys Set looks up, so each check must use the id matching its
            // position here.
            _steps =
            [
                new(1, L.RepairStepPermissions, RepairStepState.Pending, "", RepairFix.None),
                new(2, L.RepairStepHotkey, RepairStepState.Pending, "", RepairFix.None),
                new(3, L.RepairStepAudio, RepairStepState.Pending, "", RepairFix.None),
                new(4, L.RepairStepService, RepairStepState.Pending, "", RepairFix.None),
                new(5, L.RepairStepInstances, RepairStepState.Pending, "", RepairFix.None),
                new(6, L.RepairStepElevatedWindow, RepairStepState.Pending, "", RepairFix.None),
            ];
        }
        Changed?.Invoke();

        // The checks run strictly one after another. Steps 5 and 6 are synchronous.
        try
        {
            await CheckMicrophoneAsync().ConfigureAwait(false);
            await RepairHotkeyAsync().ConfigureAwait(false);
            await ResetAudioAsync().ConfigureAwait(false);
            await CheckServiceAsync().ConfigureAwait(false);
            CheckDuplicateInstances();
            CheckForegroundElevation();
        }
        finally
        {
            // The finally clears the running flag and builds a report even when a probe throws.
            // The exception still reaches the caller.
            lock (_lock) { _report = BuildReport(); _isRunning = false; }
            Changed?.Invoke();
        }
    }

    /// <summary>一键结束重复实例，并把第 5 步标为通过、刷新报告。</summary>
    public void TerminateDuplicates()
    {
        // The probe runs outside the lock. If it throws, the count, step 5 and the report stay
        // unchanged.
        _probes.TerminateOtherInstances();
        lock (_lock) { _duplicateCount = 0; }
        // Set is called outside the locked blocks because it raises Changed after releasing the
        // lock.
        Set(5, RepairStepState.Passed, L.RepairInstancesTerminated);
        lock (_lock) { _report = BuildReport(); }
        Changed?.Invoke();
    }

    private async Task CheckMicrophoneAsync()
    {
        Set(1, RepairStepState.Running, "");
        // Keeps step 1 in Running for 150 ms before its result is set.
        await _delay(TimeSpan.FromMilliseconds(150)).ConfigureAwait(false);
        if (_probes.IsMicrophoneAllowed())
            Set(1, RepairStepState.Passed, L.RepairPermMicGranted);
        else
        {
            var msg = L.RepairPermMissing(L.RepairPermMic) + "\n" + L.RepairAdviceMic;
            // This is the only check that attaches a fix action, pointing at microphone settings.
            Set(1, RepairStepState.Warning, msg, RepairFix.OpenMicrophoneSettings);
        }
    }

    private async Task RepairHotkeyAsync()
    {
        Set(2, RepairStepState.Running, "");
        await _delay(TimeSpan.FromMilliseconds(150)).ConfigureAwait(false);
        // A null probe fails the step without attempting a reinstall.
        if (_probes.IsHotkeyHealthy is null)
        {
            Set(2, RepairStepState.Failed, L.RepairHotkeyNoManager);
            return;
        }
        if (_probes.IsHotkeyHealthy()) { Set(2, RepairStepState.Passed, L.RepairHotkeyHealthy); return; }
        // An unhealthy hotkey is reinstalled once and checked again after 600 ms. A second
        // unhealthy result is Failed and is not retried.
        _probes.ReinstallHotkey();
        await _delay(TimeSpan.FromMilliseconds(600)).ConfigureAwait(false);
        if (_probes.IsHotkeyHealthy())
            Set(2, RepairStepState.Passed, L.RepairHotkeyReinstalled);
        else
            Set(2, RepairStepState.Failed, L.RepairHotkeyReinstallFailed);
    }

    private async Task ResetAudioAsync()
    {
        Set(3, RepairStepState.Running, "");
        if (_probes.ResetAudio is null)
        {
            Set(3, RepairStepState.Failed, L.RepairAudioNoRecorder);
            return;
        }
        // Without microphone permission, audio is not reset and the step becomes a Warning, not a
        // failure.
        if (!_probes.IsMicrophoneAllowed())
        {
            Set(3, RepairStepState.Warning, L.RepairAudioNoPermission);
            return;
        }
        _probes.ResetAudio();
        await _delay(TimeSpan.FromMilliseconds(500)).ConfigureAwait(false);
        var id = _probes.SelectedMicId();
        // An empty id gives the default-device text, an id missing from the list gives the
        // missing-device text, and otherwise the device name is used. The step passes in all three
        // cases.
        var name = id.Length == 0
            ? L.RepairAudioDefaultDevice
            : _probes.ListMicDevices().FirstOrDefault(d => d.Id == id)?.Name ?? L.RepairAudioDeviceMissing;
        Set(3, RepairStepState.Passed, L.RepairAudioReset(name));
    }

    private async Task CheckServiceAsync()
    {
        Set(4, RepairStepState.Running, "");
        // When not signed in, the network probe is skipped entirely.
        if (!_probes.IsSignedIn()) { Set(4, RepairStepState.Warning, L.RepairServiceNotSignedIn); return; }
        try
        {
            // A null latency is reported exactly like not being signed in.
            if (await _probes.MeasureServiceLatency().ConfigureAwait(false) is not { } latency)
            {
                Set(4, RepairStepState.Warning, L.RepairServiceNotSignedIn);
                return;
            }
            // Rounding is only for display. For example, 2999.6 ms shows as 3000 and still passes,
            // because the threshold compares the unrounded value.
            var ms = (int)Math.Round(latency.TotalMilliseconds);
            if (latency > SlowServiceThreshold)
                Set(4, RepairStepState.Warning, L.RepairServiceSlow(ms));
            else
                Set(4, RepairStepState.Passed, L.RepairServiceOK(ms));
        }
        catch (OpsException e) when (e.IsUnauthorized)
        {
            // The filter catches unauthorized errors first, so they become a Warning instead of
            // reaching the general catch.
            Set(4, RepairStepState.Warning, L.RepairServiceAuthExpired);
        }
        catch (Exception e)
        {
            // For an OpsException, the server's message is preferred, with a status-based text as
            // fallback. Other exceptions use their own Message.
            var msg = e is OpsException o ? o.ServerMessage ?? L.OpsErrorServer(o.Status) : e.Message;
            Set(4, RepairStepState.Failed, L.RepairServiceUnreachable(msg));
        }
    }

    private void CheckDuplicateInstances()
    {
        Set(5, RepairStepState.Running, "");
        int count = _probes.CountOtherInstances();
        // The count is stored before the step is set, so a Changed handler already sees it.
        lock (_lock) { _duplicateCount = count; }
        if (count == 0)
        {
            Set(5, RepairStepState.Passed, L.RepairInstancesSingle);
        }
        else
        {
            Set(5, RepairStepState.Warning, L.RepairInstancesDuplicate(count));
        }
    }

    /// <summary>UIPI：未提权进程不能向管理员窗口发按键，键盘钩子事件也会被系统丢弃。
    /// 症状是"前台在记事本能打字，到管理员窗口就没反应"。</summary>
    private void CheckForegroundElevation()
    {
        Set(6, RepairStepState.Running, "");
        // When the app itself is elevated, the foreground snapshot is never consulted.
        if (_probes.SelfElevated)
        {
            Set(6, RepairStepState.Passed, L.RepairElevatedSelf);
            return;
        }
        var ctx = _probes.LastForeground();
        if (!ctx.IsElevated)
        {
            Set(6, RepairStepState.Passed, L.RepairElevatedNone);
            return;
        }
        // An app name, when present, is wrapped around the detail text. Otherwise the detail
        // stands alone.
        var msg = ctx.AppName.Length > 0
            ? L.RepairElevatedWindowApp(ctx.AppName, L.RepairElevatedWindowDetail)
            : L.RepairElevatedWindowDetail;
        Set(6, RepairStepState.Warning, msg);
    }

    private void Set(int id, RepairStepState state, string message, RepairFix fix = RepairFix.None)
    {
        lock (_lock)
        {
            // An unknown id is silently ignored. Id and Title are kept in the replacement record.
            int i = _steps.FindIndex(s => s.Id == id);
            if (i < 0) return;
            _steps[i] = _steps[i] with { State = state, Message = message, Fix = fix };
        }
        Changed?.Invoke();
    }

    /// <summary>复制到剪贴板的诊断报告。</summary>
    private string BuildReport()
    {
        // This is called with _lock held, so every probe it invokes runs inside the lock.
        var v = _probes.Version;
        var sb = new StringBuilder();
        sb.Append("流声AI输入法 诊断报告\n");
        sb.Append("版本: ").Append(v.Marketing).Append(" (").Append(v.Build.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append(")\n");
        sb.Append("麦克风: ").Append(_probes.IsMicrophoneAllowed() ? "已授权" : "未授权").Append('\n');
        // A null hotkey probe reads as abnormal instead of throwing.
        sb.Append("热键通道: ").Append(_probes.IsHotkeyHealthy?.Invoke() == true ? "正常" : "异常").Append('\n');
        sb.Append("登录状态: ").Append(_probes.IsSignedIn() ? "已登录" : "未登录").Append('\n');
        sb.Append("管理员运行: ").Append(_probes.SelfElevated ? "是" : "否");
        foreach (var s in _steps)
        {
            var tag = s.State switch
            {
                RepairStepState.Passed => "[正常]",
                RepairStepState.Warning => "[注意]",
                RepairStepState.Failed => "[失败]",
                _ => null,
            };
            // Steps still Pending or Running get no tag and are left out of the report, for
            // example after a probe throws mid-run.
            if (tag is not null) sb.Append('\n').Append(tag).Append(' ').Append(s.Title).Append(": ").Append(s.Message);
        }
        return sb.ToString();
    }
}
