/*
 * Maps a dictionary entry to JSON properties and derives an identifier from its term and hint.
 */
using System.Text.Json.Serialization;

namespace QuavaLia.Core.Text;

/// <summary>A single user-dictionary entry.</summary>
public sealed record DictionaryTerm
{
    [JsonPropertyName("auto")]
    public bool? Auto { get; init; }

    [JsonPropertyName("freq")]
    public int? Freq { get; init; }

    [JsonPropertyName("hint")]
    public string? Hint { get; init; }

    [JsonPropertyName("term")]
    public string Term { get; init; } = "";

    /// <summary>
    /// Derived key, not serialized; the NUL separator keeps term "a" with hint "bc" distinct from
    /// "ab" with "c", and a null hint adds nothing.
    /// </summary>
    [JsonIgnore]
    public string Id => Term + "\0" + Hint;
}
