/*
 * Owns the notification-area icon and its context menu, and wires each menu entry to a callback
 * from TrayActions. Menu text is looked up by key each time the menu opens or the language
 * changes. Recovery entries show only while a failure is pending. The microphone submenu is
 * rebuilt from a fresh device list on every open. The icon image is one of four embedded .ico
 * files, chosen by taskbar brightness (read from the registry and re-read on preference changes)
 * and recording state. If the shell icon can't be created at first, creation is retried on a
 * timer. Dispose unhooks the static events and releases the icon handle.
 */
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using H.NotifyIcon;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Diagnostics;
using QuavaLia.Core.Localization;
using Microsoft.Win32;

namespace QuavaLia.App.Tray;

/// <summary>
/// Windows 托盘：H.NotifyIcon 承载的通知区图标 + 跟随任务栏主题换图标集 + 右键菜单。
/// 麦克风子菜单每次展开时实时枚举设备。
/// </summary>
public sealed class TrayIconController : IDisposable
{
    // 任务栏是不是浅色底，看这个键下的 SystemUsesLightTheme。
    private const string PersonalizeKey =
        @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";

    private readonly TrayActions _actions;
    private readonly TaskbarIcon _icon;
    private readonly MenuItem _micMenu;
    private readonly MenuItem _versionItem;
    private readonly MenuItem _pasteRawItem;
    /// <summary>
    /// This holds the trailing separator as well, so it hides together with the three recovery
    /// entries.
    /// </summary>
    private readonly Control[] _recoveryItems;   // 上次口述失败时才显示
    /// <summary>
    /// The icon now on display; it is disposed only after its replacement has been installed.
    /// </summary>
    private Icon? _currentIcon;   // HICON 不跟着 GC 走，换图标时得自己还

    /// <summary>
    /// Index passed to GetSystemMetrics to get the small-icon width in pixels.
    /// </summary>
    private const int SM_CXSMICON = 49;

    [DllImport("user32.dll")]
    private static extern int GetSystemMetrics(int index);

    private System.Windows.Threading.DispatcherTimer? _createRetry;
    /// <summary>
    /// Counts timer retries only; the first attempt in the constructor is not included.
    /// </summary>
    private int _createAttempts;

    public TrayIconController(TrayActions actions)
    {
        _actions = actions;

        var menu = new ContextMenu();
        // Kept in its own field so RefreshRecoveryItems can hide it apart from the other recovery
        // entries.
        _pasteRawItem = Item("menuRecoverPasteRaw", actions.PasteRawFromLastFailure);
        _recoveryItems = [Item("menuRecoverRetry", actions.RetryLastFailure), _pasteRawItem,
            Item("menuRecoverDismiss", actions.DismissLastFailure), new Separator()];
        foreach (var item in _recoveryItems) menu.Items.Add(item);
        menu.Items.Add(Item("menuOpenMainWindow", actions.OpenMainWindow));
        menu.Items.Add(Item("menuShowHistory", actions.ShowHistory));
        menu.Items.Add(Item("menuAddToDictionary", actions.AddToDictionary));
        menu.Items.Add(new Separator());
        menu.Items.Add(Item("menuSettings", actions.OpenSettings));
        _micMenu = new MenuItem();
        // _labels is set up by its field initializer, which runs before the constructor body even
        // though it is declared further down.
        _labels[_micMenu] = "menuSelectMic";
        _micMenu.Items.Add(new MenuItem());   // 占位，让 SubmenuOpened 有地方挂
        // SubmenuOpened bubbles up from nested items, so only the microphone menu itself, as the
        // original source, triggers a rebuild.
        _micMenu.SubmenuOpened += (_, e) => { if (ReferenceEquals(e.OriginalSource, _micMenu)) RebuildMicMenu(); };
        menu.Items.Add(_micMenu);
        menu.Items.Add(new Separator());
        menu.Items.Add(Item("menuSelfRepair", actions.OpenSelfRepair));
        _versionItem = new MenuItem { IsEnabled = false };
        menu.Items.Add(_versionItem);
        menu.Items.Add(Item("menuCheckForUpdates", actions.CheckForUpdates));
        menu.Items.Add(Item("menuQuit", actions.Quit));
        // Both refreshes run on every open, so labels follow the current language and recovery
        // entries follow the current failure state.
        menu.Opened += (_, _) => RefreshLabels();
        menu.Opened += (_, _) => RefreshRecoveryItems();
        RefreshLabels();
        RefreshRecoveryItems();
        RebuildMicMenu();

        _icon = new TaskbarIcon { ContextMenu = menu, NoLeftClickDelay = true };
        _icon.TrayLeftMouseUp += (_, _) => _actions.OpenMainWindow();

        // Must be read before UpdateIcon, which picks the light or dark image set from it.
        _lightTaskbar = TaskbarIsLight();
        UpdateIcon();

        SetToolTip();

        // Shell 尚未就绪时创建托盘会失败，失败就定时重试。
        if (!TryCreate()) StartCreateRetry();

        // These are static events that keep this instance reachable until Dispose removes the
        // handlers.
        SystemEvents.UserPreferenceChanged += OnUserPreferenceChanged;
        Strings.LanguageChanged += OnLanguageChanged;
    }

