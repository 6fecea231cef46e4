using QuavaLia.Core.Text;

namespace QuavaLia.Core.Storage;

/// <summary>
/// What the app home's writing card shows: a streak and a heatmap.
/// </summary>
public sealed record HomeActivity(
    IReadOnlyList<IReadOnlyList<HomeActivity.Day>> Weeks,
    int CurrentStreak,
    int LongestStreak,
    int TodayCharacters)
{
    public const int WeekCount = 20;

    public sealed record Day(DateTime Date, int Characters, int Level);

    /// <summary>
    /// Buckets history by the calendar day the text was dictated.
    /// A session is attributed wholly to its finishing day — an entry stores a
    /// point in time and its duration, not the start of the takes before it.
    /// Days count retained characters, not what was said. Level is quartiles
    /// of the busiest day, recomputed per render.
    /// </summary>
    public static HomeActivity Compute(
        IReadOnlyList<HistoryEntry> entries, DateTimeOffset now, TimeZoneInfo? timeZone = null)
    {
        var tz = timeZone ?? TimeZoneInfo.Local;
        DateTime Local(DateTimeOffset instant) => TimeZoneInfo.ConvertTime(instant, tz).Date;

        var byDay = new Dictionary<DateTime, int>();
        foreach (var entry in entries)
            byDay[Local(entry.Timestamp)] = byDay.GetValueOrDefault(Local(entry.Timestamp)) + Graphemes.Count(entry.CleanedText);

        // Whole weeks ending with a Monday-first row holding today; the head is
        // trimmed to exactly WeekCount whole weeks.
        var offset = ((int)Local(now).DayOfWeek + 6) % 7;
        var monday = Local(now).AddDays(-offset - 7 * (WeekCount - 1));
        var max = 0;
        for (var date = monday; date <= Local(now); date = date.AddDays(1))
            max = Math.Max(max, byDay.GetValueOrDefault(date));

        var weeks = new List<IReadOnlyList<Day>>(WeekCount);
        for (var week = 0; week < WeekCount; week++)
        {
            var days = new List<Day>(7);
            for (var column = 0; column < 7; column++)
            {
                var date = monday.AddDays(week * 7 + column);
                var chars = byDay.GetValueOrDefault(date);
                days.Add(new Day(date, chars, date > Local(now) ? -1 : Level(chars, max)));
            }
            weeks.Add(days);
        }

        // Streaks count consecutive active days, forgiving only today when it
        // has no activity yet.
        var active = byDay.Where(kv => kv.Value > 0).Select(kv => kv.Key).ToHashSet();
        var cursor = active.Contains(Local(now)) ? Local(now) : Local(now).AddDays(-1);
        var current = 0;
        while (active.Contains(cursor)) { current++; cursor = cursor.AddDays(-1); }
        var longest = 0;
        var run = 0;
        DateTime? prev = null;
        foreach (var date in active.OrderBy(d => d))
        {
            run = prev is { } p && (date - p).Days == 1 ? run + 1 : 1;
            longest = Math.Max(longest, run);
            prev = date;
        }

        return new HomeActivity(weeks, current, longest, byDay.GetValueOrDefault(Local(now)));
    }

    private static int Level(int chars, int max) => chars switch
    {
        <= 0 => 0,
        _ when max <= 0 => 0,
        var c when c <= 0.25 * max => 1,
        var c when c <= 0.50 * max => 2,
        var c when c <= 0.75 * max => 3,
        _ => 4,
    };
}
