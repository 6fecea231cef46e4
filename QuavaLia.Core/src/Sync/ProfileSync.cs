/*
 * Keeps local dictionary terms and quick phrases in step with the account profile on the server. A
 * pull fetches the profile snapshot and merges it with local data through pure merge functions,
 * using persisted metadata: the last synced timestamp and lists of removals not yet pushed. The
 * merged result is applied locally and the whole set is pushed back. A successful push advances
 * the baseline and clears the removals it carried. Local edits come in through the Note methods,
 * which record removals and schedule a debounced push. One lock guards all shared state, and busy
 * flags stop dictionary syncs, and phrase pulls and edit pushes, from overlapping.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using QuavaLia.Core.Diagnostics;
using QuavaLia.Core.Net;

namespace QuavaLia.Core.Sync;

/// <summary>
/// 词典 / 短语在线合并 —— vivi account.js 的桌面镜像，两边按同一语义规则合并，翻牌间两端一致。
/// 词典：并集 + 云端删除墓碑(上次同步基线之后的墓碑才吃掉本地) + 本地未上云删除的照推。
/// 短语：并集 + 被删的不回弹。
/// 元数据（dictSyncedAt / 待推删除表）按账户随设备文件持久化，pull/push 走 /api/profile。
/// </summary>
public sealed partial class ProfileSync
{
    /// <summary>pull 节流间隔（vivi PULL_GAP 同值）。</summary>
    public static readonly TimeSpan PullGap = TimeSpan.FromMinutes(5);

    /// <summary>
    /// The cap is applied in MergePhrases only while cloud phrases are appended, so local phrases
    /// above it are kept.
    /// </summary>
    public const int MaxPhrases = 120;
    public const int MaxPendingPhrases = 240;

    private readonly OpsApi _api;
    private readonly IDictionaryTermsSource _dict;
    private readonly IQuickPhrasesSource _phrases;
    private readonly Func<bool> _isSignedIn;
    /// <summary>
    /// File that SyncState is loaded from at construction and fully rewritten by Save after every
    /// metadata change.
    /// </summary>
    private readonly string _statePath;
    private readonly TimeProvider _time;
    private readonly SyncState _state;

    /// <summary>
    /// Set through TryEnter and shared by SyncDictionaryAsync and PushDictionaryAsync, so a
    /// dictionary push and pull never overlap; a call made while it is set returns at once and is
    /// not queued.
    /// </summary>
    private bool _dictSyncing;
    /// <summary>
    /// Holds the latest debounce token; each new change cancels the previous one, so only the last
    /// change in a burst runs.
    /// </summary>
    private CancellationTokenSource? _dictDebounce;
    /// <summary>
    /// MinValue makes the first foreground call always pass the throttle.
    /// </summary>
    private DateTimeOffset _lastDictForeground = DateTimeOffset.MinValue;

    /// <summary>
    /// True while a phrase pull or edit push runs; an edit push arriving meanwhile sets
    /// _phrasesDirty, and FinishPhrases replays it.
    /// </summary>
    private bool _phrasesBusy;
    private bool _phrasesDirty;
    private CancellationTokenSource? _phraseDebounce;
    private DateTimeOffset _lastPhrasePull = DateTimeOffset.MinValue;

    /// <summary>
    /// Guards SyncState, the busy flags, throttle timestamps and debounce slots; it is never held
    /// across an await.
    /// </summary>
    private readonly object _lock = new();

    /// <summary>延迟推送的 debounce 间隔（vivi PUSH_DEBOUNCE_MS 默认 1s）。</summary>
    internal TimeSpan PushDebounce { get; set; } = TimeSpan.FromSeconds(1);

    public ProfileSync(OpsApi api, IDictionaryTermsSource dict, IQuickPhrasesSource phrases,
        Func<bool> isSignedIn, string statePath, TimeProvider? time = null)
    {
        _api = api;
        _dict = dict;
        _phrases = phrases;
        _isSignedIn = isSignedIn;
        _statePath = statePath;
        _time = time ?? TimeProvider.System;
        // A missing or unreadable state file gives an empty baseline and empty pending lists.
        _state = SyncState.Load(statePath);
    }

    // ---------- 词典：pull + merge + push ----------

    private bool DictEnabled => _dict.CloudSyncEnabled && _isSignedIn();

    /// <summary>登录后 / vivi triggerDictSync 的桌面对应物：拉云端 profile，按规则合并，本地变了回推。</summary>
    public async Task SyncDictionaryAsync(CancellationToken ct = default)
    {
        if (!DictEnabled || !TryEnter(ref _dictSyncing)) return;
        try
        {
            // Fetches first, then reads the metadata, so the merge uses the state as it is after
            // the network round trip.
            var snapshot = await _api.FetchProfileAsync(ct).ConfigureAwait(false);
            string syncedAt;
            List<string> pending;
            // dictSyncedAt 与待推删除表互相关联（pending 维护发生在墓碑吃掉本地之后），读一次快照即可
            lock (_lock) { syncedAt = _state.DictSyncedAt; pending = [.. _state.DictRemovedPending]; }
            var (merged, localChanged) = MergeDictionary(_dict.GetTerms(), snapshot, syncedAt, pending);

            if (localChanged) _dict.ReplaceTerms(merged);   // 设置页打开着也能即时动到
            // The push runs even when nothing changed locally, so pending removals and the
            // baseline still reach the server.
            await PushDictAsync(snapshot, merged, pending, syncedAt, ct).ConfigureAwait(false);
        }
        catch (Exception e) when (IsSyncFailure(e, ct))
        {
            // Only the exception type is logged; cancellation requested through ct, and errors
            // outside IsSyncFailure, propagate.
            AppLog.App.Warning("dict sync failed: {Error}", e.GetType().Name);
        }
        finally { Exit(ref _dictSyncing); }
    }

    /// <summary>前台 5min 节流的 pull（vivi 对应物）。</summary>
    public Task SyncDictionaryOnForegroundAsync(CancellationToken ct = default)
    {
        var now = _time.GetUtcNow();
        lock (_lock)
        {
            // Example: the last run was 3 minutes ago, so this returns without syncing; at 5
            // minutes the difference is no longer below PullGap and it runs. The timestamp is
            // recorded before the sync, so a failed or skipped sync still throttles.
            if (now - _lastDictForeground < PullGap) return Task.CompletedTask;
            _lastDictForeground = now;
        }
        return SyncDictionaryAsync(ct);
    }

    /// <summary>本机词库有变：拉云端 → 整份回推（vivi pushDictNow 对应物，fire-and-forget 由调用方套）。</summary>
    public async Task PushDictionaryAsync(CancellationToken ct = default)
    {
        if (!DictEnabled || !TryEnter(ref _dictSyncing)) return;
        try
        {
            var snapshot = await _api.FetchProfileAsync(ct).ConfigureAwait(false);
            string syncedAt;
            List<string> pending;
            lock (_lock) { syncedAt = _state.DictSyncedAt; pending = [.. _state.DictRemovedPending]; }
            // No merge here: local terms are sent as they are with the pending removals, and cloud
            // additions are not applied locally by this call.
            await PushDictAsync(snapshot, _dict.GetTerms(), pending, syncedAt, ct).ConfigureAwait(false);
        }
        catch (Exception e) when (IsSyncFailure(e, ct))
        {
            AppLog.App.Warning("dict push failed: {Error}", e.GetType().Name);
        }
        finally { Exit(ref _dictSyncing); }
    }

    /// <summary>本机词库有增改：debounce 后推送。未登录 / 词典模块的开关关着时静默无效果。</summary>
    public void NoteDictionaryChanged()
        => Debounce(ref _dictDebounce, () => SyncDictionaryAsync());

    /// <summary>本机删了词条：墓碑补偿 —— 记入待推删除表，推词库时连删除一起带上（vivi removeFromDict 对应物）。</summary>
    public void NoteDictionaryRemoved(IEnumerable<string> terms)
    {
        lock (_lock)
        {
            foreach (var t in terms)
            {
                // Terms are trimmed and blanks skipped; duplicates are checked by exact text, so
                // "Foo" and "foo" are stored separately, though MergeDictionary folds them through
                // Key.
                string key = t.Trim();
                if (key.Length > 0 && !_state.DictRemovedPending.Contains(key)) _state.DictRemovedPending.Add(key);
            }
            // Saved inside the lock so the file matches memory.
            Save();
        }
    }

    /// <summary>整份回推：源 profile 原样回放 + dict / dictRemoved / basedOn 三个字段（vivi flushDictPush）。</summary>
    private async Task PushDictAsync(OpsProfileSnapshot snapshot, IEnumerable<SyncedTerm> dict,
        List<string> removed, string syncedAt, CancellationToken ct)
    {
        var data = BuildDictPushData(snapshot, dict, removed, syncedAt);
        var newSyncedAt = await _api.PushProfileDictAsync(data, ct).ConfigureAwait(false);
        // On failure the baseline and pending list stay unchanged and are sent again on the next
        // push.
        if (newSyncedAt is null) return;               // 失败留待下次 debounce 回合（vivi 同）
        // Example: [a, b] was sent and c was noted during the push; afterwards only [c] stays
        // pending.
        lock (_lock)
        {
            // The server's new timestamp becomes the baseline that later tombstones are compared
            // against.
            _state.DictSyncedAt = newSyncedAt;
            _state.DictRemovedPending.RemoveAll(removed.Contains);   // 只清本次带上的，push 期间新记的保留（vivi splice by index）
            Save();
        }
    }

    /// <summary>词典合并纯函数（vivi mergeDict 对应物）：
    /// 墓碑只在上次同步基线之后才吃掉本地词条（云端删除要传播，但不误删「以为删了结果没上云成功」的记录）；
    /// 本地未上云删除(pendingRemoved)的不再从云端拾回。返回 (合并结果, 本地是否有变)。</summary>
    internal static (List<SyncedTerm> merged, bool localChanged) MergeDictionary(
        IReadOnlyList<SyncedTerm> local, OpsProfileSnapshot snapshot,
        string syncedAt, IReadOnlyList<string> pending)
    {
        // Pending words are normalised with Key, so "Foo " in the pending list blocks cloud "foo".
        var pendingSet = pending.Select(Key).ToHashSet();
        var merged = local.ToList();
        var changed = false;

        // With no baseline (never synced) tombstones are ignored and every local term is kept.
        if (syncedAt.Length > 0)
        {
            // Example: a tombstone for "Foo" stamped later than syncedAt removes local " foo ";
            // one stamped equal or earlier is ignored.
            var dead = snapshot.DictTombstones
                .Where(kv => string.CompareOrdinal(kv.Value, syncedAt) > 0)   // ISO-8601 同格式字符串序 = 时间序（vivi compareStr）
                .Select(kv => Key(kv.Key)).ToHashSet();
            if (dead.Count > 0)
                changed |= merged.RemoveAll(t => dead.Contains(Key(t.Word))) > 0;
        }

        var byKey = new Dictionary<string, SyncedTerm>();
        List<string> order = [];
        // Local order is kept; when two local terms share a key, the later one's value wins but
        // the first one's position is used.
        foreach (var t in merged) { var k = Key(t.Word); if (!byKey.ContainsKey(k)) order.Add(k); byKey[k] = t; }

        foreach (var r in snapshot.Dict)
        {
            var k = Key(r.Word);
            if (pendingSet.Contains(k)) continue;       // 本机删了还在途中，别拾回
            if (byKey.TryGetValue(k, out var existing))
            {
                // 本机已有：云端记录带了 auto/freq 就以云端为准，没带则保留本地。
                // 注意是「任一云端带回变动即覆盖」—— 一条本机曾是 user 词的，auto:true 会被带回去。
                var auto = r.Auto ?? existing.Auto;
                var freq = r.Freq ?? existing.Freq;
                // Example: local freq 2 with cloud freq 5 becomes 5 and marks a change; cloud freq
                // null keeps 2 with no change.
                if (auto != existing.Auto || freq != existing.Freq)
                {
                    // `with` keeps the fourth field of the local term.
                    byKey[k] = existing with { Auto = auto, Freq = freq };
                    changed = true;
                }
            }
            else
            {
                // New cloud terms go after all local terms, in cloud order.
                order.Add(k);
                byKey[k] = new SyncedTerm(r.Word, r.Auto, r.Freq, null);   // auto 保持三态：云端没说就 null（vivi `auto: r.auto`）
                changed = true;
            }
        }
        // A new list is returned even when changed is false.
        return (order.Select(k => byKey[k]).ToList(), changed);
    }

    /// <summary>整份回推的 body：原 JSON 整体回放（保留 serverToken / translateLocale / updatedAt 等所有字段）
    /// + 三个新字段（有 diff 即可）。墓碑是 pull 专属的吸收信息，推送前清掉。</summary>
    internal static JsonObject BuildDictPushData(OpsProfileSnapshot snapshot, IEnumerable<SyncedTerm> dict,
        IReadOnlyList<string> removed, string syncedAt)
    {
        // Cloned so snapshot.Raw is not modified; every field the server sent is sent back.
        var data = (JsonObject)snapshot.Raw.DeepClone();
        // Tombstones are data received on pull only and are not sent back.
        data.Remove("dictTombstones");
        data.Remove("ruleTombstones");                  // 改正规则的墓碑今天不自己推 —— 一起回放会永久钉死已抹掉的规则
        var dictNode = new JsonArray();
        foreach (var t in dict)
        {
            var o = new JsonObject { ["word"] = t.Word };
            // Null auto or freq is omitted rather than written as null, which keeps the three
            // states of auto.
            if (t.Auto is { } a) o["auto"] = a;
            if (t.Freq is { } f) o["freq"] = f;
            dictNode.Add(o);
        }
        data["dict"] = dictNode;
        // dictRemoved is sent only when something is pending, and basedOn only after a first
        // successful sync.
        if (removed.Count > 0) data["dictRemoved"] = new JsonArray([.. removed.Select(r => (JsonNode?)r)]);
        if (syncedAt.Length > 0) data["basedOn"] = syncedAt;
        return data;
    }

    /// <summary>
    /// Example: " Café " becomes "café".
    /// </summary>
    private static string Key(string term) => term.Trim().ToLowerInvariant();   // Unicode 小写（vivi wordKey）

    // ---------- 短语 ----------

    private bool PhrasesEnabled => _phrases.CloudSyncEnabled && _isSignedIn();

    /// <summary>拉云端 phrases 合并（vivi pullPhrases）：5min 节流，force 跳过。</summary>
    public async Task PullPhrasesAsync(bool force = false, CancellationToken ct = default)
    {
        // When disabled, the throttle timestamp is left untouched.
        if (!PhrasesEnabled) return;
        var now = _time.GetUtcNow();
        lock (_lock)
        {
            // force skips only the throttle, never the busy check.
            if (_phrasesBusy) return;                   // vivi：手动推送进行中不能抢进来
            if (!force && now - _lastPhrasePull < PullGap) return;
            // Recorded before the fetch, so a failed pull still throttles for PullGap.
            _lastPhrasePull = now;
            _phrasesBusy = true;
        }
        try
        {
            var snapshot = await _api.FetchProfileAsync(ct).ConfigureAwait(false);
            // Cloud phrases are trimmed and blanks dropped before both the merge and the
            // comparison below.
            var remote = snapshot.Phrases.Select(p => p.Trim()).Where(p => p.Length > 0).ToList();
            string syncedAt;
            List<string> pending;
            lock (_lock) { syncedAt = _state.PhrasesSyncedAt; pending = [.. _state.PhrasesRemovedPending]; }
            var merged = MergePhrases(_phrases.GetPhrases(), remote, snapshot.PhraseTombstones, syncedAt, pending);
            // Applied even when the merge changed nothing.
            _phrases.ApplySynced(merged);

            var remoteSet = remote.ToHashSet();
            // Example: merged [a, b] against cloud [a] triggers a push; when nothing is pending
            // and nothing is missing, only the server's UpdatedAt is adopted as the baseline.
            if (pending.Count > 0 || merged.Any(p => !remoteSet.Contains(p)))
                await PushPhrasesNowAsync(ct).ConfigureAwait(false);   // vivi：本地有云端没有的，立刻回推
            else if (snapshot.UpdatedAt is { } updatedAt)
                lock (_lock) { _state.PhrasesSyncedAt = updatedAt; Save(); }   // = serverUpdatedAt（vivi 采信云端演进后的时间戳）
        }
        catch (Exception e) when (IsSyncFailure(e, ct))
        {
            AppLog.App.Warning("phrase sync pull failed: {Error}", e.GetType().Name);
        }
        finally { FinishPhrases(); }
    }

    /// <summary>设置页改了短语唯一收口（QuickPhrases.OnPhrasesChanged → 这里）：记被删的 + debounce 推送（vivi notePhrasesChanged）。</summary>
    public void NotePhrasesChanged(IReadOnlyList<string> before, IReadOnlyList<string> after)
    {
        // Only the module switch is checked, so removals are recorded while signed out and go out
        // with a later push.
        if (!_phrases.CloudSyncEnabled) return;
        lock (_lock)
        {
            // UpdatePendingPhrases computes the new list; it is copied into the get-only list in
            // place.
            var next = UpdatePendingPhrases(_state.PhrasesRemovedPending, before, after);
            _state.PhrasesRemovedPending.Clear();
            _state.PhrasesRemovedPending.AddRange(next);
            Save();
        }
        // Scheduled even when signed out; PushPhrasesFromEditAsync checks again when the delay
        // ends.
        Debounce(ref _phraseDebounce, PushPhrasesFromEditAsync);
    }

    /// <summary>短语合并纯函数（vivi mergePhrases 对应物）：本地保持顺序在前，墓碑晚于上次同步基线的本地条目抹掉；
    /// 云端补齐（待推删除的不拾回），上限 120。</summary>
    internal static List<string> MergePhrases(IReadOnlyList<string> local, IReadOnlyList<string> remote,
        IReadOnlyDictionary<string, string> tombstones, string syncedAt, IReadOnlyList<string> pending)
    {
        // A local phrase is dropped only when a tombstone exists, a baseline exists and the
        // tombstone is strictly later than it.
        var merged = local.Where(p => !tombstones.TryGetValue(p, out var ts)
            || syncedAt.Length == 0 || string.CompareOrdinal(ts, syncedAt) <= 0).ToList();
        foreach (var p in remote)
        {
            // Example: 118 local phrases and 5 new cloud phrases add only 2.
            if (merged.Count >= MaxPhrases) break;
            if (merged.Contains(p) || pending.Contains(p)) continue;
            merged.Add(p);
        }
        return merged;
    }

    /// <summary>短语推送体：整份短语库 + 待推删除（有才带）+ basedOn（有才带）。</summary>
    internal static JsonObject BuildPhrasesPushData(IReadOnlyList<string> phrases,
        IReadOnlyList<string> removed, string basedOn)
    {
        // The full phrase list is always sent; the server returns the merged set.
        var data = new JsonObject { ["phrases"] = new JsonArray([.. phrases.Select(p => (JsonNode?)p)]) };
        if (removed.Count > 0) data["phrasesRemoved"] = new JsonArray([.. removed.Select(r => (JsonNode?)r)]);
        if (basedOn.Length > 0) data["basedOn"] = basedOn;
        return data;
    }

    /// <summary>
    /// When busy, the request is marked dirty instead of waiting; FinishPhrases runs it once the
    /// current operation ends.
    /// </summary>
    private async Task PushPhrasesFromEditAsync()      // vivi maybePushPhrases（只来自设置页编辑，pull 绝不调这里）
    {
        if (!PhrasesEnabled) return;
        lock (_lock)
        {
            if (_phrasesBusy) { _phrasesDirty = true; return; }
            _phrasesBusy = true;
        }
        // The default token means a debounced push cannot be cancelled, and any
        // OperationCanceledException it raises is logged as a sync failure.
        try { await PushPhrasesNowAsync(default).ConfigureAwait(false); }
        catch (Exception e) when (IsSyncFailure(e, default))
        {
            AppLog.App.Warning("phrase sync push failed: {Error}", e.GetType().Name);
        }
        finally { FinishPhrases(); }
    }

    /// <summary>整份回推（vivi pushPhrases 对应物）：云端返回的 phrases 就是合并后的全集 → 采纳(仅当编辑没中途再变)
    /// + 更新 syncedAt + 清已带走的删除表。</summary>
    private async Task PushPhrasesNowAsync(CancellationToken ct)
    {
        // A copy taken before the push, compared afterwards to detect edits made while the request
        // was in flight.
        var sent = _phrases.GetPhrases().ToList();
        List<string> removed;
        string basedOn;
        // Removals and baseline are read under the lock in one step, so they match each other.
        lock (_lock) { removed = [.. _state.PhrasesRemovedPending]; basedOn = _state.PhrasesSyncedAt; }

        var (merged, updatedAt) = await _api.PushPhrasesAsync(
            BuildPhrasesPushData(sent, removed, basedOn), sent, ct).ConfigureAwait(false);
        lock (_lock)
        {
            // A null timestamp keeps the old baseline; the removals that were sent are still
            // cleared.
            if (updatedAt is not null) _state.PhrasesSyncedAt = updatedAt;
            _state.PhrasesRemovedPending.RemoveAll(removed.Contains);
            Save();
        }
        if (_phrases.GetPhrases().SequenceEqual(sent))   // 期间没有新编辑：采纳服务器合并结果（vivi：编辑中则忽略响应）
            _phrases.ApplySynced(merged);
    }

    /// <summary>vivi finishPhrasePushBusy：补一次期间掉进来的编辑。</summary>
    private void FinishPhrases()
    {
        bool again;
        lock (_lock)
        {
            // Busy is cleared and the dirty flag consumed in one locked step, so an edit arriving
            // now either sees busy false or gets replayed.
            _phrasesBusy = false;
            again = _phrasesDirty;
            _phrasesDirty = false;
        }
        // Replayed on the thread pool, outside the lock, as a new edit push.
        if (again) _ = Task.Run(PushPhrasesFromEditAsync);
    }

    /// <summary>元数据状态快照（测试观察用）。</summary>
    internal (string dictSyncedAt, IReadOnlyList<string> dictRemoved, string phrasesSyncedAt, IReadOnlyList<string> phrasesRemoved) State
    {
        // Lists are copied so the caller gets a fixed snapshot.
        get { lock (_lock) return (_state.DictSyncedAt, [.. _state.DictRemovedPending], _state.PhrasesSyncedAt, [.. _state.PhrasesRemovedPending]); }
    }

    // ---------- 共用机械 ----------

    private void Debounce(ref CancellationTokenSource? slot, Func<Task> action)
    {
        var cts = new CancellationTokenSource();
        CancellationTokenSource? previous;
        // Swapped under the lock; the old token is cancelled after the lock is released.
        lock (_lock) { previous = slot; slot = cts; }
        previous?.Cancel();
        // The delay is read now, so later changes to PushDebounce do not affect a push already
        // scheduled.
        var delay = PushDebounce;
        _ = Task.Run(async () =>
        {
            // Example: three changes within 1s cancel the first two delays, and only the last
            // call's action runs.
            try { await Task.Delay(delay, cts.Token).ConfigureAwait(false); }
            catch (OperationCanceledException) { return; }
            await action().ConfigureAwait(false);
        });
    }

    private bool TryEnter(ref bool flag)
    {
        // Test and set in one locked step; false means another operation holds the flag.
        lock (_lock) { if (flag) return false; flag = true; return true; }
    }

    private void Exit(ref bool flag) { lock (_lock) flag = false; }

    /// <summary>
    /// OpsException, HTTP, IO, and a cancellation not requested through ct count as sync failures;
    /// everything else propagates.
    /// </summary>
    private static bool IsSyncFailure(Exception e, CancellationToken ct)
        => e is OpsException or HttpRequestException or IOException
            || (e is OperationCanceledException && !ct.IsCancellationRequested);

    /// <summary>
    /// In the code here, Save is called only while _lock is held.
    /// </summary>
    private void Save() => _state.Save(_statePath);

    /// <summary>
    /// 账户范围的同步元数据，随设备文件持久化（对应 vivi 的 userSynced）。
    /// </summary>
    private sealed class SyncState
    {
        /// <summary>上次确认一致的云端版本 updatedAt（vivi userSynced.dict，判断删词墓碑是不是删词之后的才能吃掉本地）。</summary>
        public string DictSyncedAt { get; set; } = "";
        /// <summary>vivi userSynced.dictRemoved：本机删了还没推上云的单词。</summary>
        public List<string> DictRemovedPending { get; } = [];
        /// <summary>vivi userSynced.phrases。</summary>
        public string PhrasesSyncedAt { get; set; } = "";
        /// <summary>vivi userSynced.phrasesRemoved。</summary>
        public List<string> PhrasesRemovedPending { get; } = [];

        public static SyncState Load(string? path)
        {
            var state = new SyncState();
            // A null path or missing file yields defaults: empty baselines and empty pending
            // lists.
            if (path is null || !File.Exists(path)) return state;
            try
            {
                // A root that is valid JSON but not an object also yields defaults.
                if (JsonNode.Parse(File.ReadAllText(path)) is not JsonObject root) return state;
                state.DictSyncedAt = Str(root, "dictSyncedAt");
                state.PhrasesSyncedAt = Str(root, "phrasesSyncedAt");
                state.DictRemovedPending.AddRange(List(root, "dictRemovedPending"));
                state.PhrasesRemovedPending.AddRange(List(root, "phrasesRemovedPending"));
            }
            catch (Exception e) when (e is IOException or JsonException or UnauthorizedAccessException) { }
            return state;
        }

        public void Save(string? path)
        {
            // A null path keeps the state in memory only.
            if (path is null) return;
            var root = new JsonObject
            {
                ["dictSyncedAt"] = DictSyncedAt,
                ["dictRemovedPending"] = new JsonArray([.. DictRemovedPending.Select(x => (JsonNode?)x)]),
                ["phrasesSyncedAt"] = PhrasesSyncedAt,
                ["phrasesRemovedPending"] = new JsonArray([.. PhrasesRemovedPending.Select(x => (JsonNode?)x)]),
            };
            // The whole file is rewritten each time; after a failed write the state in memory
            // stays intact, and the next Save writes it in full.
            try { File.WriteAllText(path, root.ToJsonString()); }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                AppLog.App.Warning("profile sync: 状态落盘失败 {Error}", e.GetType().Name);
            }
        }

        /// <summary>
        /// A missing key or a non-string value reads as "".
        /// </summary>
        private static string Str(JsonObject o, string key)
            => (o[key] as JsonValue)?.TryGetValue<string>(out var v) == true ? v : "";

        /// <summary>
        /// Non-string elements are skipped, and a missing or non-array value gives an empty
        /// sequence.
        /// </summary>
        private static IEnumerable<string> List(JsonObject o, string key)
            => (o[key] as JsonArray)?.OfType<JsonValue>().Select(v => v.TryGetValue<string>(out var s) ? s : null)
                .OfType<string>() ?? [];
    }
}