    /// <summary>
    /// Moves to the icon's dispatcher before the tooltip and menu headers are touched.
    /// </summary>
    private void OnLanguageChanged() => _icon.Dispatcher.BeginInvoke(() =>
    {
        SetToolTip();
        RefreshLabels();
    });

    /// 录音开始=true，结束=false：托盘图标切到对应状态。
    public void SetRecording(bool recording) => _icon.Dispatcher.BeginInvoke(() =>
    {
        // Runs on the dispatcher, so _recording is only read and written on the UI thread; an
        // unchanged state skips reloading the icon.
        if (_recording == recording) return;
        _recording = recording;
        UpdateIcon();
    });

    private bool _recording;
    private bool _lightTaskbar;

    /// 首次运行时弹一次托盘气泡提示。
    public void ShowFirstRunHint()
    {
        try
        {
            // A failed balloon is only logged and never stops startup.
            _icon.ShowNotification(L.TrayOverflowHintTitle,
                L.TrayOverflowHintBody,
                H.NotifyIcon.Core.NotificationIcon.Info);
        }
        catch (Exception e)
        {
            AppLog.App.Warning(e, "tray: first-run notification failed");
        }
    }

    private bool TryCreate()
    {
        try
        {
            // Any exception is caught and turned into false, which starts or continues the retry
            // timer.
            _icon.ForceCreate(false);
            return true;
        }
        catch (Exception e)
        {
            // The logged attempt number is one-based: the constructor's call logs 1, and the first
            // timer retry logs 2.
            AppLog.App.Warning(e, "tray: create failed (attempt {N})", _createAttempts + 1);
            return false;
        }
    }

