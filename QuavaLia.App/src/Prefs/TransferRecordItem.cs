using System.IO;
using QuavaLia.Core.Localization;
using QuavaLia.Core.Storage;

namespace QuavaLia.App.Prefs;

/// <summary>
/// One <see cref="TransferRecord"/>, pre-rendered for the history list. Display-only formatting
/// (size/time/status text) lives here; the record itself is never mutated.
/// </summary>
public sealed record TransferRecordItem(TransferRecord Record)     // (one row per record)
{
    public string Name => Record.Name;                              // (first row)
    public bool IsSend => Record.Direction == TransferDirection.Send;   // (direction badge ↑ vs ↓)
    /// <summary>Second row: "12.3 MB · 发往 iPhone · 14:32" / "12.3 MB · 来自 …".</summary>
    public string Detail
    {
        get
        {
            var peer = Record.PeerName.Length == 0 ? L.TransferOtherDevice : Record.PeerName;
            var time = DateTimeOffset.FromUnixTimeMilliseconds(Record.Time).ToLocalTime().ToString("HH:mm");
            var p = IsSend ? L.TransferHistoryTo(peer) : L.TransferHistoryFrom(peer);
            return FileTransferSendViewModel.FormatBytes(Record.Size) + " · " + p + " · " + time;
        }
    }
    public string StatusText => Record.Status switch          // (orange "failed" / grey "canceled")
    {
        TransferStatus.Done => IsSend ? L.TransferSent : L.TransferHistorySaved,
        TransferStatus.Failed => L.TransferHistoryFailed,
        _ => L.TransferHistoryCanceled,
    };
    public bool IsFailed => Record.Status == TransferStatus.Failed;
    public bool CanOpen => Record.Status == TransferStatus.Done && Record.Location is not null;

    /// <summary>The saved file path iff it still exists (Open/Reveal target); otherwise null.</summary>
    public string? ExistingFile => CanOpen && File.Exists(Record.Location!) ? Record.Location : null;
}
