using System.Text;
using QuavaLia.Core.Diagnostics;
using QuavaLia.Core.Localization;
using QuavaLia.Core.ReleaseNotes;

namespace QuavaLia.Tests.ReleaseNotes;

public class ReleaseNotesTests
{
    private const string NoteJson =
        """{"version":"0.7.0","titleZh":"新版本","titleEn":"New","bulletsEn":[{"title":"A","detail":"B"}],"hero":"streaming"}""";

    [Fact]
    public void RunningVersionHasItsNote()
    {
        var note = ReleaseNotesCatalog.All.Single(n => n.Version == AppVersion.Current.Marketing);

        Assert.Same(note, ReleaseNotesCatalog.Latest);
        Assert.Equal(ReleaseHero.CrossDevice, note.Hero);
        Assert.All(new[] { note.Title(UiLanguage.En), note.Title(UiLanguage.ZhHans), note.Body(UiLanguage.En) }, Assert.NotEmpty);
        Assert.Equal(note.Bullets(UiLanguage.En).Count, note.Bullets(UiLanguage.ZhHans).Count);
    }

    [Fact]
    public void AppcastDescriptionCarriesTheNoteInAHiddenComment()
    {
        var description = "<p>Fixes</p>\n" + ReleaseNotesCatalog.AppcastNoteMarker
            + Convert.ToBase64String(Encoding.UTF8.GetBytes(NoteJson)) + "-->";

        var note = ReleaseNotesCatalog.TryParseAppcastDescription(description);

        Assert.Equal(("0.7.0", "New", ReleaseHero.Streaming), (note?.Version, note?.TitleEn, note?.Hero));
        Assert.Equal(new ReleaseBullet("A", "B"), Assert.Single(note!.BulletsEn));
    }

    [Theory]
    [InlineData(NoteJson, "0.7.0")]                                           // plain JSON, no marker
    [InlineData("""{"version":"1","titleZh":"新","hero":"someday"}""", "1")] // unknown hero falls back
    [InlineData("""{"version":"1","titleEn":"No Chinese title"}""", null)]
    [InlineData("<!--lsnote:%%%-->", null)]                                  // not base64
    [InlineData("<!--lsnote:e30=", null)]                                    // comment never closed
    [InlineData("<p>just html</p>", null)]
    [InlineData("   ", null)]
    public void AppcastDescriptionsThatCarryNoNoteGiveNull(string description, string? version)
    {
        Assert.Equal(version, ReleaseNotesCatalog.TryParseAppcastDescription(description)?.Version);
    }

    [Theory]
    [InlineData("", false, false)] // fresh install during onboarding: remember, don't show
    [InlineData("", true, true)]
    [InlineData("0.5.0", false, true)]
    [InlineData("0.6.0", true, false)]
    public void WhatsNewShowsOnceForANewVersion(string lastShown, bool onboarded, bool show)
    {
        Assert.Equal(new WhatsNewDecision(show, "0.6.0"), WhatsNewPolicy.Evaluate("0.6.0", lastShown, onboarded));
    }
}
