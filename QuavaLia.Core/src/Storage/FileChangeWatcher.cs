using System.IO;
using QuavaLia.Core.Diagnostics;

namespace QuavaLia.Core.Storage;

/// <summary>A debounced FileSystemWatcher over one file. Changed, Created, Deleted and Renamed on that file name all mean
/// the file's content changed. It makes one trailing callback per quiet window. Exceptions from the callback are logged,
/// not propagated, because the callback runs on a timer thread.</summary>
public sealed class FileChangeWatcher : IDisposable
{
    private static readonly TimeSpan Debounce = TimeSpan.FromMilliseconds(300);
    private readonly FileSystemWatcher _watcher;
    private readonly Action _onChange;
    private readonly Timer _timer;

    public FileChangeWatcher(string path, Action onChange)
    {
        _onChange = onChange;
        string dir = Path.GetDirectoryName(path)!;
        Directory.CreateDirectory(dir);   // FileSystemWatcher throws ArgumentException when the directory doesn't exist
        _timer = new Timer(_ => Fire(), null, Timeout.Infinite, Timeout.Infinite);
        _watcher = new FileSystemWatcher(dir, Path.GetFileName(path))
        {
            NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.CreationTime,
        };
        _watcher.Changed += OnEvent;
        _watcher.Created += OnEvent;
        _watcher.Deleted += OnEvent;
        _watcher.Renamed += OnEvent;
        _watcher.EnableRaisingEvents = true;
    }

    private void Fire()
    {
        try { _onChange(); }
        catch (Exception ex) { AppLog.App.Warning(ex, "file watcher: reload failed"); }
    }

    private void OnEvent(object sender, FileSystemEventArgs e) => _timer.Change(Debounce, Timeout.InfiniteTimeSpan);

    public void Dispose()
    {
        _watcher.Dispose();
        _timer.Dispose();
    }
}
