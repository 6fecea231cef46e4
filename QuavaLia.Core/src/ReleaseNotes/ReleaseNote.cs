using System.Text.Json;
using System.Text.Json.Serialization;
using QuavaLia.Core.Localization;

namespace QuavaLia.Core.ReleaseNotes;

/// <summary>
/// Bilingual release notes payload. Loaded from the embedded
/// `release-notes.win.json` resource on demand, or from the JSON
/// envelope embedded in an appcast `<description>`.
/// </summary>
public sealed record ReleaseNote
{
    /// <summary>Public web page listing all release notes.</summary>
    public const string ReleaseNotesPage = "https://www.quavalia.example/help/release-notes.html";

    public string Version { get; set; } = "";
    public string DateZh { get; set; } = "";
    public string DateEn { get; set; } = "";
    public string TitleZh { get; set; } = "";
    public string TitleEn { get; set; } = "";
    public string BodyZh { get; set; } = "";
    public string BodyEn { get; set; } = "";
    public List<ReleaseBullet> BulletsZh { get; set; } = new();
    public List<ReleaseBullet> BulletsEn { get; set; } = new();

    /// <summary>
    /// Top illustration for this release note. Defaults to <see cref="ReleaseHero.Pipeline"/>
    /// for entries that didn't carry an explicit hero.
    /// </summary>
    [JsonConverter(typeof(LenientReleaseHeroConverter))]
    public ReleaseHero Hero { get; set; } = ReleaseHero.Pipeline;

    /// <summary>Public web-facing URL for this version.</summary>
    [JsonIgnore]
    public string WebUrl => $"https://www.quavalia.example/help/release-notes/windows/{Version.Replace('.', '-')}.html";

    /// <summary>Localized date string for <paramref name="lang"/>.</summary>
    public string Date(UiLanguage lang) => lang == UiLanguage.En ? DateEn : DateZh;

    /// <summary>Localized title for <paramref name="lang"/>.</summary>
    public string Title(UiLanguage lang) => lang == UiLanguage.En ? TitleEn : TitleZh;

    /// <summary>Localized body sentence for <paramref name="lang"/>.</summary>
    public string Body(UiLanguage lang) => lang == UiLanguage.En ? BodyEn : BodyZh;

    /// <summary>Localized bullet list for <paramref name="lang"/>.</summary>
    public IReadOnlyList<ReleaseBullet> Bullets(UiLanguage lang) => lang == UiLanguage.En ? BulletsEn : BulletsZh;

    /// <summary>"Windows app V1.0.6" — badge text for this version.</summary>
    public string PlatformTag => $"Windows app V{Version}";
}
