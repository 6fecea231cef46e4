/*
 * Gives a window rounded corners and a dark or light title bar once its native handle exists, and
 * keeps the title bar in step with theme changes until the window closes.
 */
using System.Windows;
using System.Windows.Interop;
using QuavaLia.App.Interop;
using QuavaLia.App.Theme;

namespace QuavaLia.App.Windows;

/// <summary>窗口外观：圆角，并让 DWM 深色模式跟随主题。</summary>
internal static class WindowChromeHelper
{
    public static void Attach(Window window)
    {
        window.SourceInitialized += (_, _) =>
        {
            var hwnd = new WindowInteropHelper(window).Handle;
            // A named local function, so the same delegate instance can be unsubscribed when the
            // window closes.
            void ApplyNext(bool dark) => Apply(hwnd, dark);
            NativeMethods.SetDwmInt(hwnd, NativeMethods.DWMWA_WINDOW_CORNER_PREFERENCE, NativeMethods.DWMWCP_ROUND);
            Apply(hwnd, ThemeManager.IsDark);
            ThemeManager.ThemeChanged += ApplyNext;
            window.Closed += (_, _) => ThemeManager.ThemeChanged -= ApplyNext;
        };
    }

    static void Apply(nint hwnd, bool dark)
    {
        int v = dark ? 1 : 0;
        // A nonzero result from the first attribute triggers a second attempt with the fallback
        // attribute id.
        if (NativeMethods.SetDwmInt(hwnd, NativeMethods.DWMWA_USE_IMMERSIVE_DARK_MODE, v) != 0)
            NativeMethods.SetDwmInt(hwnd, NativeMethods.DWMWA_USE_IMMERSIVE_DARK_MODE_BEFORE_20H1, v);
    }
}
