/*
 * Keeps a persisted, lock-guarded list of candidate tokens that Consider extends from each
 * dictation's raw and cleaned text, counting how often each token recurs. Tokens that reach the
 * preference threshold and pass EligibleForAutoAccept are appended to the DictionaryStore, dropped
 * from the candidates and recorded in a capped undo list. Accept, Skip, IgnoreForever and
 * UndoAutoAccept change the same three in-memory lists, and each list is saved to its own JSON
 * file. Changed is raised after each action, and DictionaryPushRequested follows when the
 * dictionary itself was written. Ignored tokens are stored lower-cased and passed to the extractor
 * as known words, so they do not come back as candidates.
 */
using QuavaLia.Core.Storage;
using Serilog;

namespace QuavaLia.Core.Text;

/// <summary>
/// A word spotted in dictation that the user did not include in the dictionary.
/// </summary>
public sealed record DictionaryCandidate
{
    [System.Text.Json.Serialization.JsonPropertyName("lastSeen")]
    public DateTimeOffset LastSeen { get; init; }

    [System.Text.Json.Serialization.JsonPropertyName("seenCount")]
    public int SeenCount { get; init; }

    [System.Text.Json.Serialization.JsonPropertyName("token")]
    public string Token { get; init; } = "";
}

/// <summary>
/// A candidate that was added automatically. Kept in a short list so the
/// user can undo it.
/// </summary>
public sealed record AutoAcceptEntry
{
    [System.Text.Json.Serialization.JsonPropertyName("date")]
    public DateTimeOffset Date { get; init; }

    [System.Text.Json.Serialization.JsonPropertyName("token")]
    public string Token { get; init; } = "";

    /// <summary>
    /// Gets an id from HistoryEntry.NewId() when created; UndoAutoAccept matches entries by this
    /// value rather than by token.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("uuid")]
    public string Uuid { get; init; } = HistoryEntry.NewId();
};

/// <summary>
/// Owns the candidate list: persistence, accumulation across sessions, and the
/// Accept / Skip / Ignore actions.
/// </summary>
public sealed class DictionaryCandidates
{
    /// <summary>
    /// Applied at the end of each Consider, keeping the most recently seen candidates.
    /// </summary>
    public const int MaxCandidates = 50;
    /// <summary>
    /// The list is kept newest first, so trimming drops the oldest entries.
    /// </summary>
    public const int MaxRecentAutoAccepted = 10;

    private static ILogger Logger => Serilog.Log.ForContext("SourceContext", "app");

    private readonly DictionaryStore _dictionary;
    private readonly Preferences _prefs;
    private readonly TimeProvider _time;
    private readonly JsonFile<List<DictionaryCandidate>> _candidatesFile;
    private readonly JsonFile<List<string>> _ignoredFile;
    private readonly JsonFile<List<AutoAcceptEntry>> _autoAcceptedFile;
    /// <summary>
    /// Guards the three lists; the DictionaryStore writes and the events happen outside it.
    /// </summary>
    private readonly object _lock = new();

    private List<DictionaryCandidate> _candidates;
    private HashSet<string> _ignored;
    private List<AutoAcceptEntry> _recentAutoAccepted;

    public DictionaryCandidates(AppPaths paths, DictionaryStore dictionary, Preferences prefs, TimeProvider? time = null)
    {
        _dictionary = dictionary;
        _prefs = prefs;
        _time = time ?? TimeProvider.System;
        _candidatesFile = new JsonFile<List<DictionaryCandidate>>(paths.CandidatesFile, null);
        _ignoredFile = new JsonFile<List<string>>(paths.CandidatesIgnoredFile, null);
        _autoAcceptedFile = new JsonFile<List<AutoAcceptEntry>>(paths.CandidatesAutoAcceptedFile, null);

        // Sorted newest first on load; later additions are appended at the end, so this order
        // returns only when the list is trimmed.
        _candidates = (_candidatesFile.Load() ?? []).OrderByDescending(c => c.LastSeen).ToList();
        _ignored = new HashSet<string>(_ignoredFile.Load() ?? []);
        _recentAutoAccepted = _autoAcceptedFile.Load() ?? [];
    }

