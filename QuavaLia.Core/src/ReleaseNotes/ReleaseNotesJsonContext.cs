using System.Text.Json.Serialization;

namespace QuavaLia.Core.ReleaseNotes;

/// <summary>Source-generated JSON metadata for the release-notes manifest (lower-camel keys).</summary>
[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]
[JsonSerializable(typeof(List<ReleaseNote>))]
internal sealed partial class ReleaseNotesJsonContext : JsonSerializerContext;
