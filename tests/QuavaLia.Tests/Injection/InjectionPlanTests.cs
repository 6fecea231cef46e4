/*
 * Checks two things against the shared app map. First, a foreground exe picks an injection chain,
 * a two-phase flag and a text transform. Second, the scene mode comes from an explicit cleanup
 * mode, else the app, else a browser tab title. The router and the scene resolver read the same
 * shared table.
 */
using QuavaLia.Core.AppMap;
using QuavaLia.Core.Injection;
using QuavaLia.Core.Refine;
using QuavaLia.Core.Storage;

namespace QuavaLia.Tests.Injection;

public class InjectionPlanTests
{
    private readonly InjectionRouter _router = new(AppMapTable.Shared);
    private readonly SceneModeResolver _scenes = new(AppMapTable.Shared);

    /// <summary>
    /// Rows: the terminal types by keystroke first and turns newlines into spaces; Chrome keeps
    /// newlines and is two-phase; an unknown exe falls back to Clipboard then Keystroke.
    /// </summary>
    [Theory]
    [InlineData("windowsterminal.exe", "Keystroke,Clipboard", false, "git status\nls", "git status ls")]
    [InlineData("chrome.exe", "Clipboard,Uia", true, "Hi\nthere\n", "Hi\nthere\n")]
    [InlineData("unknown.exe", "Clipboard,Keystroke", false, "a\nb\n", "a\nb\n")]
    public void ForegroundAppChoosesThePlanAndTheTextTransform(string exe, string chain, bool twoPhase, string text, string typed)
    {
        var plan = _router.PlanFor(exe);

        Assert.Equal((chain, twoPhase), (string.Join(",", plan.Chain), plan.TwoPhase));
        Assert.Equal(typed, InjectionRouter.Transform(text, plan));
    }

    [Fact]
    public void BrowserTabTitleResolvesToItsWebAppEntry()
    {
        // The title carries extra text such as a count and an address. The Gmail suffix is still
        // enough to pick the web-app entry.
        var entry = AppMapTable.Shared.ResolveForContext("chrome.exe", "Inbox (3) - me@example.com - Gmail");

        Assert.Equal("gmail", entry?.Id);
        Assert.Equal("email", _scenes.Resolve(CleanupMode.Auto, "chrome.exe", "Inbox (3) - me@example.com - Gmail"));
    }

    [Theory]
    [InlineData(CleanupMode.Auto, "msedge.exe", "Roadmap – notion", "note")]     // title rules ignore case
    [InlineData(CleanupMode.Auto, "chrome.exe", "YouTube", null)]                // browser without a rule
    [InlineData(CleanupMode.Auto, "WindowsTerminal.exe", "Gmail", "command")]   // title rules are for browsers only
    [InlineData(CleanupMode.Auto, "unknown.exe", "", null)]
    [InlineData(CleanupMode.Casual, "chrome.exe", "Inbox - Gmail", "chat")]     // an explicit mode wins
    public void SceneModeComesFromTheModeTheAppOrTheTab(CleanupMode mode, string exe, string title, string? scene)
    {
        Assert.Equal(scene, _scenes.Resolve(mode, exe, title));
    }
}
