namespace QuavaLia.Core.ReleaseNotes;

/// <summary>
/// One bullet point of a release note - a headline plus a longer explanation.
/// </summary>
public sealed record ReleaseBullet(string Title, string Detail);
