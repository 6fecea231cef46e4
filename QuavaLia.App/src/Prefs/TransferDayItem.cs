namespace QuavaLia.App.Prefs;

/// <summary>One rendered day: its title (今天/昨天/date) + the rows of its card.</summary>
public sealed record TransferDayItem(string Title, IReadOnlyList<TransferRecordItem> Records);
