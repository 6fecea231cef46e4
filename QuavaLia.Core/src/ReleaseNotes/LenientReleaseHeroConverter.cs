using System.Text.Json;
using System.Text.Json.Serialization;

namespace QuavaLia.Core.ReleaseNotes;

/// <summary>
/// Reads the icon tag from <c>release-notes.json</c> leniently.
/// <para>
/// A tag one client doesn't understand must fall back to its default rather than throwing. In
/// <c>System.Text.Json</c> an enum maps strictly - an unknown string fails the <em>whole document</em> -
/// hence this converter: unknown or non-string values resolve to <see cref="ReleaseHero.Pipeline" />.
/// Writing is a plain lower-camel name.
/// </para>
/// </summary>
internal sealed class LenientReleaseHeroConverter : JsonConverter<ReleaseHero> {
    public override ReleaseHero Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) {
        if (reader.TokenType != JsonTokenType.String
            || !Enum.TryParse<ReleaseHero>(reader.GetString(), ignoreCase: true, out var hero)
            || !Enum.IsDefined(hero)) return ReleaseHero.Pipeline;
        return hero;
    }

    public override void Write(Utf8JsonWriter writer, ReleaseHero value, JsonSerializerOptions options) {
        var name = value.ToString();
        writer.WriteStringValue($"{char.ToLowerInvariant(name[0])}{name[1..]}");
    }
}
