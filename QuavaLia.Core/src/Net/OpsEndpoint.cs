/*
 * Decides whether requests go to the primary or the backup ops base, switching to the backup after
 * repeated primary trouble and back after a fast primary success. Callers take a base from
 * PickRequestBase, send the request, then report the outcome for that same base through
 * NoteConnectFailure, NoteServiceFailure, NoteConnectOk or NoteSuccess; reports for any
 * non-primary base are dropped. One lock guards the flag and every counter. Each switch in either
 * direction rewrites the persist file, which the next instance reads back at construction.
 * IsPrimary compares against the current static PrimaryBase, so overrides loaded after requests
 * begin change which reports count.
 */
using System.Text.Json.Nodes;
using QuavaLia.Core.Diagnostics;

namespace QuavaLia.Core.Net;

/// <summary>运维端点:主端点 + 备份端点的选取状态机。</summary>
///
/// <remarks>
/// <para>连接级失败(拒绝/超时/证书,之前<b>完全没交换过字节</b>)走 <see cref="NoteConnectFailure"/> 计数;
/// 成功的响应走 <see cref="NoteSuccess"/> 清零。</para>
///
/// <para>切换算法:连续 <see cref="FailThreshold"/> 次连接级失败 → 切备份。在备份上发<b>有界探测</b>
/// (≤1 次/分钟),探测通(任一次请求成功)即回切主。</para>
///
/// <para>瞬时网络抖动防误切:连接失败计数带 60s 失败窗口——窗口内才累积,静默超过窗口自动清零。
/// 两次抖动分散在分钟级不会误切;真故障(连续多次)秒级累积,照常切换。</para>
///
/// <para>另:灰色故障(握手通/服务吞帧)走 <see cref="NoteServiceFailure"/>;
/// 慢但成功(≥900ms)走 <see cref="NoteSuccess"/> 的 elapsedMs 参数——连续 3 次慢但成功也切备份。</para>
///
/// <para><b>切换经验持久化</b>:切换时写磁盘,启动直接读回上次结论跳过主端点探活。</para>
/// </remarks>
public sealed class OpsEndpoint(string? persistPath, TimeProvider? time = null)
{
    public const string BackupHost = "203.0.113.10";

    public static Uri PrimaryBase { get; private set; } = new("https://ops.example");

    /// <summary>备份端点(固定 IP)。</summary>
    public static Uri BackupBase { get; private set; } = new("https://203.0.113.10");

    /// <summary>Reads the <c>KEY=VALUE</c> lines of the app's <c>config/.env</c> once at start:
    /// <c>OPS_BASE_URL</c> and <c>OPS_BACKUP_URL</c> replace the primary and the backup base.</summary>
    public static void LoadOverrides(string envFile)
    {
        if (!File.Exists(envFile)) return;
        foreach (var line in File.ReadAllLines(envFile))
        {
            var eq = line.IndexOf('=');
            // Skips lines without '=', lines whose key would be empty (an '=' in column 0), and
            // lines starting with '#' after leading spaces, even if they contain '='.
            if (eq <= 0 || line.TrimStart().StartsWith('#')) continue;
            var value = line[(eq + 1)..].Trim().Trim('"');
            switch (line[..eq].Trim())
            {
                case "OPS_BASE_URL": PrimaryBase = new Uri(value); break;
                case "OPS_BACKUP_URL": BackupBase = new Uri(value); break;
            }
        }
    }

    /// <summary>
    /// A switch needs 2 connect failures, 3 service failures or 3 slow successes, each counted
    /// separately and reset once more than FailWindow passes between hits.
    /// </summary>
    private const int FailThreshold = 2;
    private const int ServiceFailThreshold = 3;
    private const double SlowMs = 900;
    private const int SlowThreshold = 3;

    /// <summary>累积失败需在此窗口内发生才算连续(静默超过即清零,防远间隔的瞬时抖动攒成误切)。</summary>
    private static readonly TimeSpan FailWindow = TimeSpan.FromSeconds(60);

