namespace QuavaLia.App.Overlays;

/// <summary>
/// Where an overlay snaps to relative to the primary monitor's work area.
/// </summary>
public enum OverlayAnchor
{
    /// <summary>
    /// Bottom-center, just above the bottom edge of the work area.
    /// </summary>
    AboveWorkAreaBottom,

    /// <summary>
    /// Horizontally centered, below the work area's vertical center.
    /// </summary>
    CenterBelow,

    /// <summary>
    /// Top-right corner of the work area.
    /// </summary>
    TopRight,
}
