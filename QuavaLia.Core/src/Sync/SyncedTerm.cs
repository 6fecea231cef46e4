namespace QuavaLia.Core.Sync
{
    /// <summary>One <c>terms</c> section record: a word and its optional metadata.</summary>
    public sealed record SyncedTerm(string Word, bool? Auto, int? Freq, string Hint);
}
