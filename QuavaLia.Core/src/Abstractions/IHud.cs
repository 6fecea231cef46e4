using System;
using QuavaLia.Core;

namespace QuavaLia.Core.Abstractions;

/// <summary>
/// HUD display control (spec §7.1 HUD window strategy, §10.2/10.3 in-place completion).
/// </summary>
public interface IHud
{
    /// <summary>Show/update; transitions to Idle = hidden.</summary>
    void Show(HudState state);
    void Hide();

    /// <summary>Cancel button clicked (§7.1 interaction exception).</summary>
    event Action CancelRequested;

    /// <summary>In-place completion commit (§10.2).</summary>
    event Action CommitRequested;

    /// <summary>Undo back to the original text (§10.2-5).</summary>
    event Action UndoRequested;

    /// <summary>Complete the cleaning-progress indicator.</summary>
    void SealCleaningProgress();
}
