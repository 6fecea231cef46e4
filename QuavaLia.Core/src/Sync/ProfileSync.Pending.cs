namespace QuavaLia.Core.Sync;

public sealed partial class ProfileSync
{
    /// <summary>Pending phrase removals after a local edit: the phrases the edit removed join the list, a phrase
    /// that is back in <paramref name="after"/> leaves it; capped at <see cref="MaxPendingPhrases"/>, oldest dropped first.</summary>
    internal static List<string> UpdatePendingPhrases(IReadOnlyList<string> pending,
        IReadOnlyList<string> before, IReadOnlyList<string> after)
    {
        var next = pending.Where(p => !after.Contains(p)).ToList();
        foreach (var p in before)
            if (!after.Contains(p) && !next.Contains(p)) next.Add(p);
        return next.Skip(Math.Max(0, next.Count - MaxPendingPhrases)).ToList();
    }
}
