/*
 * Holds the app version as a marketing string, a numeric build and a Windows version, all parsed
 * from the assembly's informational version. It exposes them as a header value and a user-agent
 * string. Current parses once, lazily, and uses "0.0.0+0" when the attribute is absent.
 */
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace QuavaLia.Core.Diagnostics;

/// <summary>应用版本。读程序集的 InformationalVersion（形如 "0.6.0+42"）。</summary>
public sealed record AppVersion(string Marketing, int Build, string OsVersion)
{
    /// <summary>"0.6.0+42"形式的版本头值。</summary>
    public string HeaderValue => Marketing + "+" + Build.ToString(CultureInfo.InvariantCulture);

    public string UserAgent =>
        $"QuavaLia-Win/{Marketing} (build {Build.ToString(CultureInfo.InvariantCulture)}; Windows {OsVersion})";

    public static AppVersion Parse(string informationalVersion, Version osVersion)
    {
        int plus = informationalVersion.IndexOf('+');
        string marketing = plus < 0 ? informationalVersion : informationalVersion[..plus];
        // Only the ASCII digits right after '+' form the build, so "0.6.0+42.abc" yields 42. A
        // missing '+', no digits or an overflow leaves the build at 0.
        int.TryParse(
            plus < 0 ? "" : new string(informationalVersion[(plus + 1)..].TakeWhile(char.IsAsciiDigit).ToArray()),
            NumberStyles.None, CultureInfo.InvariantCulture, out int build);
        // A zero or undefined OS build is left out, so 10.0.19045 stays whole but 10.0 gives
        // "10.0".
        string os = osVersion.Build > 0
            ? $"{osVersion.Major}.{osVersion.Minor}.{osVersion.Build}"
            : $"{osVersion.Major}.{osVersion.Minor}";
        return new AppVersion(marketing.Trim(), build, os);
    }

    public static AppVersion Current => CurrentLazy.Value;

    private static readonly Lazy<AppVersion> CurrentLazy = new(() =>
        Parse(
            typeof(AppVersion).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                ?? "0.0.0+0",
            Environment.OSVersion.Version));
}
