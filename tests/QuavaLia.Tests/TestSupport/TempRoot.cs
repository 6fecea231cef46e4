using QuavaLia.Core.Storage;

namespace QuavaLia.Tests.TestSupport;

/// <summary>A fresh app data root in the temp folder, deleted on dispose.</summary>
public sealed class TempRoot : IDisposable
{
    public TempRoot() => Paths = new AppPaths(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "qltest-" + Guid.NewGuid().ToString("N")));

    public AppPaths Paths { get; }

    public void Dispose()
    {
        try { Directory.Delete(Paths.Root, recursive: true); }
        catch (IOException) { }
    }
}

/// <summary>A clock the test moves by hand.</summary>
public sealed class FakeTime(DateTimeOffset now) : TimeProvider
{
    public DateTimeOffset Now { get; set; } = now;
    public override DateTimeOffset GetUtcNow() => Now;
}
