/*
 * Converts dictionary terms to and from two-column CSV text. Write emits a header, then one
 * CRLF-terminated row per term, passing each value through Field. Parse works in two passes: a
 * character state machine splits the text into rows of fields, then each row is mapped to a
 * trimmed DictionaryTerm. The two methods share only the quoting convention, so terms with commas,
 * quotes or line breaks round-trip.
 */
using System.Text;

namespace QuavaLia.Core.Text;

/// <summary>RFC-4180 CSV (UTF-8, BOM optional, `term,hint` columns) parser for the
/// manage-dictionary Import menu. Leading `term`/`term,hint` header row skipped;
/// ragged rows tolerated. Dup detection is the caller's (store-vs-store, not csv-vs-csv).</summary>
public static class DictionaryCsv
{
    /// <summary>The export: a `term,hint` header, then one row a term, quoted where needed, so <see cref="Parse"/> reads it back.</summary>
    public static string Write(IEnumerable<DictionaryTerm> terms)
    {
        var sb = new StringBuilder("term,hint\r\n");
        // A null hint is written as an empty field, which Parse reads back as null.
        foreach (var t in terms)
            sb.Append(Field(t.Term)).Append(',').Append(Field(t.Hint ?? "")).Append("\r\n");
        return sb.ToString();
    }

    /// <summary>
    /// The value is quoted only when it holds a comma, quote or line break, and inner quotes are
    /// doubled, so a"b becomes "a""b".
    /// </summary>
    private static string Field(string s) =>
        s.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + s.Replace("\"", "\"\"") + "\"" : s;

    public static List<DictionaryTerm> Parse(string text)
    {
        var s = text.StartsWith('\uFEFF') ? text[1..] : text;
        var rows = new List<List<string>>();
        var row = new List<string>();
        var field = new StringBuilder();
        var inQuotes = false;
        for (var i = 0; i < s.Length; i++)
        {
            var c = s[i];
            if (inQuotes)
            {
                if (c == '"')
                {
                    // A doubled quote inside quotes yields one literal quote, and i++ skips its
                    // partner; a single quote ends quoting.
                    if (i + 1 < s.Length && s[i + 1] == '"') { field.Append('"'); i++; }
                    else inQuotes = false;
                }
                else field.Append(c);
            }
            else
            {
                switch (c)
                {
                    // Carriage returns outside quotes are dropped, so CRLF and bare LF both end a
                    // row at the newline.
                    case '\r':
                        break;
                    // The field is not cleared when quoting opens, so text before the quote stays
                    // in the same field.
                    case '"':
                        inQuotes = true;
                        break;
                    case ',':
                        row.Add(field.ToString()); field.Clear();
                        break;
                    case '\n':
                        row.Add(field.ToString()); field.Clear();
                        rows.Add(row); row = new List<string>();
                        break;
                    default:
                        field.Append(c);
                        break;
                }
            }
        }
        // This keeps a last row that has no trailing newline; after a final newline, field and row
        // are both empty and no blank row is added.
        if (field.Length > 0 || row.Count > 0)
        {
            row.Add(field.ToString());
            rows.Add(row);
        }

        var result = new List<DictionaryTerm>();
        for (var r = 0; r < rows.Count; r++)
        {
            var fields = rows[r];
            var term = fields.Count > 0 ? fields[0].Trim() : "";
            if (term.Length == 0) continue;
            // Only the first row is checked as a header, after lowercasing, so Write's own header
            // is skipped on import.
            if (r == 0 && HeaderTokens.Contains(term.ToLowerInvariant())) continue;
            // Columns past the second are ignored, and a missing or blank hint becomes null.
            var hint = fields.Count >= 2 ? fields[1].Trim() : "";
            result.Add(new DictionaryTerm { Term = term, Hint = hint.Length == 0 ? null : hint });
        }
        return result;
    }

    private static readonly HashSet<string> HeaderTokens =
        new(StringComparer.Ordinal) { "term", "word", "vocabulary", "词", "词条", "vocab" };
}
