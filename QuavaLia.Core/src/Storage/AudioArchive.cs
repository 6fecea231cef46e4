using System.Globalization;
using System.IO;
using Serilog;

namespace QuavaLia.Core.Storage;

/// <summary>
/// Rolling archive of conversion audio. Each save writes <c>yyyyMMdd-HHmmss-fff.wav</c> under
/// <see cref="AppPaths.RecordingsDir"/>. Files are pruned by name, where an ordinal sort is also chronological, so that only
/// the newest <see cref="MaxCount"/> remain. Writes are atomic and fire-and-forget: an I/O failure is logged at Warning and
/// swallowed, so it can't break the conversion that triggered it.
/// </summary>
public sealed class AudioArchive
{
    public const int MaxCount = 1000;

    private static ILogger Logger => Log.ForContext("SourceContext", "app");
    private readonly TimeProvider _time;
    private readonly SemaphoreSlim _gate = new(1, 1);   // serializes save + prune so concurrent conversions can't race

    public AudioArchive(AppPaths paths, TimeProvider? time = null)
    {
        Directory = paths.RecordingsDir;
        _time = time ?? TimeProvider.System;
    }

    public string Directory { get; }

    /// <summary>Creates the directory, writes and prunes, all on a background task, so the caller is never blocked.</summary>
    public Task SaveAsync(byte[] wav) => Task.Run(async () =>
    {
        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            System.IO.Directory.CreateDirectory(Directory);   // inside try: an I/O failure creating the directory must not fault the fire-and-forget task
            string name = _time.GetLocalNow().ToString("yyyyMMdd-HHmmss-fff", CultureInfo.InvariantCulture) + ".wav";
            AtomicFile.Write(Path.Combine(Directory, name), wav);
            Prune();
        }
        catch (IOException e)
        {
            Logger.Warning("audio archive save failed: {Error}", e.GetType().Name);
        }
        finally { _gate.Release(); }
    });

    public int Count()
    {
        if (!System.IO.Directory.Exists(Directory)) return 0;
        return System.IO.Directory.GetFiles(Directory, "*.wav").Length;
    }

    private void Prune()
    {
        var files = System.IO.Directory.GetFiles(Directory, "*.wav").OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal).ToList();
        int excess = files.Count - MaxCount;
        for (int i = 0; i < excess; i++) File.Delete(files[i]);
    }
}
