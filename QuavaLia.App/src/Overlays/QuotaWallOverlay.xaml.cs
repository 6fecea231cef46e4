using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using QuavaLia.App.Interop;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Localization;

namespace QuavaLia.App.Overlays;

public sealed partial class QuotaWallOverlay : Window
{
    private const string BuyUrl = "https://quavalia.example/buy";

    private readonly IShell _shell;
    private bool _showing;

    public QuotaWallOverlay(IShell shell)
    {
        _shell = shell;
        InitializeComponent();
        Scrim.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0x66, 0, 0, 0));
        Scrim.MouseLeftButtonUp += (_, _) => Dismiss();
        Card.MouseLeftButtonUp += (_, e) => e.Handled = true;
        LaterButton.Click += (_, _) => Dismiss();
        UpgradeButton.Click += (_, _) =>
        {
            _shell.OpenUrl(BuyUrl);
            Dismiss();
        };
    }

    public bool IsShowing => _showing;

    /// <summary>Puts up the wall for the given quota refusal: the free period over, with no reset
    /// (<see cref="QuotaWallKind.FreePeriodEnded"/>), the paid allowance used up for this period
    /// (<see cref="QuotaWallKind.Pro"/>), or the free allowance used up for this week otherwise.</summary>
    public void Show(QuotaWallKind kind)
    {
        if (_showing)
        {
            return;
        }
        _showing = true;
        var exhausted = kind == QuotaWallKind.FreePeriodEnded;
        var proExpiring = kind == QuotaWallKind.Pro;
        TitleText.Text = exhausted
            ? L.QuotaWallTitleOver
            : proExpiring ? L.QuotaWallTitlePro : L.QuotaWallTitleFree;
        ResetText.Text = exhausted ? L.QuotaWallNoReset : L.QuotaWallReset;
        HintText.Text = exhausted
            ? L.QuotaWallHintOver
            : proExpiring ? L.QuotaWallHintPro : L.QuotaWallHintFree;
        // The CTA mirrors its hint: Pro users are offered Ultra; everyone else is offered Pro.
        UpgradeButton.Content = proExpiring ? L.QuotaWallUpgradeUltra : L.QuotaWallUpgradePro;
        LaterButton.Content = L.QuotaWallLater;
        CoverForegroundMonitor();
        Show();
        Activate();
    }

    public void Dismiss()
    {
        Hide();
        _showing = false;
    }

    // Places the window topmost over the whole monitor that holds the foreground window, falling
    // back to this window's own monitor when there is no foreground window.
    private void CoverForegroundMonitor()
    {
        var hWnd = new WindowInteropHelper(this).EnsureHandle();
        var foreground = NativeMethods.GetForegroundWindow();
        var monitor = NativeMethods.MonitorFromWindow(
            foreground != IntPtr.Zero ? foreground : hWnd,
            NativeMethods.MONITOR_DEFAULTTONEAREST);
        var info = new NativeMethods.MONITORINFO
        {
            cbSize = Marshal.SizeOf<NativeMethods.MONITORINFO>(),
        };
        if (!NativeMethods.GetMonitorInfo(monitor, ref info))
        {
            return;
        }

        var rect = info.rcMonitor;
        for (var attempt = 0; attempt < 2; attempt++)
        {
            NativeMethods.SetWindowPos(
                hWnd,
                NativeMethods.HWND_TOPMOST,
                rect.Left,
                rect.Top,
                rect.Width,
                rect.Height,
                0);
        }
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        e.Cancel = true;
        Dismiss();
        base.OnClosing(e);
    }
}