    private static readonly TimeSpan ProbeInterval = TimeSpan.FromSeconds(60);

    private readonly string? _persistPath = persistPath;
    private readonly TimeProvider _time = time ?? TimeProvider.System;
    private readonly object _lock = new();

    /// <summary>
    /// On a persisted backup conclusion the instance starts on backup, and because _lastProbeAt
    /// starts at MinValue the first PickRequestBase call probes the primary at once.
    /// </summary>
    private bool _onBackup = LoadPersisted(persistPath);
    /// <summary>
    /// Each counter has its own last-hit timestamp so that each FailWindow reset is independent.
    /// </summary>
    private int _consecutiveFails;
    private DateTimeOffset _lastFailAt = DateTimeOffset.MinValue;
    private int _serviceFails;
    private DateTimeOffset _lastServiceFailAt = DateTimeOffset.MinValue;
    private DateTimeOffset _lastProbeAt = DateTimeOffset.MinValue;
    private int _slowHits;
    private DateTimeOffset _lastSlowAt = DateTimeOffset.MinValue;

    /// <summary>当前端点是否已切到备份端点。</summary>
    public bool IsOnBackup { get { lock (_lock) return _onBackup; } }

    /// <summary>
    /// 该请求应走的端点。主态恒走主;备份态下平时走备份,每隔 60s 放一次主做探测
    /// (这次若成功,<see cref="NoteSuccess"/> 会自动切回主)。
    /// </summary>
    public Uri PickRequestBase()
    {
        lock (_lock)
        {
            if (!_onBackup)
                return PrimaryBase;

            var now = _time.GetUtcNow();
            // With the last probe at t=0, a call at t=30s gets the backup and a call at t=61s
            // becomes the next probe.
            if (now - _lastProbeAt < ProbeInterval)
                return BackupBase;

            // The probe time is stamped before the outcome is known, so other callers in the next
            // 60s keep getting the backup even while the probe is in flight.
            _lastProbeAt = now;
            return PrimaryBase;
        }
    }

    /// <summary>一次<b>连接级</b>失败(TCP/TLS/超时):零字节交换,端点连不上,值得切走。</summary>
    public void NoteConnectFailure(Uri @base)
    {
        if (!IsPrimary(@base)) return;

        lock (_lock)
        {
            var now = _time.GetUtcNow();
            // Failures at t=0 and t=70s reset then count to 1, so there is no switch; failures at
            // t=0 and t=30s reach 2 and switch.
            if (now - _lastFailAt > FailWindow) _consecutiveFails = 0;
            _lastFailAt = now;
            _consecutiveFails++;

            // While already on backup, failed probes still raise the counter but do not switch or
            // persist again.
            if (!_onBackup && _consecutiveFails >= FailThreshold)
            {
                SwitchToBackup(now);
                AppLog.Asr.Information(
                    "endpoint: 主端点连续 {Count} 次连接失败 → 切换备份端点", _consecutiveFails);
            }
        }
    }

    /// <summary>
    /// 一次<b>服务级</b>失败:握手通/字节进了/服务没回应。
    /// 与<see cref="NoteConnectFailure"/>分立计数(防瞬时抖动误切),同样只对主端点计。
    /// </summary>
    public void NoteServiceFailure(Uri @base)
    {
        if (!IsPrimary(@base)) return;

        lock (_lock)
        {
            var now = _time.GetUtcNow();
            if (now - _lastServiceFailAt > FailWindow) _serviceFails = 0;
            _lastServiceFailAt = now;
            _serviceFails++;

            if (!_onBackup && _serviceFails >= ServiceFailThreshold)
            {
                SwitchToBackup(now);
                AppLog.Asr.Information(
                    "endpoint: 主端点连续 {Count} 次服务级失败(握手通/流不通)→ 切换备份端点", _serviceFails);
            }
        }
    }