    public IReadOnlyList<DictionaryCandidate> Candidates
    {
        // Returns a copy, so callers can enumerate it without holding the lock.
        get { lock (_lock) { return [.. _candidates]; } }
    }

    public IReadOnlySet<string> IgnoredTokens
    {
        get { lock (_lock) { return new HashSet<string>(_ignored); } }
    }

    public IReadOnlyList<AutoAcceptEntry> RecentlyAutoAccepted
    {
        get { lock (_lock) { return [.. _recentAutoAccepted]; } }
    }

    /// <summary>Fires on any change so observers can reload.</summary>
    public event Action? Changed;

    /// <summary>
    /// Fires after the dictionary was changed by an accept, auto-accept or undo.
    /// </summary>
    public event Action? DictionaryPushRequested;

    public void Consider(string raw, string cleaned)
    {
        // Zero or less disables auto-accept, 1 accepts a token on first sighting, and N accepts it
        // once SeenCount reaches N.
        var threshold = _prefs.AutoAcceptCandidatesThreshold;

        var tokensToAutoAccept = new List<string>();
        bool changed;
        lock (_lock)
        {
            // Lower-cased to match Extract's keys and rebuilt on each call, so terms added to the
            // dictionary since the last call are excluded.
            var known = new HashSet<string>(_dictionary.Terms.Select(t => t.Term.ToLowerInvariant()));
            known.UnionWith(_ignored);

            var tokens = CandidateExtractor.Extract(raw, cleaned, known);
            if (tokens.Count == 0)
            {
                // Returns without raising Changed.
                return;
            }

            changed = false;
            var now = _time.GetUtcNow();
            foreach (var token in tokens)
            {
                var index = _candidates.FindIndex(c =>
                    string.Equals(c.Token, token, StringComparison.OrdinalIgnoreCase));
                if (index >= 0)
                {
                    _candidates[index] = _candidates[index] with
                    {
                        SeenCount = _candidates[index].SeenCount + 1,
                        LastSeen = now,
                    };
                    changed = true;
                    // With threshold 3, a token at SeenCount 2 becomes 3 here and is queued.
                    // Ineligible tokens stay in the list and keep counting.
                    if (threshold > 0 && _candidates[index].SeenCount >= threshold
                        && EligibleForAutoAccept(_candidates[index].Token))
                    {
                        // Queues the stored spelling, which is the casing first seen, not
                        // necessarily the casing in this dictation.
                        tokensToAutoAccept.Add(_candidates[index].Token);
                    }
                    continue;
                }

                _candidates.Add(new DictionaryCandidate { Token = token, SeenCount = 1, LastSeen = now });
                changed = true;
                // New tokens start at a count of 1, so only a threshold of 1 can queue them at
                // once.
                if (threshold == 1 && EligibleForAutoAccept(token))
                {
                    tokensToAutoAccept.Add(token);
                }
            }

            if (_candidates.Count > MaxCandidates)
            {
                // Keeps the 50 most recently seen candidates and puts them back in newest-first
                // order.
                _candidates = _candidates.OrderByDescending(c => c.LastSeen).Take(MaxCandidates).ToList();
            }

            if (changed)
            {
                _candidatesFile.Save(_candidates);
            }
        }

        // Each dictionary append runs outside the lock and is followed by its own locked removal
        // and undo-list save.
        foreach (var token in tokensToAutoAccept)
        {
            Logger.Information("auto-accept candidate (threshold={Threshold})", threshold);
            _dictionary.AppendAuto(token, null);
            lock (_lock)
            {
                _candidates.RemoveAll(c =>
                    string.Equals(c.Token, token, StringComparison.OrdinalIgnoreCase));
                var entry = new AutoAcceptEntry
                {
                    Token = token,
                    Date = _time.GetUtcNow(),
                };
                _recentAutoAccepted.Insert(0, entry);
                if (_recentAutoAccepted.Count > MaxRecentAutoAccepted)
                {
                    // Entries are inserted at the front, so Take keeps the newest 10.
                    _recentAutoAccepted = _recentAutoAccepted.Take(MaxRecentAutoAccepted).ToList();
                }
                _autoAcceptedFile.Save(_recentAutoAccepted);
            }
        }

        if (tokensToAutoAccept.Count > 0)
        {
            lock (_lock)
            {
                // Saved again because the removals above changed the list after the earlier save.
                _candidatesFile.Save(_candidates);
            }
            DictionaryPushRequested?.Invoke();
        }
        Changed?.Invoke();
    }

