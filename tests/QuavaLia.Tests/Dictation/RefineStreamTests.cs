/*
 * Drives the refine client end to end against the test server, and the stream accumulator on its
 * own. Each network test signs in a fresh device, builds a client on that device's HTTP stack and
 * token, and sends one fixed request. The last theory feeds raw stream lines straight into an
 * accumulator, with no server involved.
 */
using System.Net;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Net;
using QuavaLia.Tests.TestSupport;

namespace QuavaLia.Tests.Dictation;

/// <summary>The refine SSE stream against the stand-in, which answers with the raw text tidied.</summary>
public class RefineStreamTests
{
    /// <summary>
    /// The raw text holds a run of spaces, so the tidied "Hello world." differs visibly from it.
    /// The target is null-forgiven, so a dictation request carries no target language.
    /// </summary>
    private static RefineRequest Request(RefineTask task = RefineTask.Dictate, string? target = null) =>
        new("hello   world", task, "everyday", target!, null!, "notepad.exe", [], null, null, null);

    /// <summary>
    /// The token is read through a lambda on each call, not captured once, so the client sees a
    /// token that is renewed after it is built. The caller owns the device and must dispose it.
    /// </summary>
    private static async Task<(ClientDevice Device, OpsRefineClient Client)> SignedInAsync(string email)
    {
        var device = new ClientDevice();
        await device.SignInAsync(email);
        return (device, new OpsRefineClient(device.Http, () => device.Account.AccessToken!));
    }

    [Fact]
    public async Task DeltasArriveAsTheyGrowAndTheFinalTextIsTheResult()
    {
        var (device, client) = await SignedInAsync(OpsServerHost.NewEmail());
        using var _ = device;
        var deltas = new List<string>();

        var result = await client.RefineAsync(Request(), deltas.Add);

        Assert.Equal(("Hello world.", AsrFailure.None), (result.Text, result.Failure));
        Assert.True(deltas.Count > 1);
        // Pairs each delta with the one after it. Every later delta must begin with the earlier
        // one, so the deltas are the growing text so far rather than separate fragments.
        Assert.All(deltas.Zip(deltas.Skip(1)), d => Assert.StartsWith(d.First, d.Second));
        Assert.Equal(result.Text, deltas[^1]);
    }

    [Fact]
    public async Task TranslationComesBackInItsTargetLanguageWithoutALiveSession()
    {
        var (device, client) = await SignedInAsync(OpsServerHost.NewEmail());
        using var _ = device;

        // A null delta callback is passed, so this translation gets its result without any live
        // delta handler.
        var result = await client.RefineAsync(Request(RefineTask.Translate, "日语"), null!);

        Assert.Equal(("[日语] Hello world.", AsrFailure.None), (result.Text, result.Failure));
    }

    [Theory]
    [InlineData(429, AsrFailure.QuotaExceeded)]
    [InlineData(503, AsrFailure.Server)]
    public async Task ErrorAnswersGiveTheirFailureAndStatus(int status, AsrFailure failure)
    {
        var email = OpsServerHost.NewEmail();
        var (device, client) = await SignedInAsync(email);
        using var _ = device;
        // A 429 comes from emptying this email's quota on the server. A 503 comes from a client
        // whose handler answers with that status. The token "token" is only a placeholder for that
        // handler.
        if (status == 429) OpsServerHost.State.SetRemainingChars(email, 0);
        else client = new OpsRefineClient(new OpsHttp(device.Endpoint, device.Identity, device.Http.Version,
                new StatusHandler((HttpStatusCode)status)), () => "token");

        var result = await client.RefineAsync(Request(), _ => { });

        // On an error answer the text is empty, and both the mapped failure and the raw HTTP
        // status are reported.
        Assert.Equal(("", failure, status), (result.Text, result.Failure, result.HttpStatus));
    }

    /// <summary>
    /// Rows: "data:" works with or without a space, and "Hel" plus "lo " gives "Hello" without the
    /// trailing space; a finalText line replaces the accumulated "helo"; lines after [DONE] are
    /// ignored; event and ": keep-alive" comment lines add nothing.
    /// </summary>
    [Theory]
    [InlineData("Hello", """data: {"choices":[{"delta":{"content":"Hel"}}]}""", """data:{"choices":[{"delta":{"content":"lo "}}]}""", "data: [DONE]")]
    [InlineData("Hello", """data: {"choices":[{"delta":{"content":"helo"}}]}""", """data: {"finalText":"Hello"}""", "data: [DONE]")]
    [InlineData("Hello", """data: {"choices":[{"delta":{"content":"Hello"}}]}""", "data: [DONE]", """data: {"choices":[{"delta":{"content":" again"}}]}""")]
    [InlineData("Hello", "event: delta", """data: {"choices":[{"delta":{"content":"Hello"}}]}""", ": keep-alive")]
    public void StreamLinesAddUpToTheResult(string result, params string[] lines)
    {
        var acc = new SseAccumulator();
        foreach (var line in lines) acc.Feed(line);

        Assert.Equal(result, acc.Result);
    }
}
