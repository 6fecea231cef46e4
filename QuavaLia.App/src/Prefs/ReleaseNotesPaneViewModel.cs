using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using QuavaLia.Core.Localization;
using QuavaLia.Core.ReleaseNotes;
namespace QuavaLia.App.Prefs;
// Drives the release notes pane. Walks every entry in ReleaseNotesCatalog and
// resolves locale-specific date/title/body/bullets at the current
// Strings.Language; subscribes to LanguageChanged so the list is rebuilt
// when the language changes.
public sealed partial class ReleaseNotesPaneViewModel : ObservableObject, IDisposable
{
    [ObservableProperty]
    private IReadOnlyList<ReleaseNoteItem> _notes = Array.Empty<ReleaseNoteItem>();
    public ReleaseNotesPaneViewModel()
    {
        Build();
        Strings.LanguageChanged += Build;
    }
    public void Dispose()
    {
        Strings.LanguageChanged -= Build;
    }
    private void Build()
    {
        UiLanguage lang = Strings.Language;
        Notes = ReleaseNotesCatalog.All
            .Select(n => new ReleaseNoteItem(
                Version: "v" + n.Version,
                Date: n.Date(lang),
                Title: n.Title(lang),
                Body: n.Body(lang),
                Bullets: n.Bullets(lang)))
            .ToList();
    }
}
// View-model for one release entry.
public sealed record ReleaseNoteItem(
    string Version,
    string Date,
    string Title,
    string Body,
    IReadOnlyList<ReleaseBullet> Bullets)
{
    public bool HasBullets => Bullets.Count > 0;
}
