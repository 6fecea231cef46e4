namespace QuavaLia.Tests.TestSupport;

/// <summary>A pass-through HTTP handler that completes waits registered for a method and path when the
/// matching response arrives.</summary>
public sealed class WireTap() : DelegatingHandler(new HttpClientHandler())
{
    private readonly List<(HttpMethod Method, string Path, TaskCompletionSource Done)> _waits = [];

    /// <summary>Completes when the next <paramref name="method"/> request to <paramref name="path"/> is answered.</summary>
    public Task Next(HttpMethod method, string path)
    {
        var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        lock (_waits) _waits.Add((method, path, done));
        return done.Task;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        var response = await base.SendAsync(request, ct);
        lock (_waits)
            foreach (var w in _waits.Where(w => w.Method == request.Method && w.Path == request.RequestUri!.AbsolutePath).ToList())
            {
                _waits.Remove(w);
                w.Done.TrySetResult();
            }
        return response;
    }
}
