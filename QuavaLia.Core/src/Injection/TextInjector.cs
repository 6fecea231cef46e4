using Serilog;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Text;

namespace QuavaLia.Core.Injection;

/// <summary>The single text-injection entry point (invariants 8 + 9). Re-reads
/// the target and its capabilities at send time — never cache them.</summary>
public sealed class TextInjector
{
    /// <summary>How long to wait for the user's modifier keys to physically
    /// release before injecting. Posting a synthetic keystroke while
    /// ctrl+win are still held combines (ctrl+win+shift+down = virtual
    /// desktop!), so this wait is mandatory; past the deadline the injection
    /// is abandoned.</summary>
    public static readonly TimeSpan ModifierReleaseTimeout = TimeSpan.FromMilliseconds(500);

    /// <summary>Small delay after the backspace phase so the target app settles
    /// before the paste arrives.</summary>
    public static readonly TimeSpan ReplaceSettleDelay = TimeSpan.FromMilliseconds(40);

    private readonly IInjectionPrimitives _primitives;
    private readonly InjectionRouter _router;
    private readonly IForegroundContext _foreground;
    private readonly IFieldContextReader? _fieldReader;

    private static ILogger Logger => Log.ForContext("SourceContext", "inject");

    public TextInjector(IInjectionPrimitives primitives, InjectionRouter router, IForegroundContext foreground,
        IFieldContextReader? fieldReader)
    {
        _primitives = primitives;
        _router = router;
        _foreground = foreground;
        _fieldReader = fieldReader;
    }

    /// <summary>Injects into the current foreground target. When expectedHwnd is
    /// supplied, every target capture must match that snapshot or the write is
    /// skipped — Ask mode uses this to keep a reply scoped to the window where
    /// the user started asking.</summary>
    public async Task<bool> InjectAsync(
        string text,
        bool finalChunk = true,
        CancellationToken ct = default,
        nint? expectedHwnd = null)
    {
        if (text.Length == 0)
        {
            return true; // nothing to insert (e.g. all-noise recording cleaned to "")
        }

        var target = _foreground.Capture();
        var hwnd = expectedHwnd ?? target.Hwnd;
        if (target.Hwnd != hwnd || !IsCurrentTarget(hwnd))
        {
            return false;
        }
        if (target.IsElevated)
        {
            // UIPI makes the write a silent no-op; say so instead of lying ok.
            Logger.Warning("injection skipped: foreground {Exe} is elevated (UIPI)", target.ExeName);
            return false;
        }

        var hasTarget = target.Hwnd != 0;
        var editable = _fieldReader?.IsFocusedEditable();
        var decision = InjectionFallbackPolicy.Decide(hasTarget, editable ?? true);
        if (decision == InjectionFallbackPolicy.Decision.ShowRecovery)
        {
            Logger.Warning("injection skipped: no foreground target");
            return false;
        }

        var plan = _router.PlanFor(target.ExeName);
        var payload = InjectionRouter.Transform(text, plan, finalChunk);
        if (payload.Length == 0)
        {
            return true;
        }

        if (!await WaitForModifiers(ct).ConfigureAwait(false)) return false;
        if (!IsCurrentTarget(hwnd)) return false; // target changed during the wait

        if (decision == InjectionFallbackPolicy.Decision.PasteFallback)
        {
            var pasted = await _primitives.PasteViaClipboardAsync(payload, ct, hwnd).ConfigureAwait(false);
            Logger.Information("focus not editable; clipboard fallback app={Exe} ok={Ok}", target.ExeName, pasted);
            return pasted;
        }

        foreach (var kind in plan.Chain)
        {
            if (!IsCurrentTarget(hwnd)) return false; // target changed between strategies
            var ok = await Run(kind, payload, ct, hwnd).ConfigureAwait(false);
            Logger.Information("injection via {Strategy} app={Exe} ok={Ok}", kind, target.ExeName, ok);
            if (ok) return true;
        }

        Logger.Warning("all injection strategies failed app={Exe}", target.ExeName);
        return false;
    }

