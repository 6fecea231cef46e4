using CommunityToolkit.Mvvm.ComponentModel;
using QuavaLia.Core.Localization;
using QuavaLia.Core.Storage;

namespace QuavaLia.App.Prefs;

/// <summary>Drives the 传输记录 page: rebuilds the day groups from the store's records on every change.</summary>
public sealed partial class TransferHistoryViewModel : ObservableObject, IDisposable
{
    private readonly TransferHistoryStore _store;

    public TransferHistoryViewModel(TransferHistoryStore store)
    {
        _store = store;
        _store.Changed += OnChanged;
        _store.Cleanup();     // prune by status first — settles IsEmpty so the page shows the right state
        Rebuild();
    }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsEmpty), nameof(HasRecords))]
    private IReadOnlyList<TransferDayItem> _groups = Array.Empty<TransferDayItem>();

    public bool IsEmpty => Groups.Count == 0;      // (Empty state)
    public bool HasRecords => Groups.Count > 0;    // (Clear control disabled when false)

    public void Clear() => _store.Clear();          // (清空)

    public void Remove(TransferRecordItem item) => _store.Remove(item.Record.Id);

    public void Dispose() => _store.Changed -= OnChanged;

    private void OnChanged() => Rebuild();

    private void Rebuild()
    {
        Groups = TransferHistoryPlan
            .GroupByDay(_store.Records, DateTimeOffset.Now, TimeZoneInfo.Local)
            .Select(g => new TransferDayItem(
                DayTitle(g.Day),
                g.Records.Select(r => new TransferRecordItem(r)).ToList()))
            .ToList();
    }

    /// <summary>Today / Yesterday / date — reusing the existing L keys.</summary>
    private static string DayTitle(TransferDay d) => d.Kind switch
    {
        TransferDayKind.Today => L.TransferHistoryToday,
        TransferDayKind.Yesterday => L.TransferHistoryYesterday,
        _ => L.TransferHistoryDate(d.Month, d.Day),
    };
}
