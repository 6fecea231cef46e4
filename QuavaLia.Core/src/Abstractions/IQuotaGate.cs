/*
 * Checks whether dictation may proceed, names the wall kind to show, and records usage or
 * exhaustion.
 */
namespace QuavaLia.Core.Abstractions;

public enum QuotaWallKind { Free, Pro, FreePeriodEnded }

public interface IQuotaGate
{
    bool IsSignedIn { get; }
    bool CanDictateNow();
    QuotaWallKind CurrentWallKind();
    void CommitDictation(int chars);
    void MarkExhausted(bool freePeriodEnded);
}