    /// <summary>
    /// Reverse one auto-accept: remove the term from the dictionary and ignore
    /// it from now on.
    /// </summary>
    public void UndoAutoAccept(AutoAcceptEntry entry)
    {
        // Removes the term from the dictionary outside the lock, before the token is ignored.
        _dictionary.RemoveMatching(entry.Token);
        lock (_lock)
        {
            // Lower-cased to match the keys that Consider passes to Extract.
            _ignored.Add(entry.Token.ToLowerInvariant());
            _recentAutoAccepted.RemoveAll(e => e.Uuid == entry.Uuid);
            // Sorted by ordinal order so the file content depends only on the set.
            _ignoredFile.Save(_ignored.OrderBy(t => t, StringComparer.Ordinal).ToList());
            _autoAcceptedFile.Save(_recentAutoAccepted);
        }
        DictionaryPushRequested?.Invoke();
        Changed?.Invoke();
    }

    public void Accept(string token)
    {
        _dictionary.AppendAuto(token, null);
        // RemoveCandidate matches case-insensitively, so any casing clears the entry.
        RemoveCandidate(token);
        DictionaryPushRequested?.Invoke();
        Changed?.Invoke();
    }

    public void Skip(string token)
    {
        // The token is not ignored, so it can return on a later dictation with its count starting
        // again at 1.
        RemoveCandidate(token);
        Changed?.Invoke();
    }

    public void IgnoreForever(string token)
    {
        lock (_lock)
        {
            _candidates.RemoveAll(c =>
                string.Equals(c.Token, token, StringComparison.OrdinalIgnoreCase));
            _ignored.Add(token.ToLowerInvariant());
            // Both saved with nothing between them, under one lock acquisition.
            _candidatesFile.Save(_candidates);
            _ignoredFile.Save(_ignored.OrderBy(t => t, StringComparer.Ordinal).ToList());
        }
        Changed?.Invoke();
    }

    private void RemoveCandidate(string token)
    {
        lock (_lock)
        {
            _candidates.RemoveAll(c =>
                string.Equals(c.Token, token, StringComparison.OrdinalIgnoreCase));
            _candidatesFile.Save(_candidates);
        }
    }

    /// <summary>
    /// Which candidates are safe to auto-accept: tokens with CJK need 3+
    /// characters; others must be 3+-grapheme proper nouns.
    /// </summary>
    internal static bool EligibleForAutoAccept(string token)
    {
        var elements = Graphemes.Split(token);
        var hasCjk = elements.Any(e => CandidateExtractor.IsCjk(e));
        if (!hasCjk)
        {
            // A non-CJK token needs at least 3 elements and a proper-noun shape, so a 2-letter
            // all-caps candidate such as "AI" is never auto-accepted.
            return elements.Length >= 3 && CandidateExtractor.LooksLikeProperNoun(token);
        }
        // Any CJK element is enough; a 2-character surname window waits for manual review, while a
        // 3-character one can be accepted automatically.
        return elements.Length >= 3;
    }
}
