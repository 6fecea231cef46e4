using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using QuavaLia.App.Interop;

namespace QuavaLia.App.Overlays;

/// <summary>
/// Base for the overlay surfaces: a topmost, non-activating tool window that never takes the foreground, with
/// Win32 placement relative to the focused window's monitor work area.
/// </summary>
public class OverlayWindow : Window
{
    private const int WsExTopmost = 0x0008;
    private const uint SwpShowWindow = 0x0040;

    private IntPtr _hwnd;

    public OverlayWindow()
    {
        // Non-activation is belt-and-braces with WS_EX_NOACTIVATE + topmost-flag calls + WM_MOUSEACTIVATE.
        WindowStyle = WindowStyle.None;
        AllowsTransparency = true;
        Background = Brushes.Transparent;
        ShowInTaskbar = false;
        Topmost = true;
        ShowActivated = false;
        Focusable = false;
        ResizeMode = ResizeMode.NoResize;
        SizeToContent = SizeToContent.Manual;
        SourceInitialized += OnSourceInitialized;
    }

    protected IntPtr Hwnd => _hwnd;

    private void OnSourceInitialized(object? sender, EventArgs e)
    {
        _hwnd = new WindowInteropHelper(this).Handle;
        int ex = NativeMethods.GetExStyle(_hwnd);
        NativeMethods.SetExStyle(_hwnd,
            ex | NativeMethods.WS_EX_NOACTIVATE | NativeMethods.WS_EX_TOOLWINDOW | WsExTopmost);
        HwndSource.FromHwnd(_hwnd)?.AddHook(WndProc);
    }

    /// <summary>Answers WM_MOUSEACTIVATE with MA_NOACTIVATE so a click never activates the overlay.</summary>
    private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        if (msg == NativeMethods.WM_MOUSEACTIVATE)
        {
            handled = true;
            return new IntPtr(NativeMethods.MA_NOACTIVATE);
        }
        return IntPtr.Zero;
    }

    /// <summary>Toggles WS_EX_TRANSPARENT so mouse input passes through the overlay.</summary>
    public void SetClickThrough(bool on)
    {
        EnsureHwnd();
        int ex = NativeMethods.GetExStyle(_hwnd);
        int next = on ? ex | NativeMethods.WS_EX_TRANSPARENT : ex & ~NativeMethods.WS_EX_TRANSPARENT;
        if (next != ex)
            NativeMethods.SetExStyle(_hwnd, next);
    }

    /// <summary>Sizes to <paramref name="dipWidth"/> × <paramref name="dipHeight"/> (converted to physical at the
    /// destination monitor's scale), anchors per <paramref name="anchor"/> with <paramref name="offset"/> dips of
    /// inset, and shows without ever activating.</summary>
    protected void PlaceAndShow(OverlayAnchor anchor, double offset, double dipWidth, double dipHeight)
    {
        EnsureHwnd();
        var (x, y, w, h) = ComputeRect(anchor, offset, dipWidth, dipHeight);
        uint flags = NativeMethods.SWP_NOACTIVATE;
        NativeMethods.SetWindowPos(_hwnd, NativeMethods.HWND_TOPMOST, x, y, w, h, flags);
        NativeMethods.SetWindowPos(_hwnd, NativeMethods.HWND_TOPMOST, x, y, w, h, flags);
        if (!IsVisible)
            Show();
        NativeMethods.ShowWindow(_hwnd, NativeMethods.SW_SHOWNOACTIVATE);
        NativeMethods.SetWindowPos(_hwnd, NativeMethods.HWND_TOPMOST, x, y, w, h,
            flags | SwpShowWindow);
    }

    private void EnsureHwnd()
    {
        if (_hwnd == IntPtr.Zero)
            new WindowInteropHelper(this).EnsureHandle();
    }

    private (int X, int Y, int W, int H) ComputeRect(OverlayAnchor anchor, double offset, double dipWidth,
        double dipHeight)
    {
        IntPtr fg = NativeMethods.GetForegroundWindow();
        IntPtr monitor = NativeMethods.MonitorFromWindow(fg != IntPtr.Zero ? fg : _hwnd,
            NativeMethods.MONITOR_DEFAULTTONEAREST);
        var mi = new NativeMethods.MONITORINFO { cbSize = Marshal.SizeOf<NativeMethods.MONITORINFO>() };
        NativeMethods.GetMonitorInfo(monitor, ref mi);
        NativeMethods.RECT work = mi.rcWork;
        double scale = NativeMethods.MonitorScale(monitor);

        int w = (int)Math.Round(dipWidth * scale), h = (int)Math.Round(dipHeight * scale);
        double inset = offset * scale;
        double centerX = work.Left + work.Width / 2d;

        double x, y;
        switch (anchor)
        {
            case OverlayAnchor.AboveWorkAreaBottom:
                x = centerX - w / 2d;
                y = work.Bottom - inset - h / 2d;
                break;
            case OverlayAnchor.CenterBelow:
                x = centerX - w / 2d;
                y = work.Top + work.Height / 2d + inset - h / 2d;
                break;
            default: // TopRight
                x = work.Right - inset - w;
                y = work.Top + inset;
                break;
        }
        return ((int)Math.Round(x), (int)Math.Round(y), w, h);
    }
}
