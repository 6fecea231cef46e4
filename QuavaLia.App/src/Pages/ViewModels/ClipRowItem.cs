/*
 * An immutable row for the clipboard list. All values are fixed by the constructor.
 */
namespace QuavaLia.App.Pages.ViewModels;

/// <summary>One row in the clipboard list.</summary>
public sealed class ClipRowItem
{
    public ClipRowItem(string id, string text, string? meta, bool isRemote, bool isPhrase, int staggerIndex)
    {
        Id = id;
        Text = text;
        Meta = meta;
        IsRemote = isRemote;
        IsPhrase = isPhrase;
        StaggerIndex = staggerIndex;
    }

    public string Id { get; }
    public string Text { get; }
    public string? Meta { get; }
    /// <summary>
    /// Derived from Meta, so a row with a null Meta reports false.
    /// </summary>
    public bool HasMeta => Meta is not null;
    public bool IsRemote { get; }
    public bool IsPhrase { get; }
    public int StaggerIndex { get; }
}
