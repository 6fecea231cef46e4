using System.Text;
using QuavaLia.Core.Storage;

namespace QuavaLia.Core.Text;

/// <summary>
/// Keeps the user's recent writing samples (a 300-entry window) and the derived
/// style profile, as two files in the config folder.
/// Sample length is measured in graphemes (Graphemes.Count).
/// </summary>
public sealed class StyleProfileStore
{
    public const int MaxSamples = 300;
    public const int MinLength = 4;

    public event Action? Changed;

    private readonly JsonFile<List<string>> _corpusFile;
    private readonly string _profilePath;
    private readonly object _lock = new();
    private List<string> _corpus;
    private string _profile;

    public StyleProfileStore(AppPaths paths)
    {
        _corpusFile = new JsonFile<List<string>>(paths.StyleCorpusFile);
        _profilePath = Path.Combine(paths.Config, "style-profile.txt");
        _corpus = _corpusFile.Load() ?? [];
        _profile = File.Exists(_profilePath) ? File.ReadAllText(_profilePath) : "";
    }

    public int SampleCount { get { lock (_lock) return _corpus.Count; } }

    public string Profile { get { lock (_lock) return _profile; } }

    public void AddSample(string text)
    {
        var cleaned = text.Trim();
        if (Graphemes.Count(cleaned) < MinLength) return;
        lock (_lock)
        {
            if (_corpus.Count > 0 && _corpus[^1] == cleaned) return; // no back-to-back dupes
            _corpus.Add(cleaned);
            TrimAndPersist();
        }
        Changed?.Invoke();
    }

    /// <returns>how many lines actually landed in the corpus</returns>
    public int ImportText(string text)
    {
        var lines = text.Split('\n', StringSplitOptions.RemoveEmptyEntries)
            .Select(l => l.Trim()).Where(l => Graphemes.Count(l) >= MinLength).ToList();
        if (lines.Count == 0) return 0;
        lock (_lock)
        {
            _corpus.AddRange(lines);
            TrimAndPersist();
        }
        Changed?.Invoke();
        return lines.Count;
    }

    public IReadOnlyList<string> AllSamples()
    {
        lock (_lock) return [.. _corpus];
    }

    public IReadOnlyList<string> RecentSamples(int n)
    {
        lock (_lock) return [.. _corpus.Skip(Math.Max(0, _corpus.Count - n))];
    }

    /// <summary>Derived profile (produced elsewhere / passed by caller). Stored only.</summary>
    public void SetProfile(string profile)
    {
        lock (_lock)
        {
            _profile = profile;
            Persist();
        }
        Changed?.Invoke();
    }

    public void Clear()
    {
        lock (_lock)
        {
            _corpus = [];
            _profile = "";
            Persist();
        }
        Changed?.Invoke();
    }

    /// <summary>
    /// The persona clause text for the polish system prompt, or null when there is no
    /// profile to steer by.
    /// </summary>
    public string? PersonaClause()
    {
        var profile = Profile;
        if (profile.Length == 0) return null;
        var s = "严格模仿「用户本人的表达风格」来整理,使结果读起来像他本人写的,而不是 AI 腔。" +
                "只去口水词和重复、补标点;不要改成标准书面语,不要替换他惯用的词和语气。\n" +
                "【用户风格画像】\n" + profile;
        var recent = RecentSamples(6);
        if (recent.Count > 0)
            s += "\n【他的几句原话(供参考语感)】\n" + string.Join('\n', recent);
        return s;
    }

    private void TrimAndPersist()
    {
        if (_corpus.Count > MaxSamples)
            _corpus.RemoveRange(0, _corpus.Count - MaxSamples); // keep recent
        Persist();
    }

    private void Persist()
    {
        _corpusFile.Save(_corpus);
        AtomicFile.Write(_profilePath, Encoding.UTF8.GetBytes(_profile));
    }
}
