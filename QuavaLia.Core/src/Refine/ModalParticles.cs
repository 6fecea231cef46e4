using System.Text.RegularExpressions;

namespace QuavaLia.Core.Refine;

/// Trim modal particles that fall at sentence-end (Chinese chat conventions) but
/// look like awkward noise in a note or task. Particles can be stacked ("呀嘛"),
/// so a run ending at sentence-end is collapsed as one.
public static partial class ModalParticles
{
    private const string Tail =
        @"[。！？!?，,、；;：:…～~\s""'”’」』）)\]】]|$";
    private const string Han =
        "[\u3400-\u9FFF]";

    public static string StripTrailing(string text)
    {
        if (string.IsNullOrEmpty(text)) return text;
        string t = ParticleRe().Replace(text, "$1");
        t = HaRe().Replace(t, m => m.Groups[1].Value == "哈" ? m.Value : m.Groups[1].Value);
        return t;
    }

    [GeneratedRegex("(" + Han + @")[呀嘛啦咯嘞喽呗哟哇]+(?=" + Tail + ")")]
    private static partial Regex ParticleRe();

    [GeneratedRegex("(" + Han + @")哈(?=" + Tail + ")")]
    private static partial Regex HaRe();
}