    /// <summary>一次<b>握手已通</b>:连接级计数清零(但主/备切换只有真成功才能做)。</summary>
    public void NoteConnectOk(Uri @base)
    {
        if (!IsPrimary(@base)) return;
        // Only the connect counter resets; service and slow counts are left as they are.
        lock (_lock) _consecutiveFails = 0;
    }

    /// <summary>一次成功:计数清零;备份态下即表示主端点已恢复,回切。</summary>
    public void NoteSuccess(Uri @base, double elapsedMs = -1)
    {
        if (!IsPrimary(@base)) return;

        lock (_lock)
        {
            // Every primary success, slow or fast, clears both failure counters.
            _consecutiveFails = 0;
            _serviceFails = 0;

            // 慢但成功(≥900ms):累积计数,连续 3 次即切备份
            var now = _time.GetUtcNow();
            // The default elapsedMs of -1 falls into the fast branch, so callers that pass no
            // timing count as fast successes.
            if (elapsedMs >= SlowMs)
            {
                if (now - _lastSlowAt > FailWindow) _slowHits = 0;
                _lastSlowAt = now;
                _slowHits++;
                if (!_onBackup && _slowHits >= SlowThreshold)
                {
                    SwitchToBackup(now);
                    AppLog.Asr.Information(
                        "endpoint: 主端点连续 {Count} 次慢但成功({Ms}ms ≥ 900ms)→ 切换备份端点",
                        _slowHits, (int)elapsedMs);
                }
            }
            else
            {
                _slowHits = 0;
                // Switching back happens only in this fast branch, so a probe that succeeds but
                // takes at least 900ms adds a slow hit instead.
                if (_onBackup)
                {
                    _onBackup = false;
                    AppLog.Asr.Information("endpoint: 主端点恢复 → 回切主");
                    Persist();
                }
            }
        }
    }

    /// <summary>主端点判定:只认规范化后的 scheme+host+port(Uri.Compare 不区分大小写)。</summary>
    private static bool IsPrimary(Uri @base) =>
        Uri.Compare(@base, PrimaryBase,
            UriComponents.SchemeAndServer, UriFormat.Unescaped,
            StringComparison.OrdinalIgnoreCase) == 0;

    private void SwitchToBackup(DateTimeOffset now)
    {
        _onBackup = true;
        _lastProbeAt = now; // 备份端点刚验证可用:从 now 起 60s 再探主
        Persist();
    }

    /// <summary>切换结论持久化到磁盘(写盘失败只记 Warning:只读目录/权限问题不该影响主流程)。</summary>
    private void Persist()
    {
        // A null path turns persistence off, and the choice then lasts only for this instance.
        if (_persistPath is null) return;
        try
        {
            // The written shape {"endpoint":"backup"|"primary"} is what LoadPersisted reads.
            var obj = new JsonObject { ["endpoint"] = _onBackup ? "backup" : "primary" };
            File.WriteAllText(_persistPath, obj.ToJsonString());
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            AppLog.App.Warning("endpoint: 持久化失败 {Error}", ex.GetType().Name);
        }
    }

    /// <summary>启动时读回上次切换结论:backup=直接走备份端点,省掉每次启动的主端点探活。</summary>
    private static bool LoadPersisted(string? path)
    {
        // A missing file means starting on the primary.
        if (path is null || !File.Exists(path)) return false;
        try
        {
            var obj = JsonNode.Parse(File.ReadAllText(path));
            // Anything other than the string "backup" counts as primary; a non-string value makes
            // GetValue throw InvalidOperationException, which is caught below.
            return obj?["endpoint"]?.GetValue<string>() == "backup";
        }
        catch (Exception ex) when (ex is IOException or System.Text.Json.JsonException or InvalidOperationException or UnauthorizedAccessException)
        {
            return false;
        }
    }
}
