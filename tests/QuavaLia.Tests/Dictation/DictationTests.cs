/*
 * Exercises DictationCoordinator end to end through DictationRig. Each test presses and releases a
 * hotkey around fed audio, then checks the HUD state sequence, the field, the history store,
 * failure recovery, popups and the server's quota. The server transcribes by audio length, so a
 * one-second press yields Heard, which refine turns into Refined. Failure tests then call the
 * coordinator's retry or paste-raw paths, which read what FailureRecovery kept.
 */
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Asr;
using QuavaLia.Core.Hotkey;
using QuavaLia.Core.Localization;
using QuavaLia.Core.Storage;
using QuavaLia.Tests.TestSupport;
using System.Text.Json.Nodes;

namespace QuavaLia.Tests.Dictation;

/// <summary>One dictation job per test, through the coordinator, the relay and the refine stream of the stand-in.</summary>
public class DictationTests
{
    // The stand-in hears the length of the audio and tidies it into a sentence.
    internal const string Heard = "1.0 seconds of audio";
    /// <summary>
    /// Refined is Heard plus a final period, 21 characters, which is the amount the usage test
    /// expects to be charged.
    /// </summary>
    internal const string Refined = "1.0 seconds of audio.";

    [Fact]
    public async Task DictationInjectsTheRefinedTextRecordsItAndReportsUsage()
    {
        using var rig = await DictationRig.SignedInAsync();
        rig.Prefs.ShowStageTimings = true;

        await rig.DictateAsync();

        Assert.Equal(["Listening", "Transcribing", "Cleaning", "Success"], rig.HudSteps);
        Assert.Equal(Refined, rig.Primitives.Field);
        var entry = Assert.Single(rig.History.Entries);
        Assert.Equal((Heard, Refined), (entry.RawText, entry.CleanedText));
        // Usage reporting finishes asynchronously, so the account is awaited to idle before the
        // server's remaining quota is read; the charge is the refined text's length, not the
        // transcript's.
        await rig.Device.Account.WhenIdleAsync();
        Assert.Equal(OpsServer.OpsState.WeeklyLimitChars - Refined.Length, OpsServerHost.State.RemainingChars(rig.Email));
    }

    [Fact]
    public async Task TranslationHotkeyInjectsTheTranslationIntoTheTargetLanguage()
    {
        using var rig = await DictationRig.SignedInAsync();
        rig.Prefs.TranslateTarget = TranslationTarget.Japanese;

        await rig.DictateAsync(role: HotkeyRole.Translate);

        // The expected field is the refined text behind a target-language tag, and the single
        // history entry is flagged as a translation.
        Assert.Equal("[日语] " + Refined, rig.Primitives.Field);
        Assert.True(Assert.Single(rig.History.Entries).Translate);
    }

    [Fact]
    public async Task TooShortAPressInjectsNothingAndShowsTheHotkeyHint()
    {
        using var rig = await DictationRig.SignedInAsync();

        rig.Coordinator.HandlePressStart(HotkeyRole.Primary);
        // 0.2 seconds feeds two 100 ms frames and moves the clock by 0.2 s, short enough that the
        // job stops at TooShort with nothing injected.
        rig.Audio.Feed(0.2);
        await rig.ReleaseAsync(0.2);

        Assert.Equal(["Listening", "Transcribing", "TooShort"], rig.HudSteps);
        Assert.Equal("", rig.Primitives.Field);
        Assert.Equal(1, rig.Popups.HotkeyHints);
    }

    [Fact]
    public async Task EscCancelsTheRecording()
    {
        using var rig = await DictationRig.SignedInAsync();

        rig.Coordinator.HandlePressStart(HotkeyRole.Primary);
        rig.Audio.Feed(1.0);
        // Cancelling before the release means the later release must not transcribe or record
        // anything; the HUD goes straight from Listening to Cancelled.
        rig.Coordinator.CancelCurrentRecording();
        await rig.ReleaseAsync(1.0);

        Assert.False(rig.Coordinator.IsRecording);
        Assert.Equal(["Listening", "Cancelled"], rig.HudSteps);
        Assert.Equal("", rig.Primitives.Field);
        Assert.Empty(rig.History.Entries);
    }

    [Fact]
    public async Task UsedUpQuotaShowsTheWallInsteadOfRecording()
    {
        using var rig = await DictationRig.SignedInAsync(remainingChars: 0);

        // With zero quota on the server at sign-in, the press is refused before capture begins, so
        // Captures stays 0.
        rig.Coordinator.HandlePressStart(HotkeyRole.Primary);

        Assert.Equal(QuotaWallKind.Free, Assert.Single(rig.Popups.QuotaWalls.Items));
        Assert.False(rig.Coordinator.IsRecording);
        Assert.Equal(0, rig.Audio.Captures);
    }

