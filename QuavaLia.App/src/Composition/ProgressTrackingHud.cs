using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Dictation;

namespace QuavaLia.App.Composition;

/// <summary>
/// Composition-root <see cref="IHud"/> adapter: forwards every call to the real Windows overlay and owns the
/// app's <see cref="CleaningProgress"/>, starting and sealing it as the HUD moves through its states.
/// </summary>
internal sealed class ProgressTrackingHud : IHud
{
    private readonly CleaningProgress _progress = new();
    private IHud _inner = null!;
    private bool _thinking;

    public void Attach(IHud inner)
    {
        _inner = inner;
        _inner.CancelRequested += () => CancelRequested?.Invoke();
        _inner.CommitRequested += () => CommitRequested?.Invoke();
        _inner.UndoRequested += () => UndoRequested?.Invoke();
    }

    public double Fraction() => _progress.Fraction(DateTimeOffset.UtcNow);

    public event Action? CancelRequested;
    public event Action? CommitRequested;
    public event Action? UndoRequested;

    public void Show(HudState state)
    {
        var thinking = state is HudState.Transcribing or HudState.Cleaning;
        if (state is HudState.Transcribing || (state is HudState.Cleaning && !_thinking))
        {
            _progress.Begin();
        }
        _thinking = thinking;
        _inner.Show(state);
    }

    public void Hide()
    {
        _thinking = false;
        _inner.Hide();
    }

    public void SealCleaningProgress()
    {
        _progress.Seal();
        _inner.SealCleaningProgress();
    }
}
