namespace QuavaLia.Core.Storage;

/// <summary>
/// The open-time reveal on the app home's writing card.
/// </summary>
public static class HomeReveal
{
    public const double StatsDelay = 0.00;
    public const double ActivityDelay = 0.30;
    public const double CountDuration = 0.90;
    public const double HeatDelay = 0.50;
    public const double HeatSweep = 0.40;
    public const double CellFade = 0.15;
    public static double Total => Math.Max(ActivityDelay + CountDuration, HeatDelay + HeatSweep + CellFade);

    /// <summary>Stats settle first, 0–900 ms.</summary>
    public static double Stats(double t) => Count(t - StatsDelay);

    /// <summary>The activity summary holds back 300 ms, same decel.</summary>
    public static double Activity(double t) => Count(t - ActivityDelay);

    /// <summary>The heat grid sweeps columns left→right 500→900 ms, 150 ms fades.</summary>
    public static double Cell(double t, int column, int columns)
    {
        var start = HeatDelay + (columns > 1 ? HeatSweep * column / (columns - 1) : 0);
        return Math.Clamp((t - start) / CellFade, 0, 1);
    }

    /// <summary>A count scaled by progress, rounded half away from zero; full
    /// progress shows the value itself.</summary>
    public static int Scale(int value, double progress) =>
        progress >= 1 ? value : (int)Math.Round(value * progress, MidpointRounding.AwayFromZero);

    /// <summary>0 at the reveal's start, 1 from CountDuration on, decel between.</summary>
    private static double Count(double elapsed)
    {
        var x = Math.Clamp(elapsed / CountDuration, 0, 1);
        return 1 - Math.Pow(1 - x, 3);
    }
}
