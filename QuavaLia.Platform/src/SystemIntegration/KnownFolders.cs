using System.Runtime.InteropServices;

namespace QuavaLia.Platform.SystemIntegration;

/// <summary>User folders. On Windows from the shell, so a relocated Downloads folder is honoured.</summary>
public static class KnownFolders
{
    private static readonly Guid DownloadsId = new("374DE290-123F-4565-9164-39C4925E467B");

    public static string Downloads =>
        (OperatingSystem.IsWindows() ? ShellFolder(DownloadsId) : null)
        ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");

    private static string? ShellFolder(Guid id)
    {
        if (SHGetKnownFolderPath(id, 0, 0, out var path) != 0) return null;
        try
        {
            return Marshal.PtrToStringUni(path);
        }
        finally
        {
            Marshal.FreeCoTaskMem(path);
        }
    }

    [DllImport("shell32.dll")]
    private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, nint hToken, out nint ppszPath);
}
