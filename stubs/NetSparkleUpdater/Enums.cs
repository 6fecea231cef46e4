// Stand-in for the NetSparkleUpdater library, written from the App's calls.
namespace NetSparkleUpdater.Enums;

/// <summary>Which downloads must carry a valid signature.</summary>
public enum SecurityMode
{
    /// <summary>The appcast and the software download must both verify.</summary>
    Strict,
    /// <summary>Nothing is verified.</summary>
    Unsafe,
    /// <summary>Verified when a key and a signature exist; a bad signature still fails.</summary>
    UseIfPossible,
    /// <summary>The software download must verify; the appcast is taken as fetched.</summary>
    OnlyVerifySoftwareDownloads,
}

public enum UpdateAvailableResult
{
    None,
    InstallUpdate,
    SkipUpdate,
    RemindMeLater,
}

public enum ValidationResult
{
    Invalid,
    Valid,
    Unchecked,
}
