using QuavaLia.Core.Text;

namespace QuavaLia.Core.Storage;

/// <summary>The 首页 usage numbers, computed from History.</summary>
/// <remarks>
/// Pure function over finished entries, so it is cheap to recompute on Refresh. Empty History degrades
/// to all zeros, no exception. Minute values are rounded half away from zero.
/// </remarks>
public sealed record HomeStats(
    int DaysUsed,
    int DictationMinutes,
    int DictationCount,
    int TotalCharacters,
    int SavedMinutes,
    int CharsPerMinute)
{
    public const double TypingCharsPerMinute = 200.0;

    public static HomeStats Compute(IReadOnlyList<HistoryEntry> entries, TimeZoneInfo? timeZone = null)
    {
        var tz = timeZone ?? TimeZoneInfo.Local;
        var days = entries.Select(e => TimeZoneInfo.ConvertTime(e.Timestamp, tz).Date).Distinct().Count();
        var totalDur = entries.Sum(e => e.DurationSeconds);
        var totalChars = entries.Sum(e => Graphemes.Count(e.CleanedText));
        var typing = totalChars / TypingCharsPerMinute * 60.0;
        var saved = Math.Max(0.0, typing - totalDur);
        var speaking = totalDur / 60.0;
        var cpm = speaking > 0.083 ? totalChars / speaking : 0.0;
        return new HomeStats(
            days,
            Round(totalDur / 60.0),
            entries.Count,
            totalChars,
            Round(saved / 60.0),
            Round(cpm));
    }

    /// <summary>The 个性化分数 ring: accumulated data, not accuracy.</summary>
    public static int PersonalizationScore(int dictionaryTerms, int styleSamples, int historyEntries)
    {
        double w = Math.Min(1.0, dictionaryTerms / 30.0);
        double s = Math.Min(1.0, styleSamples / 20.0);
        double h = Math.Min(1.0, historyEntries / 100.0);
        return Round(w * 40 + s * 30 + h * 30);
    }

    private static int Round(double v) => (int)Math.Round(v, MidpointRounding.AwayFromZero);
}
