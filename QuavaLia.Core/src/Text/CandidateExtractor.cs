/*
 * Finds likely dictionary additions by comparing a raw dictation with its cleaned text. Tokens
 * that appear only in the cleaned text are kept if they look like proper nouns. All-CJK tokens are
 * instead scanned for 2- and 3-character windows that start at a surname. Tokenize splits on
 * punctuation and wherever the text switches between CJK and non-CJK, and every length and case
 * test counts grapheme elements from Graphemes.Split, not chars. Results keep their first-seen
 * order and casing and are deduplicated case-insensitively.
 */
using System.Text;

namespace QuavaLia.Core.Text;

/// <summary>
/// Finds candidate dictionary additions in a dictation: Capitalised proper nouns
/// in English, and Chinese person-name patterns.
/// </summary>
public static class CandidateExtractor
{
    /// <summary>
    /// Each character of the literal becomes its own one-character entry, so lookups match single
    /// grapheme elements.
    /// </summary>
    private static readonly HashSet<string> Surnames = new(
        "李王张刘陈杨黄赵周吴徐孙朱马胡郭林何高梁郑罗宋谢唐韩曹许邓萧冯曾程蔡彭潘袁于董余苏叶吕魏蒋田杜丁沈姜范江傅钟卢汪戴崔任陆廖姚方金邱夏谭韦贾邹石熊孟秦阎薛侯雷白龙段郝孔邵史毛常万顾赖武康贺严尹钱施牛洪龚".Select(c => c.ToString()));

    /// <summary>
    /// Checked after lower-casing, so "The" or "TODAY" are rejected like their lower-case forms.
    /// </summary>
    private static readonly HashSet<string> StopWords = new()
    {
        "i", "a", "an", "the", "and", "or", "but", "so", "if", "to", "of", "in", "on", "at",
        "by", "for", "with", "from", "as", "is", "am", "are", "was", "were", "be", "been",
        "do", "does", "did", "have", "has", "had", "this", "that", "these", "those", "you",
        "we", "he", "she", "they", "it", "my", "your", "our", "their", "his", "her", "today",
        "tomorrow", "yesterday", "yes", "no", "ok",
    };

    /// <summary>
    /// "\r\n" is listed because grapheme splitting keeps CR LF together as one element.
    /// </summary>
    private static readonly HashSet<string> Punctuation = new()
    {
        " ", "\t", "\n", "\r", "\r\n", ".", ",", "!", "?", ":", ";", "'", "\"",
        "(", ")", "[", "]", "{", "}", "/", "\\",
    };

    /// <summary>
    /// Every rune of an element is checked against these code points, so an element holding any one
    /// of them counts as punctuation.
    /// </summary>
    private static readonly HashSet<int> CjkPunctuation = new()
    {
        0x3002, 0x3001, 0xFF0C, 0xFF01, 0xFF1F, 0xFF1A, 0xFF1B, 0xFF08, 0xFF09, 0x3010, 0x3011,
        0x300C, 0x300D, 0x2026, 0x2014, 0x201C, 0x201D, 0x2018, 0x2019,
    };

    public static List<string> Extract(string raw, string cleaned, IReadOnlySet<string> alreadyKnown)
    {
        // Lower-cased raw tokens: a cleaned token found here was already in the dictation, so it
        // is not new.
        var rawTokens = new HashSet<string>(Tokenize(raw).Select(t => t.ToLowerInvariant()));
        var seen = new HashSet<string>();
        var found = new List<string>();

        foreach (var token in Tokenize(cleaned))
        {
            var key = token.ToLowerInvariant();
            // The key is lower-cased, so "Acme" and "ACME" are reported once, in the first casing
            // met.
            if (seen.Contains(key))
            {
                continue;
            }

            // Single-character CJK tokens fall through to the checks below, which never add them
            // because LooksLikeProperNoun needs at least two elements.
            if (IsAllCjk(token) && Graphemes.Count(token) >= 2)
            {
                foreach (var name in ExtractCjkNames(token))
                {
                    var nameKey = name.ToLowerInvariant();
                    // Uses a substring search on raw rather than rawTokens because a whole CJK run
                    // is one token, so a name inside it would never equal a token.
                    if (!seen.Contains(nameKey) && !alreadyKnown.Contains(nameKey)
                        && !raw.Contains(name, StringComparison.Ordinal))
                    {
                        seen.Add(nameKey);
                        found.Add(name);
                    }
                }
                // CJK chunks never reach the proper-noun test, even when no name was found in
                // them.
                continue;
            }

            // Expects alreadyKnown to hold lower-cased entries, since only the lower-cased key is
            // looked up.
            if (rawTokens.Contains(key) || alreadyKnown.Contains(key))
            {
                continue;
            }

            if (LooksLikeProperNoun(token))
            {
                seen.Add(key);
                found.Add(token);
            }
        }

        return found;
    }

