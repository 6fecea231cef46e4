using QuavaLia.Core.Abstractions;

namespace QuavaLia.Core.Net;

public sealed partial class OpsHttp
{
    /// <summary>The paths of the two streaming endpoints, relative to the base.</summary>
    internal EndpointPaths Endpoints { get; } = new();

    /// <summary>The path against the base this request should go to.</summary>
    internal Uri Resolve(string path) => new(Endpoint.PickRequestBase(), path);

    /// <summary>A request to <paramref name="uri"/> with the identity and version headers.</summary>
    internal HttpRequestMessage PinnedRequest(Uri uri, HttpMethod method)
    {
        var req = new HttpRequestMessage(method, uri);
        Stamp(req, null);
        return req;
    }

    /// <summary>The failure a non-2xx response stands for, read from its error envelope.</summary>
    internal async Task<AsrFailure> ErrorAsync(HttpResponseMessage resp, CancellationToken ct)
    {
        var body = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        return OpsException.FromResponse((int)resp.StatusCode, body).ToFailure();
    }

    internal int? RetryAfterSecondsOf(HttpResponseMessage resp) =>
        resp.Headers.RetryAfter?.Delta is { } delta ? (int)delta.TotalSeconds : null;

    internal sealed class EndpointPaths
    {
        public string AsrStream => "/v1/asr/stream";
        public string RefineStream => "/v1/refine/stream";
    }
}
