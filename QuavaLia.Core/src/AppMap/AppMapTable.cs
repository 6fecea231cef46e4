/*
 * Loads a per-application map from JSON and answers lookups by entry id, by executable name, or by
 * browser window title. Parse walks the root object: the _default key becomes the fallback entry,
 * other keys starting with an underscore are skipped, and every remaining key becomes an entry.
 * The constructor indexes the entries by id and by each listed executable. Shared parses the
 * embedded resource once, on first use. ResolveForContext starts from the executable's entry and,
 * for browsers, switches to the entry named by the first title rule that matches.
 */
using System.Text.Json;

namespace QuavaLia.Core.AppMap;

public sealed record WebTitleRule(IReadOnlyList<string> Contains, string As);

public sealed record AppMapEntry(
    string Id,
    IReadOnlyList<string> WindowsExes,
    string Category,
    string? SceneMode,
    bool TwoPhase,
    bool StripTrailingNewline,
    bool SingleLine,
    IReadOnlyList<Abstractions.InjectionStrategyKind> InjectWindows,
    IReadOnlyList<WebTitleRule> WebTitleRules)
{
    public bool IsTerminal => Category == "terminal";
    public bool IsBrowser => Category == "browser";
}

/// <summary>The shipped app-map.json (embedded — identical everywhere), plus lookups.
/// Source of truth for categories / titleless web rules / per-app flags.</summary>
public sealed class AppMapTable
{
    private readonly Dictionary<string, AppMapEntry> _byId;
    private readonly Dictionary<string, AppMapEntry> _byExe;

    private AppMapTable(IEnumerable<AppMapEntry> entries, AppMapEntry fallback)
    {
        _byId = new Dictionary<string, AppMapEntry>(StringComparer.Ordinal);
        _byExe = new Dictionary<string, AppMapEntry>(StringComparer.OrdinalIgnoreCase);
        foreach (var e in entries)
        {
            // A repeated id replaces the earlier entry. TryAdd keeps the first entry that claims
            // an executable. Executable names match case-insensitively; ids match exactly.
            _byId[e.Id] = e;
            foreach (var exe in e.WindowsExes) _byExe.TryAdd(exe, e);
        }
        Default = fallback;
    }

    public static AppMapTable Shared => Embedded.Value;

    public AppMapEntry Default { get; }
    public AppMapEntry? FindById(string id) => _byId.GetValueOrDefault(id);
    public AppMapEntry? FindByExe(string exeName)
        => string.IsNullOrEmpty(exeName) ? null : _byExe.GetValueOrDefault(exeName);

    /// <summary>Resolves a browser's page entry from its title (the titleless-web-app feature).</summary>
    public AppMapEntry? ResolveForContext(string exeName, string windowTitle)
    {
        var mainEntry = FindByExe(exeName);
        // Unknown executables (null), non-browsers and empty titles get the executable's entry
        // back unchanged.
        if (mainEntry is not { IsBrowser: true } || string.IsNullOrEmpty(windowTitle))
            return mainEntry;
        foreach (var rule in mainEntry.WebTitleRules)
        {
            // Rules are tried in order, and the first rule with any keyword found in the title
            // (ignoring case) wins. If its target id is unknown, the browser entry stays. For
            // example, rule Contains ["mail"], As "x" on title "Inbox - Mail" returns entry x.
            if (rule.Contains.Any(k => windowTitle.Contains(k, StringComparison.OrdinalIgnoreCase)))
                return FindById(rule.As) ?? mainEntry;
        }
        return mainEntry;
    }

    /// <summary>
    /// Lazy builds the table once, on first access of Shared. A missing resource throws at that
    /// point.
    /// </summary>
    private static readonly Lazy<AppMapTable> Embedded = new(() =>
    {
        using var stream = typeof(AppMapTable).Assembly.GetManifestResourceStream("app-map.json")
            ?? throw new InvalidOperationException("missing embedded resource app-map.json");
        using var reader = new StreamReader(stream);
        return Parse(reader.ReadToEnd());
    });

    public static AppMapTable Parse(string json)
    {
        using var doc = JsonDocument.Parse(json);
        var entries = new List<AppMapEntry>();
        AppMapEntry? fallback = null;
        foreach (var prop in doc.RootElement.EnumerateObject())
        {
            if (prop.Name == "_default") { fallback = ParseEntry(prop.Name, prop.Value); continue; }
            if (prop.Name.StartsWith('_')) continue; // _note etc.
            entries.Add(ParseEntry(prop.Name, prop.Value));
        }
        // Without a _default key, the fallback is an "other" entry with no executables that
        // injects by clipboard.
        return new AppMapTable(entries, fallback
            ?? new AppMapEntry("_default", Array.Empty<string>(), "other", null, false, false, false,
                new[] { Abstractions.InjectionStrategyKind.Clipboard },
                Array.Empty<WebTitleRule>()));
    }

    private static AppMapEntry ParseEntry(string id, JsonElement v)
    {
        var strategies = new List<Abstractions.InjectionStrategyKind>();
        // Strategy names parse ignoring case. Unrecognized names are dropped, and the rest keep
        // their JSON order.
        if (v.TryGetProperty("inject", out var inject) && inject.TryGetProperty("windows", out var wins))
            foreach (var w in wins.EnumerateArray())
                if (Enum.TryParse<Abstractions.InjectionStrategyKind>(w.GetString(), true, out var k))
                    strategies.Add(k);

        var rules = new List<WebTitleRule>();
        if (v.TryGetProperty("webTitleRules", out var wr))
            foreach (var r in wr.EnumerateArray())
                rules.Add(new WebTitleRule(Strings(r, "contains"), r.GetProperty("as").GetString() ?? ""));

        return new AppMapEntry(
            Id: id,
            WindowsExes: Strings(v, "windows"),
            Category: v.TryGetProperty("category", out var c) ? c.GetString() ?? "other" : "other",
            SceneMode: v.TryGetProperty("sceneMode", out var s) ? s.GetString() : null,
            TwoPhase: Bool(v, "twoPhase"),
            StripTrailingNewline: Bool(v, "stripTrailingNewline"),
            SingleLine: Bool(v, "singleLine"),
            InjectWindows: strategies,
            WebTitleRules: rules);
    }

    /// <summary>
    /// A missing key or a non-array value gives an empty list. Null and empty strings inside the
    /// array are dropped.
    /// </summary>
    private static IReadOnlyList<string> Strings(JsonElement v, string name) =>
        v.TryGetProperty(name, out var a) && a.ValueKind == JsonValueKind.Array
            ? a.EnumerateArray().Select(x => x.GetString() ?? "").Where(x => x.Length > 0).ToList()
            : Array.Empty<string>();

    /// <summary>
    /// Only a JSON true literal counts. A missing key, false, the string "true" or a number all
    /// give false.
    /// </summary>
    private static bool Bool(JsonElement v, string name) =>
        v.TryGetProperty(name, out var e) && e.ValueKind == JsonValueKind.True;
}
