namespace QuavaLia.Core.Storage;

/// <summary>Where a transfer entry should be displayed - a "date group".</summary>
public readonly record struct TransferDay(
    TransferDayKind Kind,
    /// <summary>Month, 1-based. Date only.</summary>
    int Month = 0,
    /// <summary>Day, 1-based. Date only.</summary>
    int Day = 0) {
    public static TransferDay Today => new(TransferDayKind.Today);
    public static TransferDay Yesterday => new(TransferDayKind.Yesterday);
    public static TransferDay Date(int month, int day) => new(TransferDayKind.Date, month, day);
}

/// <summary>
/// The transfer entries that belong to one "day", kept newest-first within the day for display.
/// </summary>
public sealed record TransferDayGroup(TransferDay Day, IReadOnlyList<TransferRecord> Records);

/// <summary>
/// The pure policy decisions of the transfer history: retain for 7 days (boundary excluded), hold at most
/// 200 entries, sort by millisecond time descending (tie-broken by ID), and MIME falls back to
/// octet-stream when the extension isn't listed.
/// </summary>
public static class TransferHistoryPlan {
    /// <summary>7 days - entries at >= 7 days are cleaned up (boundary excluded).</summary>
    public const long KeepMs = 7L * 24 * 60 * 60 * 1000;
    /// <summary>At most 200 entries, sorted by time descending.</summary>
    public const int MaxCount = 200;

    /// <summary>
    /// Sort by time descending. Time is a millisecond Unix timestamp; full ties at the same moment are
    /// broken by ID to keep the result stable.
    /// </summary>
    public static List<TransferRecord> Sorted(IEnumerable<TransferRecord> records) =>
        [.. records
            .OrderByDescending(r => r.Time)
            .ThenBy(r => r.Id, StringComparer.Ordinal)];

    /// <summary>Sort by time descending, drop entries >= 7 days (boundary excluded), keep at most 200.</summary>
    public static List<TransferRecord> Cleanup(IEnumerable<TransferRecord> records, long nowMs) =>
        [.. Sorted(records)
            .Where(r => nowMs - r.Time < KeepMs)
            .Take(MaxCount)];

    /// <summary>
    /// Group the entries by date in <paramref name="timeZone" />, relative to
    /// <paramref name="now" />. The grouping keeps sort order: "Today" first, then "Yesterday", then older
    /// days with a date, and within a group keep descending order by time (newest first).
    /// </summary>
    public static List<TransferDayGroup> GroupByDay(
        IEnumerable<TransferRecord> records,
        DateTimeOffset now,
        TimeZoneInfo timeZone) {
        var today = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(now, timeZone).DateTime);
        var sorted = Sorted(records);
        var groups = new List<(TransferDay Day, List<TransferRecord> Bucket)>();
        foreach (var r in sorted) {
            var entryDay = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(
                    DateTimeOffset.FromUnixTimeMilliseconds(r.Time), timeZone).DateTime);
            var diff = today.DayNumber - entryDay.DayNumber;
            var day = diff switch {
                0 => TransferDay.Today,
                1 => TransferDay.Yesterday,
                _ => TransferDay.Date(entryDay.Month, entryDay.Day),
            };
            if (groups.Count > 0 && groups[^1].Day == day) groups[^1].Bucket.Add(r);
            else groups.Add((day, [r]));
        }
        return [.. groups.Select(g => new TransferDayGroup(g.Day, g.Bucket))];
    }

    /// <summary>
    /// MIME type by file extension, falling back to <c>application/octet-stream</c> when not matched.
    /// </summary>
    public static string MimeForFilename(string name) =>
        Path.GetExtension(name).ToLowerInvariant() switch {
            ".pdf" => "application/pdf",
            ".png" => "image/png",
            ".jpg" or ".jpeg" => "image/jpeg",
            ".gif" => "image/gif",
            ".webp" => "image/webp",
            ".heic" => "image/heic",
            ".txt" => "text/plain",
            ".md" => "text/markdown",
            ".csv" => "text/csv",
            ".json" => "application/json",
            ".zip" => "application/zip",
            ".doc" => "application/msword",
            ".docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            ".xls" => "application/vnd.ms-excel",
            ".xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            ".ppt" => "application/vnd.ms-powerpoint",
            ".pptx" => "application/vnd.openxmlformats-officedocument.presentationml.presentation",
            ".mp3" => "audio/mpeg",
            ".m4a" => "audio/mp4",
            ".wav" => "audio/wav",
            ".mp4" => "video/mp4",
            ".mov" => "video/quicktime",
            _ => "application/octet-stream",
        };
}
