namespace QuavaLia.Core.Refine;

/// Strips upstream lead tags from LLM output: the "No." refusal token a safety-tuned
/// base model sometimes emits ahead of the actual rewrite, and the 【应用名】 title-bar
/// context marker the prompt asks the model to emit. Must be a no-op on real refusal
/// prose — anchored: strips only when the text starts with the tag.
public static class LeadTagStripper
{
    public static string StripStreaming(string s)
    {
        var t = s.AsSpan().TrimStart(" \n\t");
        const string prefix = "No.";
        // Could still be the start of "No." arriving across chunks — hold the bubble.
        if (t.Length < prefix.Length && prefix.AsSpan().StartsWith(t, StringComparison.Ordinal))
            return "";
        if (t.StartsWith(prefix))
            t = t[prefix.Length..].TrimStart(' ');
        // 【应用名 context marker mid-stream: hold while unclosed, drop once closed.
        if (t.Length > 0 && t[0] == '\u3010' && t.IndexOf('\u3011') < 0) return "";
        return Strip(s);
    }

    public static string Strip(string s)
    {
        var t = s.AsSpan().TrimStart(" \n\t");
        const string noTag = "No.";
        if (t.StartsWith(noTag))
            t = t[noTag.Length..].TrimStart(' ');
        if (t.Length > 0 && t[0] == '\u3010')
        {
            var close = t.IndexOf('\u3011');
            if (close >= 0)
                t = t[(close + 1)..].TrimStart(" \n");
        }
        return t.ToString();
    }
}
