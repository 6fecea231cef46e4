using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace QuavaLia.Core.Localization;

/// <summary>
/// Shared UI strings (invariant 17). zh-Hans master; en mirror.
/// Lookup chain: current language → the key itself.
/// </summary>
public static class Strings
{
    private static readonly Dictionary<string, string> ZhHans;
    private static readonly Dictionary<string, string> En;
    private static UiLanguage _language = UiLanguage.ZhHans;

    /// <summary>Raised after <see cref="Language"/> changes, so UI can re-translate.</summary>
    public static event Action? LanguageChanged;

    static Strings()
    {
        ZhHans = Load("strings.zh-Hans.json");
        En = Load("strings.en.json");

        // strings.extra*.json: each key carries its own zh-Hans/en pair. A key
        // that is already defined is rejected unless it comes from
        // strings.extra.json. "_"-prefixed top-level entries are provenance
        // comments, not keys.
        foreach (string name in typeof(Strings).Assembly.GetManifestResourceNames()
            .Where(n => n.StartsWith("strings.extra", StringComparison.Ordinal))
            .OrderBy(n => n, StringComparer.Ordinal))
        {
            foreach (var (key, zh, en) in LoadExtra(name))
            {
                if (ZhHans.ContainsKey(key) && !name.Equals("strings.extra.json", StringComparison.Ordinal))
                    throw new InvalidOperationException($"duplicate string key {key} in {name}");

                ZhHans[key] = zh;
                En[key] = en;
            }
        }
    }

    public static UiLanguage Language
    {
        get => _language;
        set
        {
            if (_language == value) return;
            _language = value;
            LanguageChanged?.Invoke();
        }
    }

    public static IReadOnlyCollection<string> Keys => ZhHans.Keys;

    internal static string Lookup(UiLanguage language, string key) =>
        (language == UiLanguage.En ? En : ZhHans).TryGetValue(key, out var value) ? value : key;

    public static string Get(string key) => Lookup(_language, key);

    /// <summary>{0} for the first positional argument ({1}, {2}...); {name} for
    /// named arguments; {{ and }} escape literal braces. No culture-specific
    /// formatting — translators control full phrase order precisely.</summary>
    public static string Format(string key, params object?[] args) =>
        FormatTemplate(Get(key), args, []);

    public static string Format(string key, object?[] args, params (string Name, object? Value)[] named) =>
        FormatTemplate(Get(key), args, named);

    internal static string FormatTemplate(string template, object?[] args, (string Name, object? Value)[] named) =>
        Placeholder.Replace(template, m =>
        {
            // {{ }} escape literal braces — handled first (not a placeholder).
            if (m.Value == "{{") return "{";
            if (m.Value == "}}") return "}";
            var token = m.Groups[1].Value;
            if (int.TryParse(token, NumberStyles.None, CultureInfo.InvariantCulture, out var index)
                && index < args.Length)
                return Convert.ToString(args[index], CultureInfo.InvariantCulture) ?? "";
            foreach (var (name, value) in named)
                if (name == token) return Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
            return m.Value; // unknown token passes through verbatim
        });

    private static readonly Regex Placeholder = new(@"\{\{|\}\}|\{(\w+)\}", RegexOptions.Compiled);

    private static Dictionary<string, string> Load(string resource)
    {
        using var doc = JsonDocument.Parse(ReadResource(resource));
        var result = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var prop in doc.RootElement.EnumerateObject())
        {
            result[prop.Name] = prop.Value.GetString() ?? "";
        }

        return result;
    }

    /// <summary>Each extra key carries its own zh-Hans/en pair; "_"-prefixed
    /// top-level entries (provenance comments) are skipped.</summary>
    private static IEnumerable<(string Key, string Zh, string En)> LoadExtra(string resource)
    {
        using var doc = JsonDocument.Parse(ReadResource(resource));
        var result = new List<(string, string, string)>();
        foreach (var prop in doc.RootElement.EnumerateObject())
        {
            if (prop.Name.StartsWith('_')) continue; // provenance comments, not keys
            result.Add((prop.Name,
                prop.Value.GetProperty("zh-Hans").GetString() ?? "",
                prop.Value.GetProperty("en").GetString() ?? ""));
        }

        return result;
    }

    private static string ReadResource(string name)
    {
        using var stream = typeof(Strings).Assembly.GetManifestResourceStream(name)
            ?? throw new InvalidOperationException($"missing embedded resource {name}");
        using var reader = new StreamReader(stream, System.Text.Encoding.UTF8);
        return reader.ReadToEnd();
    }
}
