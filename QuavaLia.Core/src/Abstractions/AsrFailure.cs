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
    /// <summary>The relay reported an error it gave no known code for.</summary>
    UplinkFailed = 7,
    /// <summary>No definite failure: the same as <see cref="None"/>.</summary>
    Unknown = None,
    /// <summary>The quota wall's name for <see cref="QuotaExceeded"/>.</summary>
    RateLimited = QuotaExceeded,
}
