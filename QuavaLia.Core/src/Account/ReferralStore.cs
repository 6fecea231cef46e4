/*
 * Keeps per-account referral state fetched from OpsApi and exposes it through lock-guarded
 * properties plus static text and number helpers for the UI. RefreshAsync drops cached data on an
 * account change, throttles fetches, and discards any result that lands after the account changed.
 * MarkRewardSeen clears pending rewards locally at once and starts the server report in the
 * background. Every mutable field is read and written under _lock, and Changed is raised only
 * after the lock is released. Changed goes to the SynchronizationContext captured by the
 * constructor, so the store should be built on the thread its subscribers expect.
 */
using QuavaLia.Core.Diagnostics;
using QuavaLia.Core.Localization;
using QuavaLia.Core.Net;

namespace QuavaLia.Core.Account;

/// <summary>
/// 「邀请好友」账户域状态，见 server/docs/邀请与奖励方案.md。
/// 概览来自 opsv1（<see cref="OpsApi.FetchReferralOverviewAsync"/>），不是回字符串协议。
/// 查码 / 绑定目前只有 DEBUG 调用入口。
/// </summary>
/// <remarks>
/// 刷新时机由上层决定（登录 / 激活后 / 侧栏 / 参与页打开）：
/// 这里只做内部节流。账户域自取 _accountKey，换号立即清掉上一个号的缓存，
/// 首页红点即使 app 不重启也不会把后一个号看成已邀请过。
/// 各工作台直接订阅 <see cref="Changed"/>，不经 ViewModel 二手转发。
/// </remarks>
public sealed class ReferralStore
{
    /// <summary>全量刷新节流：>= 这个时长才真正发网络请求。</summary>
    public static readonly TimeSpan RefreshThrottle = TimeSpan.FromMinutes(5);

    private readonly OpsApi _api;
    private readonly Func<string> _accountKey;
    private readonly TimeProvider _time;
    private readonly SynchronizationContext? _sync;
    public event Action? Changed;

    private readonly object _lock = new();
    private OpsReferralOverview? _overview;             // 以下字段均受 _lock 保护
    private bool _loadFailed;
    private IReadOnlyList<OpsReferralUnseen> _pendingReward = [];
    private DateTimeOffset? _lastFetch;
    private string _lastKey = "";
    /// <summary>
    /// Ids are only ever added, and the set is not cleared on account switch, so later refreshes
    /// keep filtering out rewards already dismissed even before the server report lands.
    /// </summary>
    private readonly HashSet<string> _acknowledged = [];
    private Task _seenTask = Task.CompletedTask;        // 最近一次「已知晓」上报

    /// <param name="accountKey">当前账户 key（触发账户 id，未登录为空），与 <see cref="AppAccount.FriendlyName"/> 同义。</param>
    public ReferralStore(OpsApi api, Func<string> accountKey, TimeProvider? time = null)
    {
        _api = api;
        _accountKey = accountKey;
        _time = time ?? TimeProvider.System;
        // If construction happens on a thread with no context, this is null and RaiseChanged calls
        // handlers on whichever thread finishes the refresh.
        _sync = SynchronizationContext.Current;
    }

    public OpsReferralOverview? Overview { get { lock (_lock) return _overview; } }

    /// <summary>最近一次刷新是否失败（网络问题等）。</summary>
    public bool LoadFailed { get { lock (_lock) return _loadFailed; } }

    /// <summary>未知晓的奖励发放（弹窗闸门）。没有新的，回传空。</summary>
    public IReadOnlyList<OpsReferralUnseen> PendingReward { get { lock (_lock) return _pendingReward; } }

    /// <summary>Windows 左下角「邀请给奖励」主入口显隐（总闸门开即显示）。</summary>
    public bool EntryVisible { get { lock (_lock) return _overview?.Enabled == true; } }