    private void StartCreateRetry()
    {
        // Retries every 2 seconds, for at most 30 retries, which is about one minute.
        _createRetry = new System.Windows.Threading.DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(2),
        };
        _createRetry.Tick += (_, _) =>
        {
            _createAttempts++;
            if (TryCreate())
            {
                _createRetry.Stop();
                // Re-applies the icon and tooltip once the shell icon exists.
                UpdateIcon();
                SetToolTip();
                return;
            }
            // After 30 failed retries (31 attempts counting the first) the timer stops, and the
            // app runs with no tray icon.
            if (_createAttempts >= 30)
            {
                _createRetry.Stop();
                AppLog.App.Error("tray: giving up after {N} attempts", _createAttempts);
            }
        };
        _createRetry.Start();
    }

    private void SetToolTip()
    {
        // A failure to set the tooltip is logged and otherwise ignored.
        try { _icon.ToolTipText = L.AppDisplayName; }
        catch (Exception e) { AppLog.App.Warning(e, "tray: tooltip update failed"); }
    }

    /// <summary>
    /// Maps each labeled menu item to its localization key; RefreshLabels rewrites every header
    /// from this map.
    /// </summary>
    private readonly Dictionary<MenuItem, string> _labels = new();

    /// <summary>
    /// Registers the item's key for relabeling and binds its click to the given action; the header
    /// stays empty until RefreshLabels runs.
    /// </summary>
    private MenuItem Item(string key, Action action)
    {
        var mi = new MenuItem();
        _labels[mi] = key;
        mi.Click += (_, _) => action();
        return mi;
    }

    /// 菜单文案按当前语言刷新（打开菜单、切换语言时）。
    private void RefreshLabels()
    {
        foreach (var (mi, key) in _labels) mi.Header = Strings.Get(key);
        // The version item is not in _labels because its text is formatted with the version
        // number.
        _versionItem.Header = L.MenuVersion(AppVersion.Current.Marketing);
    }

    /// 有待恢复的失败时显示恢复项；没有原始转写（识别阶段失败）时不显示"粘贴原文"。
    private void RefreshRecoveryItems()
    {
        var pending = _actions.PendingFailure();
        foreach (var item in _recoveryItems)
            item.Visibility = pending is null ? Visibility.Collapsed : Visibility.Visible;
        // Runs after the loop so it overrides it: with a pending failure whose raw transcript is
        // null or empty, retry and dismiss show but paste-raw stays hidden.
        if (string.IsNullOrEmpty(pending?.RawTranscript)) _pasteRawItem.Visibility = Visibility.Collapsed;
    }

    private void RebuildMicMenu()
    {
        // Removes the placeholder or the previous list before the submenu is filled again.
        _micMenu.Items.Clear();
        var selected = _actions.SelectedMicrophoneId();

        // The Auto entry is checked when the saved id is empty, and clicking it saves "".
        var auto = new MenuItem { Header = L.SettingsMicAuto, IsChecked = selected.Length == 0 };
        auto.Click += (_, _) => _actions.SelectMicrophone("");
        _micMenu.Items.Add(auto);
        _micMenu.Items.Add(new Separator());

        IReadOnlyList<MicDevice> mics;
        try { mics = _actions.ListMicrophones(); }
        catch (Exception e)
        {
            // Logs only the exception type name and falls back to an empty list, so the Auto entry
            // is still offered.
            AppLog.App.Warning("tray: 枚举麦克风失败 {Error}", e.GetType().Name);
            mics = Array.Empty<MicDevice>();
        }

        foreach (var mic in mics)
        {
            var id = mic.Id;
            // A device is checked when its id equals the saved one; a saved id for an unplugged
            // device leaves nothing checked.
            var mi = new MenuItem { Header = mic.Name, IsChecked = selected == id };
            mi.Click += (_, _) => _actions.SelectMicrophone(id);
            _micMenu.Items.Add(mi);
        }
    }

    // 图标集：浅色/深色任务栏 × 空闲/录音，共 4 个 .ico。

    private void UpdateIcon()
    {
        // For example, a light taskbar while recording gives "tray-light-rec.ico".
        var variant = $"tray-{(_lightTaskbar ? "light" : "dark")}-{(_recording ? "rec" : "idle")}.ico";
        try
        {
            var info = System.Windows.Application.GetResourceStream(
                new Uri($"pack://application:,,,/Assets/{variant}"));
            // A missing resource leaves the current icon in place.
            if (info is null) return;
            using var stream = info.Stream;
            // 直接按系统小图标尺寸取图，避免缩放。
            var size = GetSystemMetrics(SM_CXSMICON);
            var icon = new Icon(stream, size, size);
            // If the swap fails, the new icon is disposed and the exception goes to the outer
            // catch, so the old icon stays current.
            try { _icon.UpdateIcon(icon); }
            catch { icon.Dispose(); throw; }
            // The old handle is released only after the new one is on display.
            var old = _currentIcon;
            _currentIcon = icon;
            old?.Dispose();
        }
        catch (Exception e)
        {
            AppLog.App.Warning(e, "tray: icon update failed");
        }
    }

    private void OnUserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
    {
        // Only General-category changes cause the registry value to be read again; other
        // categories are ignored.
        if (e.Category != UserPreferenceCategory.General) return;
        // Marshals to the UI thread, and reloads the icon only when the brightness has actually
        // flipped.
        _icon.Dispatcher.BeginInvoke(() =>
        {
            var light = TaskbarIsLight();
            if (light == _lightTaskbar) return;
            _lightTaskbar = light;
            UpdateIcon();
        });
    }

    private static bool TaskbarIsLight()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(PersonalizeKey);
            // Light only when the value is an int equal to 1; a missing key, missing value or any
            // other value counts as dark.
            return key?.GetValue("SystemUsesLightTheme") is int v && v == 1;
        }
        catch (SecurityException) { return false; }
    }

    public void Dispose()
    {
        // Handlers are removed first, so no late callback reaches an icon that has been disposed.
        SystemEvents.UserPreferenceChanged -= OnUserPreferenceChanged;
        Strings.LanguageChanged -= OnLanguageChanged;
        _createRetry?.Stop();
        _icon.Dispose();
        _currentIcon?.Dispose();
    }
}
