// Stand-in for the NetSparkleUpdater library, written from the App's calls.
using System.Globalization;

namespace NetSparkleUpdater;

/// <summary>
/// Orders version strings: dot-separated numbers (missing parts are 0), build metadata after '+' ignored,
/// a '-suffix' ranks below the plain release; anything unparsable compares ordinally.
/// </summary>
internal sealed class VersionComparer : IComparer<string?>
{
    public static readonly VersionComparer Instance = new();

    public int Compare(string? x, string? y)
    {
        var (a, aPre) = Split(x);
        var (b, bPre) = Split(y);
        if (a is null || b is null) return string.CompareOrdinal(x, y);
        for (int i = 0; i < Math.Max(a.Length, b.Length); i++)
        {
            int c = (i < a.Length ? a[i] : 0).CompareTo(i < b.Length ? b[i] : 0);
            if (c != 0) return c;
        }
        if (aPre.Length == 0 || bPre.Length == 0) return bPre.Length.CompareTo(aPre.Length);
        return string.CompareOrdinal(aPre, bPre);
    }

    private static (long[]? Parts, string Pre) Split(string? version)
    {
        var s = (version ?? "").Trim().Split('+')[0];
        int dash = s.IndexOf('-');
        var pre = dash < 0 ? "" : s[(dash + 1)..];
        var parts = (dash < 0 ? s : s[..dash]).Split('.');
        var numbers = new long[parts.Length];
        for (int i = 0; i < parts.Length; i++)
            if (!long.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out numbers[i])) return (null, pre);
        return (numbers, pre);
    }
}
