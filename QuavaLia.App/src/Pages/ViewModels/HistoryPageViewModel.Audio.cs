using System.Globalization;
using System.IO;
using CommunityToolkit.Mvvm.Input;
using QuavaLia.Core.Storage;

namespace QuavaLia.App.Pages.ViewModels;

/// <summary>
/// The recording of an entry. The audio archive names each file by the local time the key was
/// released, shortly before the entry was written, so an entry's recording is the newest file at
/// or before its timestamp within <see cref="RecordingWindow"/>.
/// </summary>
public sealed partial class HistoryPageViewModel
{
    private static readonly TimeSpan RecordingWindow = TimeSpan.FromMinutes(2);

    private string RecordingsDir => new AppPaths(Path.GetDirectoryName(_history.FilePath)!).RecordingsDir;

    /// <summary>True when the archive holds any recording (audio saving is on or was).</summary>
    public bool HasRecordings => Directory.Exists(RecordingsDir) && Directory.EnumerateFiles(RecordingsDir, "*.wav").Any();

    /// <summary>Plays the entry's recording; without one, shows the archive folder.</summary>
    [RelayCommand]
    private void PlayAudio(HistoryRowItem row)
    {
        if (FindRecording(Directory.Exists(RecordingsDir) ? Directory.GetFiles(RecordingsDir, "*.wav") : [], row.Entry) is { } path)
            _shell.OpenFile(path);
        else
            _shell.RevealInExplorer(RecordingsDir);
    }

    public static string? FindRecording(IEnumerable<string> files, HistoryEntry entry)
    {
        var at = entry.Timestamp.ToLocalTime().DateTime;
        string? best = null;
        var bestTime = DateTime.MinValue;
        foreach (var file in files)
        {
            if (!DateTime.TryParseExact(Path.GetFileNameWithoutExtension(file), "yyyyMMdd-HHmmss-fff",
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out var saved))
                continue;
            if (saved > at || at - saved > RecordingWindow || saved <= bestTime) continue;
            best = file;
            bestTime = saved;
        }
        return best;
    }
}
