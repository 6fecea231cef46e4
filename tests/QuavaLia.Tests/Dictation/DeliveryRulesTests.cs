/*
 * Runs whole dictations through DictationRig and inspects what RecordingPrimitives recorded, to
 * check how refined text reaches the focused field. The tests cover two-phase paste, live typing,
 * falling back through injection strategies and the scene each refine request names. Each case
 * compares the joined operation log, the final field text and, where delivery gives up, the
 * copy-last popup or clipboard.
 */
using QuavaLia.Core.Abstractions;

namespace QuavaLia.Tests.Dictation;

/// <summary>How the refined text reaches the foreground app.</summary>
public class DeliveryRulesTests
{
    private const string Heard = DictationTests.Heard, Refined = DictationTests.Refined;

    /// <summary>
    /// In the first row the 20-character transcript is pasted, 20 backspaces remove it, then the
    /// refined text is pasted; in the second, a keystroke while Cleaning is shown leaves the
    /// transcript and offers the refined text through the copy-last popup.
    /// </summary>
    [Theory]
    [InlineData(false, "Clipboard:" + Heard + "|Backspace:20|Clipboard:" + Refined, Refined, null)]
    [InlineData(true, "Clipboard:" + Heard, Heard, Refined)] // the user typed meanwhile: the transcript stays
    public async Task TwoPhasePastePastesTheTranscriptThenSwapsInTheRefinedText(bool userTypes, string ops, string field, string? offered)
    {
        using var rig = await DictationRig.SignedInAsync();
        rig.Prefs.TwoPhasePaste = true;
        rig.Foreground.Exe = "chrome.exe";
        // The hook fires when the HUD shows Cleaning, after the transcript was pasted and while
        // refine runs.
        if (userTypes) rig.Hud.OnShow = s => { if (s is HudState.Cleaning) rig.Keyboard.UserTypes(); };

        await rig.DictateAsync();

        Assert.Equal(ops, string.Join("|", rig.Primitives.Ops.Items));
        Assert.Equal(field, rig.Primitives.Field);
        Assert.Equal(offered, rig.Popups.CopyLast.Items.SingleOrDefault());
    }

    [Theory]
    [InlineData(false, 2)] // typed while the refine stream runs
    [InlineData(true, 1)]  // the field is read for context: typed once, at the end
    public async Task RefinedTextIsTypedLiveAsItStreams(bool fieldContext, int pieces)
    {
        using var rig = await DictationRig.SignedInAsync();
        rig.Prefs.BgContext = fieldContext;

        await rig.DictateAsync();

        Assert.Equal(Refined, rig.Primitives.Field);
        // The op count equals the number of injection calls, so it tells streamed pieces from one
        // final insert.
        Assert.Equal(pieces, rig.Primitives.Ops.Items.Count);
    }

    [Theory]
    [InlineData(true, "", "Uia")]                   // notepad's chain: UIA, then the clipboard
    [InlineData(true, "Uia", "Clipboard")]
    [InlineData(false, "", "Clipboard")]            // focus not editable: paste
    [InlineData(true, "Uia,Clipboard", "CopyLast")] // nothing lands: copy-last popup, text on the clipboard
    public async Task InjectionFallsBackAlongTheAppsChain(bool editable, string failing, string landedBy)
    {
        using var rig = await DictationRig.SignedInAsync();
        rig.FieldReader.Editable = editable;
        foreach (var kind in failing.Split(',', StringSplitOptions.RemoveEmptyEntries))
            rig.Primitives.Failing.Add(Enum.Parse<InjectionStrategyKind>(kind));

        await rig.DictateAsync();

        var field = rig.Primitives.Field;
        // The strategy is the op name before the colon; an empty field means nothing landed, and
        // the refined text is then looked for on the clipboard.
        var landed = field.Length > 0
            ? string.Join(",", rig.Primitives.Ops.Items.Select(o => o[..o.IndexOf(':')]).Distinct())
            : "CopyLast";
        var text = field.Length > 0 ? field : rig.Primitives.Clipboard;
        Assert.Equal((landedBy, Refined), (landed, text));
    }

    [Theory]
    [InlineData("OUTLOOK.EXE", "email")]
    [InlineData("Weixin.exe", "chat")]
    [InlineData("unknown.exe", null)]
    public async Task RefineIsAskedForTheSceneOfTheForegroundApp(string exe, string? scene)
    {
        using var rig = await DictationRig.SignedInAsync();
        rig.Foreground.Exe = exe;

        await rig.DictateAsync();

        // Exactly one refine request is expected, carrying the scene the shared app map gives the
        // exe (null for an unknown one) and the exe name as its app bundle.
        var request = Assert.Single(rig.Refine.Requests.Items);
        Assert.Equal((scene, exe), (request.SceneMode, request.AppBundle));
    }
}
