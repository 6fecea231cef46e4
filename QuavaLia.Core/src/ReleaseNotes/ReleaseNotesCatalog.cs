using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using QuavaLia.Core.Localization;

namespace QuavaLia.Core.ReleaseNotes;

/// <summary>
/// Loads the embedded <c>release-notes.win.json</c> manifest and exposes the
/// entries, the latest entry, and lookup by version.
///
/// An appcast <c>&lt;description&gt;</c> may carry a base64-wrapped JSON
/// envelope inside a hidden HTML comment. Use
/// <see cref="TryParseAppcastDescription"/> to read it back.
/// </summary>
public static class ReleaseNotesCatalog
{
    private const string ResourceName = "release-notes.win.json";

    /// <summary>
    /// Hidden HTML comment that brackets the structured JSON inside
    /// the appcast <c>&lt;description&gt;</c>.
    /// </summary>
    public const string AppcastNoteMarker = "<!--lsnote:";

    private static readonly Lazy<IReadOnlyList<ReleaseNote>> AllLazy = new(() =>
    {
        using Stream stream = typeof(ReleaseNotesCatalog).Assembly
                                                         .GetManifestResourceStream(ResourceName)
                              ?? throw new InvalidOperationException(
                                  $"missing embedded resource {ResourceName}");
        return Parse(stream);
    });

    /// <summary>All release entries, newest first (array order in the manifest).</summary>
    public static IReadOnlyList<ReleaseNote> All => AllLazy.Value;

    /// <summary>The first entry — by convention the running build's released note.</summary>
    public static ReleaseNote? Latest => All.Count > 0 ? All[0] : null;

    /// <summary>
    /// Look up a specific entry by version. Falls back to <see cref="Latest"/>
    /// when the exact version isn't in this build's manifest.
    /// </summary>
    public static ReleaseNote? ForVersion(string version) =>
        All.FirstOrDefault(n => n.Version == version) ?? Latest;

    internal static IReadOnlyList<ReleaseNote> Parse(Stream json)
    {
        return JsonSerializer.Deserialize(json, ReleaseNotesJsonContext.Default.ListReleaseNote)
               ?? new List<ReleaseNote>();
    }

    /// <summary>
    /// Pulls a <see cref="ReleaseNote"/> out of an appcast <c>&lt;description&gt;</c>
    /// element, or out of plain JSON when no marker is present. Returns <c>null</c>
    /// when the envelope or the JSON is malformed, or the note has no Chinese title.
    /// </summary>
    public static ReleaseNote? TryParseAppcastDescription(string? description)
    {
        if (string.IsNullOrWhiteSpace(description)) return null;
        string trimmed = description.Trim();

        int markerStart = trimmed.IndexOf(AppcastNoteMarker, StringComparison.Ordinal);
        if (markerStart >= 0)
        {
            int payloadStart = markerStart + AppcastNoteMarker.Length;
            int markerEnd = trimmed.IndexOf("-->", payloadStart, StringComparison.Ordinal);
            if (markerEnd < 0) return null;
            try
            {
                string base64 = trimmed.Substring(payloadStart, markerEnd - payloadStart).Trim();
                trimmed = Encoding.UTF8.GetString(Convert.FromBase64String(base64));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        try
        {
            ReleaseNote? note = JsonSerializer.Deserialize(trimmed, ReleaseNotesJsonContext.Default.ReleaseNote);
            return note is null || string.IsNullOrWhiteSpace(note.TitleZh) ? null : note;
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