    /// <summary>
    /// 刷新概览。网络失败保留旧概览（状态条显示已加载数据 + 一条提示）；
    /// 账户切换会立即清缓存再拉，所以不会回显前一个号的记录。
    /// </summary>
    /// <param name="force">
    /// 命令调用（登录 / 激活后 / 侧栏刷新）传 true 跳过节流；节流防的是 viewmodel
    /// 的 Result 加载态过渡抖动与多工作台重复触发，命令本身每次用户操作只触发一次。
    /// </param>
    public async Task RefreshAsync(bool force = false)
    {
        var key = _accountKey();
        var cleared = false;
        bool doFetch;
        lock (_lock)
        {
            if (key != _lastKey)  // 换号：先彻底清掉旧号缓存
            {
                _lastKey = key;
                // Changed fires for a switch only if something was actually cached, so switching
                // away from an empty state stays silent.
                cleared = _overview is not null || _pendingReward.Count > 0;
                _overview = null;
                _pendingReward = [];
                _lastFetch = null;
            }

            // An empty key means no account: nothing is fetched, and a stale failure flag is
            // cleared so the UI shows no warning.
            if (key.Length == 0)
            {
                cleared |= _loadFailed;
                _loadFailed = false;
                doFetch = false;
            }
            else
            {
                // With a five-minute throttle, a fetch at 10:00 makes a call at 10:04 skip, while
                // 10:05 fetches; after a switch, _lastFetch is null, so the next call always
                // fetches.
                doFetch = force || _lastFetch is not { } last || _time.GetUtcNow() - last >= RefreshThrottle;
            }
        }

        if (cleared)
            RaiseChanged();
        if (!doFetch)
            return;

        try
        {
            // The continuation may resume on a pool thread, which is why RaiseChanged posts back
            // to the captured context.
            var o = await _api.FetchReferralOverviewAsync().ConfigureAwait(false);
            lock (_lock)
            {
                // Both checks are needed: _lastKey catches a newer RefreshAsync, and _accountKey()
                // catches an account change that no refresh has observed yet.
                if (_lastKey != key || _accountKey() != key)
                    return;  // 拉取途中换号了，丢弃
                _overview = o;
                _loadFailed = false;
                // The timestamp is set only on success, so a failed fetch is retried on the next
                // call without waiting out the throttle.
                _lastFetch = _time.GetUtcNow();
                var fresh = o.Unseen.Where(u => !_acknowledged.Contains(u.Id)).ToList();
                // With no new ids, an earlier pending list is kept rather than replaced, so an
                // unanswered popup survives refreshes.
                if (fresh.Count > 0)
                    _pendingReward = fresh;
            }
            RaiseChanged();
        }
        catch (Exception ex)
        {
            AppLog.App.Warning("referral: 拉概览失败 {Error}", ex.GetType().Name);
            lock (_lock)
            {
                // A failure belonging to an account already switched away from is dropped, so it
                // cannot flag the new account.
                if (_lastKey != key)
                    return;
                _loadFailed = true;  // 保留旧概览
            }
            RaiseChanged();
        }
    }

    /// <summary>标记奖励发放已知晓：弹窗立刻消费本地（不等网络），再异步上报服务端取消重投。</summary>
    public void MarkRewardSeen()
    {
        lock (_lock)
        {
            // A snapshot of ids is taken so the same list is both recorded locally and sent to the
            // server.
            var ids = _pendingReward.Select(u => u.Id).ToList();
            if (ids.Count == 0)
                return;
            _acknowledged.UnionWith(ids);
            _pendingReward = [];
            // The report is not awaited; the task is kept only so WhenSeenReportedAsync can hand
            // it out.
            _seenTask = _api.MarkReferralSeenAsync(ids);
        }
        RaiseChanged();
    }

    /// <summary>查码（DEBUG 调用入口，绝不走 UI）：友人昵称 + 码是否可绑。</summary>
    public Task<OpsReferralLookup> LookupAsync(string code, CancellationToken ct = default)
        => _api.LookupReferralAsync(code, ct);

    /// <summary>绑定（DEBUG 调用入口；无试用号，绑定仍要求主账户已激活）。成功后刷新概览。</summary>
    public async Task<OpsReferralBind> BindAsync(string code, CancellationToken ct = default)
    {
        // If binding throws, the refresh is skipped; otherwise the overview is refetched past the
        // throttle, whatever the bind result.
        var result = await _api.BindReferralAsync(code, ct).ConfigureAwait(false);
        await RefreshAsync(true).ConfigureAwait(false);
        return result;
    }

    /// <summary>测试用：上一次标记已知晓的上报任务（等它结束再断言桩，替代固定延时）。</summary>
    internal Task WhenSeenReportedAsync()
    {
        lock (_lock)
            return _seenTask;
    }

    // --- 纯函数：文案 / 数值（便于测试与各宿主复用）---

    /// <summary>规范化输入的码：只留字母数字、转大写、最多 8 位。</summary>
    public static string NormalizeCode(string? raw)
        => string.IsNullOrEmpty(raw)
            ? ""
            : new string(raw.Where(char.IsAsciiLetterOrDigit).Select(char.ToUpperInvariant).Take(CodeMaxLength).ToArray());

    public const int CodeMaxLength = 8;   // 与 server REFERRAL_CODE_LENGTH 一致
    public const int LookupMinLength = 6; // 与 server 查码/绑定入口的长度下限一致（basevalidate）

