namespace QuavaLia.Core.Diagnostics;

/// <summary>
/// A remediation the hub can offer on a non-pass check row — the repair hub's only auto-fix (“收音工具箱”).
/// Lives in core (not the WPF shell) so the row-to-action mapping is unit-testable; the dispatcher that
/// actually opens an OS pane is the WPF shell.
/// </summary>
public enum RepairFix
{
    /// <summary>No auto-fix for this row (a status-only check, e.g. the InventoryAgent boundary).</summary>
    None,
    /// <summary>Open Windows' microphone-privacy settings pane — the one-click recovery for the only
    /// app-specific failure here ("收不到声音").</summary>
    OpenMicrophoneSettings,
}

/// <summary>
/// The external inventory agent's three-way contract — exit code is ground truth (mirrors macOS's
/// `OldSelfInventory.inventoryDetectionStatus`).
/// </summary>
public enum RepairStepState
{
    Pending,
    Running,
    Passed,
    /// <summary>Warning yellow: the agent returned 1 or 2 — undetected apps / read failures; diagnostics continue.</summary>
    Warning,
    /// <summary>Red: exit not in {0,1,2}, start failure, or timeout — route to volunteer support.</summary>
    Failed,
}
