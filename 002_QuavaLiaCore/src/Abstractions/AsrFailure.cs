namespace QuavaLia.Core.Abstractions;

/// <summary>Reason an ASR transcription failed.</summary>
public enum AsrFailure
{
    None = 0,
    Preempted = 1,
    QuotaExceeded = 2,
    FreePeriodEnded = 3,
    Unauthorized = 4,
    Network = 5,
    Server = 6,
}
