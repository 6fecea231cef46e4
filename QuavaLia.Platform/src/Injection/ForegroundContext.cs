using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using QuavaLia.Core.Abstractions;

namespace QuavaLia.Platform.Injection;

/// <summary>
/// The foreground window and the program behind it. Store apps hosted by ApplicationFrameHost are
/// reported as the hosted app.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class ForegroundContext : IForegroundContext
{
    private const uint PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;
    private const uint TOKEN_QUERY = 0x0008;
    private const int TokenElevation = 20;
    private const int ERROR_ACCESS_DENIED = 5;
    private const string FrameHost = "ApplicationFrameHost.exe";

    private static readonly ConcurrentDictionary<string, string> s_appNames = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Whether this process runs elevated.</summary>
    public static bool IsSelfElevated { get; } = Environment.IsPrivilegedProcess;

    public nint CurrentHwnd() => Native.GetForegroundWindow();

    public AppContextSnapshot Capture()
    {
        nint hwnd = Native.GetForegroundWindow();
        if (hwnd == 0) return AppContextSnapshot.Empty;

        Native.GetWindowThreadProcessId(hwnd, out uint pid);
        var (path, elevated) = Inspect(pid);
        if (string.Equals(Path.GetFileName(path), FrameHost, StringComparison.OrdinalIgnoreCase)
            && HostedProcess(hwnd, pid) is { } hosted)
        {
            (path, elevated) = Inspect(hosted);
        }

        string exe = Path.GetFileName(path);
        return new AppContextSnapshot(hwnd, exe, AppName(path, exe), WindowTitle(hwnd), elevated);
    }

    /// <summary>The image path (empty when unknown) and whether the process is elevated. A process we may
    /// not even query counts as elevated.</summary>
    private static (string Path, bool Elevated) Inspect(uint pid)
    {
        var process = Native.OpenProcess(PROCESS_QUERY_LIMITED_INFORMATION, false, pid);
        if (process == 0) return ("", Marshal.GetLastWin32Error() == ERROR_ACCESS_DENIED);
        try
        {
            var buffer = new char[1024];
            uint size = (uint)buffer.Length;
            string path = Native.QueryFullProcessImageNameW(process, 0, buffer, ref size) ? new string(buffer, 0, (int)size) : "";

            bool elevated = true;
            if (Native.OpenProcessToken(process, TOKEN_QUERY, out var token))
            {
                elevated = Native.GetTokenInformation(token, TokenElevation, out int value, sizeof(int), out _) && value != 0;
                Native.CloseHandle(token);
            }
            return (path, elevated);
        }
        finally
        {
            Native.CloseHandle(process);
        }
    }

    private static uint? HostedProcess(nint frame, uint hostPid)
    {
        uint? found = null;
        Native.EnumChildWindows(frame, (child, _) =>
        {
            Native.GetWindowThreadProcessId(child, out uint pid);
            if (pid == hostPid || pid == 0) return true;
            found = pid;
            return false;
        }, 0);
        return found;
    }

    private static string AppName(string path, string exe)
    {
        if (path.Length == 0) return Path.GetFileNameWithoutExtension(exe);
        return s_appNames.GetOrAdd(path, p =>
        {
            try
            {
                var info = FileVersionInfo.GetVersionInfo(p);
                var name = string.IsNullOrWhiteSpace(info.FileDescription) ? info.ProductName : info.FileDescription;
                if (!string.IsNullOrWhiteSpace(name)) return name.Trim();
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
            }
            return Path.GetFileNameWithoutExtension(p);
        });
    }

    private static string WindowTitle(nint hwnd)
    {
        int length = Native.GetWindowTextLengthW(hwnd);
        if (length <= 0) return "";
        var buffer = new char[length + 1];
        int copied = Native.GetWindowTextW(hwnd, buffer, buffer.Length);
        return new string(buffer, 0, Math.Max(0, copied));
    }
}