    /// <summary>绑定结果文案（server `Message` vendored 自 <see cref="Localization.L"/>，此处兜底）。</summary>
    public static string BindNote(OpsReferralBind result)
    {
        if (result.Ok)
        {
            // A missing or non-positive reward day count falls back to 30.
            var days = result.RewardDays is > 0 ? result.RewardDays.Value : 30;
            return L.InviteBindOK(string.IsNullOrEmpty(result.InviterName) ? L.InviteFriendFallback : result.InviterName, days);
        }
        if (result.Status == "void")
            return L.InviteBindVoid;
        return !string.IsNullOrEmpty(result.Message) ? result.Message! : L.InviteBindFailed;
    }

    /// <summary>记录用日期：按月 / 日显示（带时间的按本地时区换算）。</summary>
    public static string DateText(string? iso)
    {
        // Strings shorter than a bare date give an empty result.
        if (iso is not { Length: >= 10 })
            return "";
        // Strings longer than ten characters are parsed as timestamps, treating a missing offset
        // as UTC, and shown in local time. An exact ten-character date skips this branch, and so
        // does a longer string that fails to parse.
        if (DateTimeOffset.TryParse(iso, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AssumeUniversal, out var timestamp) && iso.Length > 10)
        {
            var local = timestamp.ToLocalTime();
            return L.InviteDate(local.Month, local.Day);
        }
        // Only the first ten characters are read as a calendar date, with no time zone shift.
        if (DateTime.TryParseExact(iso[..10], "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out var date))
        {
            return L.InviteDate(date.Month, date.Day);
        }
        return "";
    }

    /// <summary>进度条下方的状态行（受邀友人只展示概览返回的两个数字，不缓存）。</summary>
    public static string ProgressText(OpsReferralOverview overview)
    {
        var per = overview.FriendsPerReward;
        // A full yearly quota overrides the progress line entirely.
        if (overview.Stats.RemainingThisYear <= 0)
            return L.InviteYearFull;
        var filled = ProgressFilled(overview);
        // With three friends per reward, progress 1 shows 1 filled and 2 remaining; progress 5
        // shows 3 filled, and remaining is clamped up to 1 instead of -2.
        var remaining = Math.Max(1, per - overview.Stats.Progress);
        return L.InviteProgress(filled, per, remaining);
    }

    /// <summary>进度条已点亮格数（与 <see cref="ProgressText"/> 同一取整口径）。</summary>
    public static int ProgressFilled(OpsReferralOverview overview)
        => Math.Clamp(overview.Stats.Progress, 0, overview.FriendsPerReward);

    /// <summary>进度条上方的数量行（有意写出「还可邀请 0 位」这种诚实表达）。</summary>
    public static string RecordsSummary(OpsReferralOverview overview)
        => L.InviteRecordsSummary(ProgressFilled(overview), overview.Stats.RemainingThisYear);

    /// <summary>记录行状态标签：合格 / 免奖不计 / 待合格。</summary>
    public static string FriendStatusText(OpsReferralFriend friend, int qualifyChars)
        => friend.Status switch
        {
            "rewarded" when friend.Claimed == true => L.InviteFriendClaimed,
            "rewarded" => L.InviteFriendQualified,
            "void" => L.InviteFriendVoid,
            _ => friend.Chars.ToString(System.Globalization.CultureInfo.InvariantCulture) + "/"
                 + qualifyChars.ToString(System.Globalization.CultureInfo.InvariantCulture),
        };

    /// <summary>记录行副文案：告诉用户为什么这样算。</summary>
    public static string FriendSubText(OpsReferralFriend friend, int qualifyChars)
        => friend.Status switch
        {
            "rewarded" when friend.Claimed == true
                => L.InviteFriendRewardedClaimedSub(DateText(friend.QualifiedAt)),
            "rewarded"
                => L.InviteFriendRewardedPendingSub(DateText(friend.QualifiedAt)),
            "void" => friend.VoidReason == "same_device"
                ? L.InviteFriendSameDevice
                : L.InviteFriendVoidOther,
            _ => L.InviteFriendPendingSub(DateText(friend.BoundAt), Math.Max(0, qualifyChars - friend.Chars)),
        };

    /// <summary>奖励弹窗文案：天数合计 + 这一批邀请的人数（本地未知晓缓冲的求和）。</summary>
    public static string RewardMessage(IReadOnlyList<OpsReferralUnseen> items, int friendsPerReward)
        => L.InviteRewardDays(items.Sum(i => i.Days)) + "\n" + L.InviteRewardBody(items.Count * friendsPerReward);

    /// <summary>
    /// 订阅者（UI 线程）收变更；刷新若从后台线程完成，事件也投回 UI 线程。
    /// </summary>
    private void RaiseChanged()
    {
        // Copying the delegate to a local keeps a concurrent unsubscribe from nulling it between
        // the check and the call.
        if (Changed is not { } handler)
            return;
        // On the captured context the handlers run synchronously; from any other thread they are
        // posted and run later.
        if (_sync is null || SynchronizationContext.Current == _sync)
            handler();
        else
            _sync.Post(_ => handler(), null);
    }
}