    [Fact]
    public async Task RelayRefusingForQuotaShowsTheWall()
    {
        using var rig = await DictationRig.SignedInAsync();
        OpsServerHost.State.SetRemainingChars(rig.Email, 0);  // the client's copy still has quota

        rig.Coordinator.HandlePressStart(HotkeyRole.Primary);
        rig.Audio.Feed(1.0);
        // Recording proceeds here because the local quota copy allows it; the relay's refusal must
        // then raise the same wall as the refused press.
        await rig.ReleaseAsync(1.0);

        Assert.Equal(QuotaWallKind.Free, Assert.Single(rig.Popups.QuotaWalls.Items));
        Assert.Equal("", rig.Primitives.Field);
    }

    [Fact]
    public async Task UnreachableRelayKeepsTheAudioAndRetryDeliversTheText()
    {
        using var rig = await DictationRig.SignedInAsync();
        rig.NetworkDown = true;

        rig.Coordinator.HandlePressStart(HotkeyRole.Primary);
        rig.Audio.Feed(1.0);
        await rig.ReleaseAsync(1.0);

        Assert.IsType<HudState.Error>(rig.Hud.States.Items[^1]);
        Assert.Equal(RecoveryStage.Asr, rig.Recovery.Pending?.Stage);
        // The kept WAV is a 44-byte header plus one second of PCM, ten frames of 3200 bytes.
        Assert.Equal(44 + 32000, rig.Recovery.LoadWav()?.Length);

        rig.NetworkDown = false;
        // Retry reuses the kept audio once the network is back, and a successful delivery clears
        // the pending failure.
        await rig.Coordinator.RetryLastFailureAsync().WaitAsync(TimeSpan.FromSeconds(20));

        Assert.Equal(Refined, rig.Primitives.Field);
        Assert.Null(rig.Recovery.Pending);
    }

    [Fact]
    public async Task FailedRefineKeepsTheTranscriptAndPasteRawPastesIt()
    {
        using var rig = await DictationRig.SignedInAsync();
        rig.RefineClient.Timeout = TimeSpan.Zero;  // the refine exchange times out at once

        await rig.DictateAsync();

        // The last HUD state carries the timeout message, and the ASR transcript is kept for
        // PasteRawFromLastFailureAsync.
        Assert.Equal(new HudState.Error(L.ErrTimeout), rig.Hud.States.Items[^1]);
        Assert.Equal(Heard, rig.Recovery.Pending?.RawTranscript);

        await rig.Coordinator.PasteRawFromLastFailureAsync().WaitAsync(TimeSpan.FromSeconds(20));

        Assert.Equal(Heard, rig.Primitives.Field);
        Assert.Null(rig.Recovery.Pending);
    }

    [Fact]
    public async Task SnippetWhoseTriggerIsSpokenIsExpanded()
    {
        using var rig = await DictationRig.SignedInAsync();
        // The trigger equals the transcript exactly, so the snippet body replaces it and refine is
        // never asked.
        rig.Snippets.Upsert(Heard, "Kind regards,\nAda");

        await rig.DictateAsync();

        Assert.Equal("Kind regards,\nAda", rig.Primitives.Field);
        Assert.Equal("Kind regards,\nAda", Assert.Single(rig.History.Entries).CleanedText);
        Assert.Empty(rig.Refine.Requests.Items);
    }

    [Fact]
    public async Task DictionaryTermsGoToTheRelayAsHotwordsAndToRefineAsHints()
    {
        using var rig = await DictationRig.SignedInAsync();
        rig.Dictionary.AddManual("QuavaLia");

        await rig.DictateAsync();

        // The start frame is found by its action text among all ASR text frames of the job.
        var start = JsonNode.Parse(rig.AsrFrames.Items.First(f => f.Contains("\"start\"")))!;
        Assert.Equal(["QuavaLia"], start["context"]!["hotwords"]!.AsArray().Select(h => (string)h!));
        Assert.Equal(["QuavaLia"], Assert.Single(rig.Refine.Requests.Items).DictionaryHints);
    }

    [Fact]
    public async Task DictationStartedOnAnotherDeviceEndsTheRecordingWithItsMessage()
    {
        using var rig = await DictationRig.SignedInAsync();
        using var laptop = new ClientDevice("Laptop");
        await laptop.SignInAsync(rig.Email);

        rig.Coordinator.HandlePressStart(HotkeyRole.Primary);
        rig.Audio.Feed(1.0);
        await rig.Hud.States.WaitForAsync(s => s is HudState.Partial);
        // A second device of the same account starting an ASR session mid-recording preempts this
        // one.
        await using var elsewhere = new RelayAsrClient(laptop.Http, () => laptop.Account.AccessToken!).CreateSession([])!;
        await elsewhere.StartAsync();

        await rig.Hud.States.WaitForAsync(s => s == new HudState.Error(L.DevicePreempted));
        Assert.False(rig.Coordinator.IsRecording);
        Assert.Equal("", rig.Primitives.Field);
    }
}