    /// <summary>Two-phase tray swap (v0.3 §6.2, chat-style apps): the paste has
    /// already landed; now that the rewrite finished, backspace exactly the
    /// pasted unit away and paste the cleaned text in its place.
    ///
    /// Abandons (returns <see cref="ReplaceOutcome.Abandoned"/>, leaving the raw
    /// paste in place) when the user presses anything or moves to another
    /// window before the backspaces start. Returns
    /// <see cref="ReplaceOutcome.Failed"/> when the backspaces or the paste
    /// after them do not land.</summary>
    public async Task<ReplaceOutcome> ReplaceWithCleanedAsync(string pastedRaw, string cleaned, nint expectedHwnd,
        Func<bool> userInterrupted, CancellationToken ct = default)
    {
        if (cleaned.Length == 0) return ReplaceOutcome.Abandoned;

        var target = _foreground.Capture();
        if (target.IsElevated || target.Hwnd == 0) return ReplaceOutcome.Abandoned;

        var plan = _router.PlanFor(target.ExeName);

        // Last chance to abandon. Once the first backspace is posted it can no
        // longer be unsent — so the decision to proceed is made here, and only
        // here. Anything after this can fail to *replace* but never to *stop*.
        if (!await WaitForModifiers(ct).ConfigureAwait(false)) return ReplaceOutcome.Abandoned;
        if (_foreground.CurrentHwnd() != expectedHwnd)
        {
            Logger.Information("two-phase swap abandoned: foreground window changed");
            return ReplaceOutcome.Abandoned;
        }
        if (userInterrupted())
        {
            Logger.Information("two-phase swap abandoned: user pressed a key");
            return ReplaceOutcome.Abandoned;
        }

        // One backspace per grapheme the paste rendered.
        var count = Graphemes.Count(InjectionRouter.Transform(pastedRaw, plan));
        if (count > 0 && !await _primitives.SendBackspacesAsync(count, ct, expectedHwnd).ConfigureAwait(false))
            return ReplaceOutcome.Failed;

        await Task.Delay(ReplaceSettleDelay, ct).ConfigureAwait(false);

        if (!await WaitForModifiers(ct).ConfigureAwait(false) || !IsCurrentTarget(expectedHwnd) || userInterrupted())
            return ReplaceOutcome.Failed;

        var pasted = await _primitives.PasteViaClipboardAsync(
            InjectionRouter.Transform(cleaned, plan), ct, expectedHwnd).ConfigureAwait(false);
        Logger.Information("two-phase swap app={Exe} ok={Ok}", target.ExeName, pasted);

        return pasted ? ReplaceOutcome.Replaced : ReplaceOutcome.Failed;
    }

    /// <summary>Put injected text back on the clipboard — the lost-injection
    /// fallback (invariant 16).</summary>
    public void CopyToClipboard(string text) => _primitives.CopyToClipboard(text);

    private bool IsCurrentTarget(nint hwnd) => hwnd != 0 && _foreground.CurrentHwnd() == hwnd;

    private async Task<bool> WaitForModifiers(CancellationToken ct)
    {
        var released = await _primitives.WaitForModifiersReleasedAsync(ModifierReleaseTimeout, ct).ConfigureAwait(false);
        if (!released)
        {
            Logger.Warning("modifiers still held after {Ms}ms; injection deferred", ModifierReleaseTimeout.TotalMilliseconds);
        }

        return released;
    }

    private Task<bool> Run(InjectionStrategyKind kind, string text, CancellationToken ct, nint hwnd) => kind switch
    {
        InjectionStrategyKind.Clipboard => _primitives.PasteViaClipboardAsync(text, ct, hwnd),
        InjectionStrategyKind.Keystroke => _primitives.TypeUnicodeAsync(text, ct, hwnd),
        InjectionStrategyKind.Uia => _primitives.SetViaUiaAsync(text, ct, hwnd),
        _ => Task.FromResult(false),
    };
}
