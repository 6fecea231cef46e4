using QuavaLia.Core.Storage;

namespace QuavaLia.App.Pages.ViewModels;

/// The history page's flattened list rows — a day group flattens into one section header
/// plus its entries.
public abstract class HistoryListItem
{
}

public sealed class HistoryHeaderItem : HistoryListItem
{
    public HistoryHeaderItem(string label) => Label = label;

    public string Label { get; }
}

public sealed class HistoryRowItem : HistoryListItem
{
    public HistoryRowItem(HistoryEntry entry, string timeText, bool inlineDay, int staggerIndex)
    {
        Entry = entry;
        TimeText = timeText;
        InlineDay = inlineDay;
        StaggerIndex = staggerIndex;
    }

    public HistoryEntry Entry { get; }
    public string TimeText { get; }

    /// Search-results mode renders the date inline in the time column instead of day
    /// headers; grouped mode shows the time alone (the day is the header).
    public bool InlineDay { get; }

    public double TimeWidth => InlineDay ? 140 : 72;

    /// Row-reveal stagger index.
    public int StaggerIndex { get; }
}
