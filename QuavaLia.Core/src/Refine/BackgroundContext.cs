/*
 * Builds a background-context clause from the text around the cursor, and removes output lines
 * that echo that context. Trim clips both sides, and Clause wraps the result in an instruction
 * block. StripEcho compares 5-grams of compacted graphemes: it keeps the context grams that are
 * absent from the source and peels leading and trailing output lines made mostly of those grams.
 */
using System.Linq;
using System.Text.RegularExpressions;
using QuavaLia.Core.Text;

namespace QuavaLia.Core.Refine;

public static partial class BackgroundContext
{
    public const int BeforeMax = 200;
    public const int AfterMax = 120;

    private const int NgramSize = 5;
    private const double LineThreshold = 0.5;
    private const int MinContextCompact = 8;

    /// <summary>
    /// Keeps the last 200 graphemes before the cursor and the first 120 after it.
    /// </summary>
    public static (string Before, string After) Trim(string before, string after) =>
        (Graphemes.Suffix(before, BeforeMax), Graphemes.Prefix(after, AfterMax));

    public static string Clause(string before, string after)
    {
        var (b, a) = Trim(before, after);
        var ctx = (b + "⟦光标⟧" + a).Trim();
        // If the combined context has fewer than 8 graphemes once whitespace and punctuation are
        // dropped, it yields an empty clause.
        if (Graphemes.Count(Compact(ctx)) < MinContextCompact) return "";
        return "\n【背景上下文(仅供理解当前语境、消解同音字与指代;严禁复述、严禁并入输出)】\n" +
            "以下是输入框里已有的内容,不是你要整理的文本:\n" + ctx + "\n" +
            "【再次强调】只整理用户这次说的话,背景里的字一个都不要出现在你的输出里。";
    }

    public static string? StripEcho(string output, string source, string before, string after)
    {
        var contextOnly = Ngrams(before + "\n" + after);
        contextOnly.ExceptWith(Ngrams(source));
        // When no n-gram belongs to the context alone, nothing can count as echo, so the output is
        // returned unchanged.
        if (contextOnly.Count == 0) return output;

        var lines = output.Split('\n');
        // A line counts as echo when at least half its 5-grams are context-only. A line with fewer
        // than 5 compacted graphemes scores 0 and stops the peeling.
        int start = 0, end = lines.Length;
        while (start < end && EchoRatio(lines[start], contextOnly) >= LineThreshold) start++;
        while (end > start && EchoRatio(lines[end - 1], contextOnly) >= LineThreshold) end--;

        bool trimmed = start > 0 || end < lines.Length;
        bool whole = EchoRatio(output, contextOnly) >= LineThreshold;
        if (!trimmed && !whole) return output;

        var joined = ExtraBlankLines().Replace(string.Join('\n', lines[start..end]), "\n\n").Trim();
        // Null means every line was echo.
        return joined.Length == 0 ? null : joined;
    }

    // Drop whitespace and punctuation; keep letters, marks, digits and CJK.
    private static string Compact(string s)
    {
        var sb = new System.Text.StringBuilder(s.Length);
        foreach (var r in s.EnumerateRunes())
        {
            var cat = System.Text.Rune.GetUnicodeCategory(r);
            // In UnicodeCategory order, every category up to OtherNumber is a letter, mark or
            // number.
            bool wordChar = cat <= System.Globalization.UnicodeCategory.OtherNumber;
            int cp = r.Value;
            bool cjk = cp is >= 0x3400 and <= 0x9FFF;
            if (wordChar || cjk) sb.Append(r);
        }
        return sb.ToString();
    }

    private static HashSet<string> Ngrams(string s)
    {
        var chars = Graphemes.Split(Compact(s));
        var set = new HashSet<string>();
        if (chars.Length < NgramSize) return set;
        // For example, 7 graphemes give 3 overlapping 5-grams, starting at 0, 1 and 2.
        for (int i = 0; i <= chars.Length - NgramSize; i++)
            set.Add(string.Join("", chars, i, NgramSize));
        return set;
    }

    private static double EchoRatio(string text, HashSet<string> contextOnly)
    {
        var grams = Ngrams(text);
        if (grams.Count == 0) return 0;
        return (double)grams.Count(contextOnly.Contains) / grams.Count;
    }

    [GeneratedRegex(@"\n{3,}")] private static partial Regex ExtraBlankLines();
}
