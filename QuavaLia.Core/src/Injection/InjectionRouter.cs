/*
 * Builds an injection plan for the foreground executable from the app map, and reshapes text to
 * fit that plan. PlanFor falls back from the exe's entry to the default entry, then to the default
 * chain, then to the clipboard alone.
 */
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.AppMap;

namespace QuavaLia.Core.Injection;

public sealed record InjectionPlan(
    IReadOnlyList<InjectionStrategyKind> Chain,
    bool TwoPhase,
    bool StripTrailingNewline,
    bool SingleLine);

/// <summary>Maps the foreground app to its injection plan (v0.3 §6.2).</summary>
public sealed class InjectionRouter
{
    private readonly AppMapTable _map;

    public InjectionRouter(AppMapTable map) => _map = map;

    public InjectionPlan PlanFor(string exeName)
    {
        var entry = _map.FindByExe(exeName) ?? _map.Default;
        var chain = entry.InjectWindows.Count > 0 ? entry.InjectWindows : _map.Default.InjectWindows;
        if (chain.Count == 0) chain = [InjectionStrategyKind.Clipboard];
        // Two-phase stays off for terminal entries even when the entry asks for it.
        return new InjectionPlan(chain, entry.TwoPhase && !entry.IsTerminal, entry.StripTrailingNewline, entry.SingleLine);
    }

    public static string Transform(string text, InjectionPlan plan, bool finalChunk = true)
    {
        var result = text;
        // Trailing newlines are trimmed only on the final chunk, so breaks between streamed chunks
        // survive.
        if (plan.StripTrailingNewline && finalChunk) result = result.TrimEnd('\r', '\n');
        // Every line break style becomes one space, so "a\r\nb\nc" becomes "a b c".
        if (plan.SingleLine) result = string.Join(" ", result.Split(["\r\n", "\n", "\r"], StringSplitOptions.None));
        return result;
    }
}
