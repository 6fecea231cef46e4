using System.Globalization;

namespace QuavaLia.Core.Text;

/// <summary>Grapheme-cluster-safe string helpers. Emoji/ZWJ sequences must survive.</summary>
public static class Graphemes
{
    /// <summary>Number of extended grapheme clusters in <paramref name="s"/>.</summary>
    public static int Count(string s) =>
        string.IsNullOrEmpty(s) ? 0 : new StringInfo(s).LengthInTextElements;

    /// <summary>Split <paramref name="s"/> into its extended grapheme clusters, in order.
    /// Empty input yields empty output.</summary>
    public static string[] Split(string s)
    {
        if (string.IsNullOrEmpty(s)) return Array.Empty<string>();
        var parts = new List<string>(s.Length);
        var te = StringInfo.GetTextElementEnumerator(s);
        while (te.MoveNext())
            parts.Add((string)te.Current);
        return parts.ToArray();
    }

    /// <summary>The first <paramref name="n"/> clusters of <paramref name="s"/>;
    /// the whole string when <paramref name="n"/> meets or exceeds its count;
    /// empty when <paramref name="n"/> is not positive.</summary>
    public static string Prefix(string s, int n)
    {
        if (n <= 0 || string.IsNullOrEmpty(s)) return "";
        var info = new StringInfo(s);
        return n < info.LengthInTextElements ? info.SubstringByTextElements(0, n) : s;
    }

    /// <summary>All but the last <paramref name="n"/> clusters of <paramref name="s"/>;
    /// empty when <paramref name="n"/> meets or exceeds its count.</summary>
    public static string DropLast(string s, int n)
    {
        if (string.IsNullOrEmpty(s)) return "";
        var info = new StringInfo(s);
        var keep = info.LengthInTextElements - n;
        return keep > 0 ? info.SubstringByTextElements(0, keep) : "";
    }

    /// <summary>All but the first <paramref name="n"/> clusters of <paramref name="s"/>;
    /// the whole string when <paramref name="n"/> is not positive; empty when
    /// <paramref name="n"/> meets or exceeds its count.</summary>
    public static string DropFirst(string s, int n)
    {
        if (string.IsNullOrEmpty(s)) return "";
        if (n <= 0) return s;
        var info = new StringInfo(s);
        return n < info.LengthInTextElements ? info.SubstringByTextElements(n) : "";
    }

    /// <summary>The last <paramref name="n"/> clusters of <paramref name="s"/>;
    /// the whole string when <paramref name="n"/> meets or exceeds its count;
    /// empty when <paramref name="n"/> is not positive.</summary>
    public static string Suffix(string s, int n)
    {
        if (n <= 0 || string.IsNullOrEmpty(s)) return "";
        var info = new StringInfo(s);
        var count = info.LengthInTextElements;
        return n < count ? info.SubstringByTextElements(count - n) : s;
    }
}
