/*
 * Drives RelayAsrClient sessions over real WebSockets against the OpsServerHost server, checking
 * byte counts through the transcript text it sends back. Each test signs a fresh ClientDevice in
 * and builds a client whose token getter reads that device's account. The test then either streams
 * audio through a session or replays a whole WAV. RecordingWs is plugged into the device's HTTP
 * layer where the sent text frames, or a refused or dropped connection, matter.
 */
using System.Text.Json.Nodes;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Asr;
using QuavaLia.Tests.Dictation;
using QuavaLia.Tests.TestSupport;

namespace QuavaLia.Tests.Asr;

/// <summary>The ASR relay session against the stand-in, whose transcript tells the length of the audio it got.</summary>
public class RelayAsrStreamTests
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    private static async Task<ClientDevice> SignedInAsync(string? email = null)
    {
        var device = new ClientDevice();
        await device.SignInAsync(email ?? OpsServerHost.NewEmail());
        return device;
    }

    /// <summary>
    /// A non-null token replaces the account's access token in the getter; the failure test passes
    /// one the server does not accept.
    /// </summary>
    private static RelayAsrClient Client(ClientDevice device, string? token = null) =>
        new(device.Http, () => token ?? device.Account.AccessToken!);

    [Fact]
    public async Task StartsWithTheHotwordsBuffersAudioUntilStartedAndFinishesWithTheTranscript()
    {
        using var device = await SignedInAsync();
        var sent = new Recorded<string>();
        device.Http.WebSocketFactory = RecordingWs.Factory(sent);
        var partials = new Recorded<string>();
        await using var session = Client(device).CreateSession(["QuavaLia", "Ada"])!;
        session.PartialText += partials.Add;

        var start = session.StartAsync();
        session.SendAudio(new byte[16000]);  // before "started": held back, then sent first
        await start.WaitAsync(Wait);
        // Two 16000-byte chunks make 32000 bytes, which comes back as 1.0 seconds; the next test
        // sends 16000 bytes alone and gets 0.5 seconds.
        session.SendAudio(new byte[16000]);
        // Waiting for any partial ensures the relay has answered with audio before FinishAsync is
        // called.
        await partials.WaitForAsync(_ => true);
        var result = await session.FinishAsync().WaitAsync(Wait);

        Assert.Equal(("1.0 seconds of audio", AsrFailure.None), (result.Text, result.Failure));
        // Only text frames are recorded, so the held-back audio sits between the start frame,
        // which carries the hotwords in order, and the finish frame.
        var first = JsonNode.Parse(sent.Items[0])!;
        Assert.Equal("start", (string?)first["action"]);
        Assert.Equal(["QuavaLia", "Ada"], first["context"]!["hotwords"]!.AsArray().Select(h => (string)h!));
        Assert.Equal("""{"action":"finish"}""", sent.Items[^1]);
    }

    [Fact]
    public async Task ReleasedBeforeStartedStillSendsTheHeldBackAudio()
    {
        using var device = await SignedInAsync();
        await using var session = Client(device).CreateSession([])!;

        // The start task is not awaited, so FinishAsync runs before the start reply; the 16000
        // bytes held back until then must still reach the relay.
        _ = session.StartAsync();
        session.SendAudio(new byte[16000]);
        var result = await session.FinishAsync().WaitAsync(Wait);

        Assert.Equal(("0.5 seconds of audio", AsrFailure.None), (result.Text, result.Failure));
    }

    [Theory]
    [InlineData("signed out", AsrFailure.Unauthorized)]
    [InlineData("quota used up", AsrFailure.QuotaExceeded)]
    [InlineData("unreachable", AsrFailure.Network)]
    [InlineData("connection lost", AsrFailure.Network)]
    [InlineData("started elsewhere", AsrFailure.Preempted)]
    public async Task FailuresEndTheSessionWithTheirAsrFailure(string cause, AsrFailure failure)
    {
        var email = OpsServerHost.NewEmail();
        using var device = await SignedInAsync(email);
        // Zeroing the server-side quota makes the relay refuse the start.
        if (cause == "quota used up") OpsServerHost.State.SetRemainingChars(email, 0);
        // For "unreachable" every new connection refuses to connect; for "connection lost" the
        // connect succeeds but the first receive aborts it.
        device.Http.WebSocketFactory = RecordingWs.Factory(new(), () => cause == "unreachable", drop: cause == "connection lost");
        var asr = Client(device, cause == "signed out" ? "expired-token" : null);
        await using var session = asr.CreateSession([])!;

        // StartAsync need not throw for every cause; when it does, the exception must carry the
        // same failure the final result reports.
        try { await session.StartAsync().WaitAsync(Wait); }
        catch (AsrStreamException e) { Assert.Equal(failure, e.Failure); }
        session.SendAudio(new byte[16000]);
        // A second sign-in of the same account starting its own session takes the relay over,
        // which must end this session with Preempted.
        if (cause == "started elsewhere")
        {
            using var laptop = await SignedInAsync(email);
            await using var other = Client(laptop).CreateSession([])!;
            await other.StartAsync().WaitAsync(Wait);
        }
        var result = await session.FinishAsync().WaitAsync(Wait);

        Assert.Equal(("", failure), (result.Text, result.Failure));
    }

    [Fact]
    public async Task TranscribeReplaysAWholeWav()
    {
        using var device = await SignedInAsync();

        // 48000 bytes of PCM wrapped in a WAV are replayed in one call and reported as 1.5
        // seconds, the same 32000 bytes per second as above.
        var result = await Client(device).TranscribeAsync(FakeAudio.Wav(new byte[48000]), []).WaitAsync(Wait);

        Assert.Equal(("1.5 seconds of audio", AsrFailure.None), (result.Text, result.Failure));
    }
}
