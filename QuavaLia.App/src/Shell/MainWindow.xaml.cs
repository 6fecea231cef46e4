/*
 * Hosts the app's main window with a custom caption, and closing it only hides it unless
 * CloseForExit was called first. Once the native handle exists, a message hook and DWM calls
 * handle maximized sizing, rounded corners, dark title styling and a maximize button the system
 * treats as a real caption button. WndProc mirrors non-client hover and press messages into two
 * flags, and UpdateMaxVisual turns those flags into a background brush. Navigate and
 * ShowAndActivate share a pending-swap flag, so showing the window skips reactivating the page
 * when Navigate has just selected a different one.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using QuavaLia.App.Interop;
using QuavaLia.App.Theme;
using QuavaLia.Core.Localization;

namespace QuavaLia.App.Shell;

public partial class MainWindow : Window
{
    private const string GlyphMaximize = "\uE922";
    private const string GlyphRestore = "\uE923";

    /// <summary>
    /// Zero until OnSourceInitialized runs; ShowAndActivate and OnThemeChanged check it before any
    /// native call.
    /// </summary>
    private IntPtr _hwnd;
    /// <summary>
    /// Set only by CloseForExit; while false, OnClosing cancels every close and hides the window
    /// instead.
    /// </summary>
    private bool _exiting;
    /// <summary>
    /// Hover and press mirrors of the maximize button, fed by WndProc; pressed is cleared whenever
    /// hover ends.
    /// </summary>
    private bool _maxHover;
    private bool _maxPressed;

    public SidebarViewModel Sidebar { get; }

    public PageViewModels Pages { get; }

    public MainWindow(SidebarViewModel sidebar, PageViewModels pages)
    {
        Sidebar = sidebar;
        Pages = pages;
        InitializeComponent();
        DataContext = Sidebar;

        SourceInitialized += OnSourceInitialized;
        // Shows the restore glyph while maximized and the maximize glyph otherwise.
        StateChanged += (_, _) =>
            MaxButton.Content = WindowState == WindowState.Maximized ? GlyphRestore : GlyphMaximize;

        ThemeManager.ThemeChanged += OnThemeChanged;
        // Queued with BeginInvoke so the rebuild runs on this window's dispatcher after its
        // current work.
        Strings.LanguageChanged += () => Dispatcher.BeginInvoke(RebuildForLanguage);
    }

    /// <summary>
    /// True when Navigate changed the selection since the last ShowAndActivate, which clears it.
    /// </summary>
    private bool _pageSwapPending;

    public void Navigate(MainPage page)
    {
        // Navigating to the page already selected leaves the flag false, so ShowAndActivate
        // reactivates that page itself.
        if (Sidebar.SelectedPage != page)
            _pageSwapPending = true;
        Sidebar.SelectedPage = page;
    }

    public void ShowAndActivate()
    {
        // Only a hidden, normal-state window that has a handle is recentered; a window already on
        // screen keeps its position.
        if (!IsVisible && WindowState == WindowState.Normal && _hwnd != IntPtr.Zero)
            CenterOnWorkArea();

        Show();
        if (WindowState == WindowState.Minimized)
            WindowState = WindowState.Normal;
        Activate();
        // Any open modal is dismissed each time the window is shown.
        CloseModal();

        if (!_pageSwapPending)
            ReactivateCurrentPage();
        _pageSwapPending = false;
    }

    private void ReactivateCurrentPage()
    {
        switch (Sidebar.SelectedPage)
        {
            // Home has no case, so showing the window on Home activates nothing.
            case MainPage.History: Pages.History.Activate(); break;
            case MainPage.Clipboard: Pages.Clipboard.Activate(); break;
            case MainPage.Dictionary: Pages.Dictionary.Activate(); break;
            case MainPage.Snippets: Pages.Snippets.Activate(); break;
        }
    }

    private void CenterOnWorkArea()
    {
        var monitor = NativeMethods.MonitorFromWindow(_hwnd, NativeMethods.MONITOR_DEFAULTTONEAREST);
        var mi = new NativeMethods.MONITORINFO { cbSize = Marshal.SizeOf<NativeMethods.MONITORINFO>() };
        if (monitor == IntPtr.Zero || !NativeMethods.GetMonitorInfo(monitor, ref mi))
            return;

        // Converts DIPs to physical pixels: at 144 DPI the factor is 1.5, so an 800-DIP window is
        // 1200 px; a zero DPI result falls back to 1.0.
        uint dpiValue = NativeMethods.GetDpiForWindow(_hwnd);
        double dpi = dpiValue > 0 ? dpiValue / 96.0 : 1.0;
        int pxW = (int)Math.Round(ActualWidth * dpi);
        int pxH = (int)Math.Round(ActualHeight * dpi);

        // Math.Max pins a window larger than the work area to its top-left corner instead of
        // giving a negative offset; a 1920 px work width and a 1200 px window give x = Left + 360.
        int x = mi.rcWork.Left + Math.Max(0, (mi.rcWork.Width - pxW) / 2);
        int y = mi.rcWork.Top + Math.Max(0, (mi.rcWork.Height - pxH) / 2);
        // SWP_NOSIZE makes the zero size ignored; SWP_NOACTIVATE leaves activation to
        // ShowAndActivate.
        NativeMethods.SetWindowPos(_hwnd, IntPtr.Zero, x, y, 0, 0,
            NativeMethods.SWP_NOSIZE | NativeMethods.SWP_NOACTIVATE);
    }

    /// <summary>Page and sidebar labels are read when they are built: rebuild both after a language change.</summary>
    private void RebuildForLanguage()
    {
        // Setting the selector to null and back makes the host rebuild the page template, so page
        // text is read again.
        var selector = PageHost.ContentTemplateSelector;
        PageHost.ContentTemplateSelector = null;
        PageHost.ContentTemplateSelector = selector;
        // A fresh sidebar takes the old one's slot in its parent; the cast throws if the parent is
        // not a Panel.
        var panel = (Panel)SidebarView.Parent;
        var fresh = new MainSidebar();
        panel.Children[panel.Children.IndexOf(SidebarView)] = fresh;
        SidebarView = fresh;
    }

    public void OpenModal(object content) => SettingsHost.Open(content);

    public void CloseModal() => SettingsHost.Close();

    public void CloseForExit()
    {
        _exiting = true;
        // Unsubscribed before closing so the static ThemeManager event stops referencing this
        // window.
        ThemeManager.ThemeChanged -= OnThemeChanged;
        Close();
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        if (!_exiting)
        {
            // Every other close, including OnClose, is cancelled and the window only hides, so
            // ShowAndActivate can show it again.
            e.Cancel = true;
            Hide();
        }
        base.OnClosing(e);
    }

    private void OnMinimize(object sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;

    private void OnMaximizeRestore(object sender, RoutedEventArgs e) => ToggleMaximize();

    private void OnClose(object sender, RoutedEventArgs e) => Close();

    private void ToggleMaximize() =>
        WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;

    private void OnSourceInitialized(object? sender, EventArgs e)
    {
        // The handle exists only from here on, so the hook and DWM attributes are applied now
        // rather than in the constructor.
        _hwnd = new WindowInteropHelper(this).Handle;
        HwndSource.FromHwnd(_hwnd)?.AddHook(WndProc);
        NativeMethods.SetDwmInt(_hwnd, NativeMethods.DWMWA_WINDOW_CORNER_PREFERENCE, NativeMethods.DWMWCP_ROUND);
        ApplyDwmDarkMode(ThemeManager.IsDark);
    }

    private void OnThemeChanged(bool dark)
    {
        if (_hwnd != IntPtr.Zero)
            ApplyDwmDarkMode(dark);
    }

    private void ApplyDwmDarkMode(bool dark)
    {
        // The current attribute ID is tried first; a nonzero HRESULT retries with the older ID.
        int value = dark ? 1 : 0;
        int hr = NativeMethods.SetDwmInt(_hwnd, NativeMethods.DWMWA_USE_IMMERSIVE_DARK_MODE, value);
        if (hr != 0)
            NativeMethods.SetDwmInt(_hwnd, NativeMethods.DWMWA_USE_IMMERSIVE_DARK_MODE_BEFORE_20H1, value);
    }

    /// <summary>
    /// Owns the maximize button's hover + press visual so it can't stick.
    /// The button is reported to the system as HTMAXBUTTON on hit-testing, so
    /// its state is mirrored from raw non-client messages instead of XAML
    /// IsMouseOver/IsPressed. Storing explicit state also makes any stray
    /// leave event idempotent: setting false ↔ false repaints nothing.
    /// </summary>
    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        switch (msg)
        {
            // Answered entirely by OnGetMinMaxInfo, which writes the structure back in place.
            case NativeMethods.WM_GETMINMAXINFO:
                OnGetMinMaxInfo(lParam);
                handled = true;
                return IntPtr.Zero;

            case NativeMethods.WM_NCHITTEST:
                // Reporting HTMAXBUTTON makes the system treat the area as a maximize caption
                // button; any other position ends hover and falls through to default handling.
                if (IsOverMaxButton(lParam))
                {
                    SetMaxHover(true);
                    handled = true;
                    return new IntPtr(NativeMethods.HTMAXBUTTON);
                }
                SetMaxHover(false);
                break;

            case NativeMethods.WM_NCLBUTTONDOWN:
                // A button-down over the button only sets the pressed look; the toggle waits for
                // the matching button-up.
                if (wParam.ToInt32() == NativeMethods.HTMAXBUTTON)
                {
                    _maxPressed = true;
                    UpdateMaxVisual();
                    handled = true;
                    return IntPtr.Zero;
                }
                break;

            case NativeMethods.WM_NCLBUTTONUP:
                if (wParam.ToInt32() == NativeMethods.HTMAXBUTTON)
                {
                    bool wasPressed = _maxPressed;
                    _maxPressed = false;
                    UpdateMaxVisual();
                    // Toggles only if the press began on the button, so a press that starts
                    // elsewhere and is released here does not maximize.
                    if (wasPressed) ToggleMaximize();
                    handled = true;
                    return IntPtr.Zero;
                }
                break;

            case NativeMethods.WM_NCMOUSELEAVE:
                // Leaving the non-client area drops both states; TrackMouseEvent in SetMaxHover
                // requests this message.
                _maxPressed = false;
                SetMaxHover(false);
                break;
        }
        return IntPtr.Zero;
    }

    private bool IsOverMaxButton(IntPtr lParam)
    {
        // A hidden button never hit-tests, so it cannot catch clicks.
        if (!MaxButton.IsVisible) return false;
        // Coordinates are signed screen pixels and are negative on monitors left of or above the
        // primary one.
        short x = NativeMethods.LowWordSigned(lParam);
        short y = NativeMethods.HighWordSigned(lParam);
        var origin = MaxButton.PointToScreen(new Point(0, 0));
        // PointToScreen gives physical pixels while ActualWidth is in DIPs, so the size is scaled
        // by the device transform, or by 1.0 without a presentation source.
        double dpi = PresentationSource.FromVisual(MaxButton)?.CompositionTarget?.TransformToDevice.M11 ?? 1.0;
        return x >= origin.X && x < origin.X + MaxButton.ActualWidth * dpi
            && y >= origin.Y && y < origin.Y + MaxButton.ActualHeight * dpi;
    }

    private void SetMaxHover(bool hover)
    {
        // Repeated calls with the same value return early, so repeated hit-tests neither
        // re-register tracking nor repaint.
        if (_maxHover == hover) return;
        _maxHover = hover;
        if (hover)
        {
            // Leave tracking fires only once per request, so it is requested again on each entry
            // into hover.
            var tme = new NativeMethods.TRACKMOUSEEVENT
            {
                cbSize = (uint)Marshal.SizeOf<NativeMethods.TRACKMOUSEEVENT>(),
                dwFlags = NativeMethods.TME_LEAVE | NativeMethods.TME_NONCLIENT,
                hwndTrack = _hwnd,
            };
            NativeMethods.TrackMouseEvent(ref tme);
        }
        else
        {
            _maxPressed = false;
        }
        UpdateMaxVisual();
    }

    /// <summary>
    /// Drives the button straight from its own state flags instead of a
    /// XAML trigger chain. Clearing the local value lets the style's
    /// background take over again.
    /// </summary>
    private void UpdateMaxVisual()
    {
        // Pressed takes precedence over hover.
        if (_maxPressed)
            MaxButton.SetResourceReference(Control.BackgroundProperty, "CaptionButtonPressedBrush");
        else if (_maxHover)
            MaxButton.SetResourceReference(Control.BackgroundProperty, "CaptionButtonHoverBrush");
        else
            MaxButton.ClearValue(Control.BackgroundProperty);
    }

    /// <summary>
    /// Keeps the window filling the monitor's *work area* when maximised, so
    /// the maximised window stops at the taskbar edge of the monitor it is on.
    /// </summary>
    private void OnGetMinMaxInfo(IntPtr lParam)
    {
        var mmi = Marshal.PtrToStructure<NativeMethods.MINMAXINFO>(lParam);
        var monitor = NativeMethods.MonitorFromWindow(_hwnd, NativeMethods.MONITOR_DEFAULTTONEAREST);
        var mi = new NativeMethods.MONITORINFO { cbSize = Marshal.SizeOf<NativeMethods.MONITORINFO>() };
        if (monitor != IntPtr.Zero && NativeMethods.GetMonitorInfo(monitor, ref mi))
        {
            // The position is relative to the monitor, so a left or top taskbar shifts the origin
            // by its thickness.
            mmi.ptMaxPosition.X = mi.rcWork.Left - mi.rcMonitor.Left;
            mmi.ptMaxPosition.Y = mi.rcWork.Top - mi.rcMonitor.Top;
            mmi.ptMaxSize.X = mi.rcWork.Width;
            mmi.ptMaxSize.Y = mi.rcWork.Height;
        }

        // Honour XAML MinWidth/MinHeight (DIPs → physical px) so the min-size
        // guarantee isn't lost by answering WM_GETMINMAXINFO ourselves.
        uint dpiVal = NativeMethods.GetDpiForWindow(_hwnd);
        double dpi = dpiVal > 0 ? dpiVal / 96.0 : 1.0;
        // Ceiling keeps the limit at or above the XAML value: MinWidth 333 at a 1.5 factor gives
        // 499.5, which becomes 500 px.
        mmi.ptMinTrackSize.X = (int)Math.Ceiling(MinWidth * dpi);
        mmi.ptMinTrackSize.Y = (int)Math.Ceiling(MinHeight * dpi);

        // Writes the changes back into the system's buffer; false because there are no old
        // contents to free.
        Marshal.StructureToPtr(mmi, lParam, false);
    }
}
