/*
 * Keeps a case-insensitive map from executable name to tone instruction, read from a JSON file.
 * The constructor creates that file as an empty object if it is absent, and writes an example file
 * beside it. A watcher reloads the map and raises Changed whenever the file changes, while readers
 * take copies or single lookups under the lock.
 */
using System.Text;
using QuavaLia.Core.Storage;

namespace QuavaLia.Core.AppMap;

/// <summary>The user's exeName → tone-instruction overrides (app-tones.json), seeded with examples.</summary>
public sealed class AppTonesStore : IDisposable
{
    private const string ExampleTemplate = """
        {
          "Weixin.exe":    "Tone: 像跟好友聊天的口气,可以「哈哈」「嗯嗯」,不要 sign-off。",
          "DingTalk.exe":  "Tone: 工作场合书面,但比邮件松一些,不要客套话。",
          "Feishu.exe":    "Tone: 工作 IM,短句,先说结论。",
          "OUTLOOK.EXE":   "Tone: polite professional email body, no greeting, no sign-off.",
          "slack.exe":     "Tone: casual technical Slack message, can use code blocks, no sign-off.",
          "Cursor.exe":    "Tone: clear instruction to an AI assistant, complete sentences, no greeting."
        }
        """;

    private readonly JsonFile<Dictionary<string, string>> _file;
    private readonly FileChangeWatcher _watcher;
    private readonly object _lock = new();
    private Dictionary<string, string> _overrides = new();

    public AppTonesStore(AppPaths paths)
    {
        _file = new JsonFile<Dictionary<string, string>>(paths.AppTonesFile);
        if (!File.Exists(paths.AppTonesFile))
            AtomicFile.Write(paths.AppTonesFile, Encoding.UTF8.GetBytes("{}\n"));
        var examplePath = Path.Combine(paths.Config, "app-tones.example.json");
        if (!File.Exists(examplePath))
            AtomicFile.Write(examplePath, Encoding.UTF8.GetBytes(ExampleTemplate + "\n"));
        // Loading before the watcher exists fills the map before any change callback can run.
        Load();
        _watcher = new FileChangeWatcher(paths.AppTonesFile, () => { Load(); Changed?.Invoke(); });
    }

    public event Action? Changed;
    public string FilePath => _file.Path;
    public IReadOnlyDictionary<string, string> Overrides
    {
        // The copy uses the default comparer, so lookups on it are case-sensitive, unlike
        // Override.
        get { lock (_lock) return new Dictionary<string, string>(_overrides); }
    }
    public string? Override(string exeName) { lock (_lock) return _overrides.GetValueOrDefault(exeName); }

    private void Load()
    {
        // Ignoring case lets "OUTLOOK.EXE" match "outlook.exe", and TryAdd keeps the first of keys
        // that differ only by case.
        var fresh = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var (k, v) in _file.Load() ?? new())
            fresh.TryAdd(k, v);
        // The map is built outside the lock and swapped in whole, so readers see the old or the
        // new map; a null load yields an empty one.
        lock (_lock) _overrides = fresh;
    }

    public void Dispose() => _watcher.Dispose();
}