    /// <summary>
    /// Split a string into tokens at punctuation and wherever the text switches
    /// between CJK and non-CJK characters.
    /// </summary>
    public static List<string> Tokenize(string s)
    {
        var tokens = new List<string>();
        var current = new StringBuilder();
        // Null means nothing has been read since the last boundary, so the first element after
        // punctuation never forces a split.
        bool? mode = null; // true = CJK

        foreach (var element in Graphemes.Split(s))
        {
            if (IsPunctuation(element))
            {
                if (current.Length > 0)
                {
                    tokens.Add(current.ToString());
                    current.Clear();
                }
                mode = null;
                continue;
            }

            var cjk = IsCjk(element);
            // Latin letters followed directly by ideographs become two tokens, split where IsCjk
            // turns from false to true.
            if (mode is { } m && m != cjk && current.Length > 0)
            {
                tokens.Add(current.ToString());
                current.Clear();
            }
            current.Append(element);
            mode = cjk;
        }

        if (current.Length > 0)
        {
            tokens.Add(current.ToString());
        }

        return tokens;
    }

    /// <summary>True if the element contains at least one CJK ideograph.</summary>
    public static bool IsCjk(string element)
    {
        foreach (var r in element.EnumerateRunes())
        {
            // This is the CJK Unified Ideographs block; one rune in range is enough, even if the
            // element holds other runes.
            if (r.Value >= 0x4E00 && r.Value <= 0x9FFF)
            {
                return true;
            }
        }
        return false;
    }

    public static bool IsAllCjk(string s)
    {
        var elements = Graphemes.Split(s);
        // An empty string returns false, so empty input never takes the CJK path.
        return elements.Length > 0 && elements.All(IsCjk);
    }

    /// <summary>Extract 2- and 3-character windows starting at a surname from a contiguous CJK chunk.</summary>
    public static List<string> ExtractCjkNames(string chunk)
    {
        var elements = Graphemes.Split(chunk);
        var result = new List<string>();
        var seen = new HashSet<string>();

        for (var i = 0; i < elements.Length; i++)
        {
            if (!Surnames.Contains(elements[i]))
            {
                continue;
            }
            // A surname followed by two more elements yields both widths; a surname in the last
            // position yields none.
            foreach (var width in new[] { 2, 3 })
            {
                if (i + width > elements.Length)
                {
                    continue;
                }
                var window = string.Concat(elements.Skip(i).Take(width));
                // Drops windows that repeat within the chunk and keeps the first occurrence order.
                if (seen.Add(window))
                {
                    result.Add(window);
                }
            }
        }

        return result;
    }

    private static bool IsPunctuation(string element)
    {
        if (Punctuation.Contains(element))
        {
            return true;
        }
        return element.EnumerateRunes().Any(r => CjkPunctuation.Contains(r.Value));
    }

    public static bool LooksLikeProperNoun(string token)
    {
        var elements = Graphemes.Split(token);
        // Counts grapheme elements, so a letter written with combining marks counts once.
        if (elements.Length is < 2 or > 30)
        {
            return false;
        }

        if (StopWords.Contains(token.ToLowerInvariant()))
        {
            return false;
        }

        var anyUpper = false;
        var anyLower = false;
        var isLetterToken = false;
        foreach (var element in elements)
        {
            // Only the first rune of each element is classified, so combining marks after a base
            // letter are ignored.
            var r = Rune.GetRuneAt(element, 0);
            if (Rune.IsLetter(r))
            {
                isLetterToken = true;
            }
            if (Rune.IsUpper(r))
            {
                anyUpper = true;
            }
            if (Rune.IsLower(r))
            {
                anyLower = true;
            }
        }

        // Rejects tokens with no letters, such as "123" or runs of symbols.
        if (!isLetterToken)
        {
            return false;
        }

        // ALL-CAPS short tokens
        if (anyUpper && !anyLower && elements.Length <= 6)
        {
            // Reached by tokens with capitals, no lower-case letters and at most 6 elements, such
            // as "IBM"; a 7-element all-caps token falls through to the final false.
            return true;
        }

        // Mixed case: "fooBar" passes on its inner capital, and "Lakes" (5 elements, capitalised)
        // passes, but "Lake" (4 elements) returns false.
        if (anyUpper && anyLower)
        {
            // CamelCase anywhere after the first element, or a longer capitalised word
            for (var i = 1; i < elements.Length; i++)
            {
                if (Rune.IsUpper(Rune.GetRuneAt(elements[i], 0)))
                {
                    return true;
                }
            }
            if (elements.Length >= 5 && Rune.IsUpper(Rune.GetRuneAt(elements[0], 0)))
            {
                return true;
            }
        }

        return false;
    }
}
