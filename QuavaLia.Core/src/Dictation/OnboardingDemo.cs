/*
 * Holds the onboarding dictation demo's state: its stage, an error text, and the raw and cleaned
 * transcripts, all guarded by one lock. Code in the same assembly advances it through SetStage,
 * SetError and SetResult. Each of these, along with Reset and the Active setter, raises Changed
 * after the lock is released.
 */
namespace QuavaLia.Core.Dictation;

/// <summary>听写引导页的体验示例状态。</summary>
public sealed class OnboardingDemo
{
    private readonly object _lock = new();
    private bool   _active;
    private DemoStage _stage;
    private string _errorMessage = "";
    private string _raw = "";
    private string _cleaned = "";

    public event Action? Changed;

    public bool Active
    {
        get { lock (_lock) return _active; }
        set { lock (_lock) _active = value; Changed?.Invoke(); }
    }

    public DemoStage Stage
    {
        get { lock (_lock) return _stage; }
    }

    public string ErrorMessage
    {
        get { lock (_lock) return _errorMessage; }
    }

    public string Raw
    {
        get { lock (_lock) return _raw; }
    }

    public string Cleaned
    {
        get { lock (_lock) return _cleaned; }
    }

    public void Reset()
    {
        // Reset leaves Active untouched.
        lock (_lock) { _stage = DemoStage.Idle; _errorMessage = ""; _raw = ""; _cleaned = ""; }
        Changed?.Invoke();
    }

    internal void SetStage(DemoStage stage)
    {
        lock (_lock) _stage = stage;
        Changed?.Invoke();
    }

    internal void SetError(string message)
    {
        // An error keeps any earlier Raw and Cleaned values. Only Reset clears them.
        lock (_lock) { _stage = DemoStage.Error; _errorMessage = message; }
        Changed?.Invoke();
    }

    internal void SetResult(string raw, string cleaned)
    {
        // Both texts and the Done stage are written under a single lock acquisition.
        lock (_lock) { _raw = raw; _cleaned = cleaned; _stage = DemoStage.Done; }
        Changed?.Invoke();
    }
}
