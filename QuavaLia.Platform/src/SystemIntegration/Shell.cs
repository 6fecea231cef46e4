using System.Diagnostics;
using System.Runtime.Versioning;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Diagnostics;

namespace QuavaLia.Platform.SystemIntegration;

/// <summary>Hands URLs, files and folders to the Windows shell. Failures are logged, never thrown.</summary>
[SupportedOSPlatform("windows")]
public sealed class Shell : IShell
{
    public void OpenUrl(string url) => Launch(new ProcessStartInfo(url) { UseShellExecute = true });

    public void OpenFile(string path) => Launch(new ProcessStartInfo(path) { UseShellExecute = true });

    /// <summary>Shows a file selected in Explorer, opens a folder, or for a missing path opens the
    /// nearest folder that exists.</summary>
    public void RevealInExplorer(string path)
    {
        if (File.Exists(path))
        {
            Launch(new ProcessStartInfo("explorer.exe", $"/select,\"{path}\""));
            return;
        }
        var folder = path;
        while (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder)) folder = Path.GetDirectoryName(folder);
        if (!string.IsNullOrEmpty(folder)) Launch(new ProcessStartInfo(folder) { UseShellExecute = true });
    }

    public void OpenMicrophonePrivacySettings() => OpenUrl("ms-settings:privacy-microphone");

    private static void Launch(ProcessStartInfo info)
    {
        try
        {
            Process.Start(info)?.Dispose();
        }
        catch (Exception e)
        {
            AppLog.App.Warning("shell launch failed: {Error}", e.GetType().Name);
        }
    }
}
