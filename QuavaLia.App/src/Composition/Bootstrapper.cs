/*
 * Builds and starts every long-lived object of the app, then keeps them in static fields for the
 * life of the process. Start wraps StartCore, which sets up logging and exception handlers, takes
 * the single-instance lock, and builds AppServices, the overlays, the coordinator and the hotkey
 * loop. It then builds the main window and tray and shows onboarding, a microphone prompt or
 * What's New. Window entry methods, the tray actions and the preference handler all read the same
 * static fields and return early while those are still null. Exit and Stop tear things down, and
 * _exiting keeps shutdown from running twice.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using QuavaLia.App.Controls;
using QuavaLia.App.Onboarding;
using QuavaLia.App.Overlays;
using QuavaLia.App.Pages.ViewModels;
using QuavaLia.App.Prefs;
using QuavaLia.App.Shell;
using QuavaLia.App.Theme;
using QuavaLia.App.Tray;
using QuavaLia.App.Updates;
using QuavaLia.App.Windows;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Dictation;
using QuavaLia.Core.Diagnostics;
using QuavaLia.Core.Localization;
using QuavaLia.Core.Storage;
using QuavaLia.Core.Sync;
using QuavaLia.Platform.Injection;
using QuavaLia.Platform.SystemIntegration;
using Serilog.Events;
using AppearanceMode = QuavaLia.App.Theme.AppearanceMode;

namespace QuavaLia.App.Composition;

/// <summary>
/// 组合根
/// ────────────────────────────────────────────
/// 启动顺序:
///   1. AppLog.Initialize + 注册全局未处理异常
///   2. 单例校验 SingleInstance.Acquire  (已有实例则转达后退出)
///   3. AppServices 构造
///   4. 浮层 / 协调器 / HotkeyLoop
///   5. 主窗口 + TrayIconController
///   6. 首次启动 → OnboardingWindow
///      非首次 → 麦克风权限提示 / What's New
///   7. 更新服务
/// </summary>
internal static partial class Bootstrapper
{
    // ---- 长生命周期 ----
    static SingleInstance? _instance;
    /// <summary>
    /// Null until StartCore reaches the services step; ShowMain, OpenPrefs and OpenTransfer check
    /// it and return early before then.
    /// </summary>
    static AppServices? _services;
    static HotkeyLoop? _hotkeys;
    static TrayIconController? _tray;
    static UpdateService? _updates;
    static MainWindow? _main;
    static PreferencesModal? _prefsModal;
    /// <summary>
    /// One-second UI-thread timer that keeps _lastForeground current; Stop stops it before
    /// disposing services it reads.
    /// </summary>
    static DispatcherTimer? _foregroundTracker;
    static SelfRepairWindow? _selfRepair;
    /// <summary>
    /// Set by Exit and by a failed Start before calling Shutdown, so any later Exit call becomes a
    /// no-op.
    /// </summary>
    static bool _exiting;

    /// <summary>
    /// 本次进程是否走过 <see cref="Start"/> 的成功路径。
    /// 全局未处理 UI 异常据此区分"启动前失败"与"启动后失败"。
    /// </summary>
    static bool _started;

    /// <summary>
    /// Latch so Audio.StartEngine runs at most once per process; nothing shown here resets it.
    /// </summary>
    static bool _residentAudio;

    /// <summary>
    /// When present on the command line, Acquire waits up to 5 s for the previous instance to
    /// release the lock instead of failing at once.
    /// </summary>
    internal const string RestartArg = "--restart";

    internal static bool IsExiting => _exiting;

    /// <summary>
    /// Relies on Application.Current being set, which holds once WPF has created the application
    /// object.
    /// </summary>
    internal static void RequestExit() => Exit(Application.Current!);

    /// <summary>
    /// _started turns true whenever StartCore returns normally, including its early returns for the
    /// preview entry and for a secondary instance.
    /// </summary>
    public static void Start(Application app, string[] args)
    {
        // 启动链任何异常都不放过——无论何处抛出，先写日志再给原生弹窗退出。
        try
        {
            StartCore(app, args);
            _started = true;
        }
        catch (Exception ex)
        {
            // Log first so the cause is on disk even if the message box itself fails, then mark
            // exiting so a later Exit skips its work, and shut down with code 1.
            AppLog.App.Fatal(ex, "startup failed");
            ShowStartupFailed();
            _exiting = true;
            app.Shutdown(1);
        }
    }

    private static void ShowStartupFailed()
    {
        string title;
        string body;
        // If reading localized strings throws, the hard-coded pair is used, so the dialog still
        // appears.
        try { title = L.AppDisplayName; body = L.AppStartupFailed; }
        catch { /* 本地化不可用:用硬编码回退,保证任何情况下弹窗都能显示 */ title = "灵语输入法"; body = "灵语输入法启动失败,日志在 %APPDATA%\\QuavaLia\\logs"; }
        MessageBox.Show(body, title, MessageBoxButton.OK, MessageBoxImage.Error);
    }

    /// <summary>
    /// WPF 全局未处理 UI 异常。启动阶段(<see cref="_started"/> 为 false)只记日志、不处理;
    /// 运行中 e.Handled=true 吞掉异常,但 10s 内超过 20 次则记 fatal 日志后以退出码 1 退出。
    /// </summary>
    private static void OnDispatcherUnhandledException(
        Application app,
        DispatcherUnhandledExceptionEventArgs e)
    {
        // Every UI exception is logged, but before startup succeeds it is left unhandled and
        // reaches the outer catch in Start or WPF's default handling.
        AppLog.App.Error(e.Exception, "unhandled UI exception");
        if (!_started) return;
        e.Handled = true;  // 运行中异常不应让常驻进程崩溃
        // Sliding-window count, e.g. the 21st exception within 10 s leaves 21 entries, 21 > 20, so
        // the app exits; a 20th only logs.
        DateTime now = DateTime.UtcNow;
        _recentUiErrors.Enqueue(now);
        // Entries are enqueued in time order, so dropping from the head until the oldest is within
        // 10 s leaves exactly the recent ones.
        while (_recentUiErrors.Count > 0 && now - _recentUiErrors.Peek() > TimeSpan.FromSeconds(10))
            _recentUiErrors.Dequeue();
        if (_recentUiErrors.Count <= 20) return;
        AppLog.App.Fatal("too many UI exceptions ({N} in 10s), exiting", _recentUiErrors.Count);
        Exit(app, exitCode: 1);
    }

    /// <summary>
    /// Order matters: logging, handlers, lock, services, overlays, coordinator, windows, tray, then
    /// background work and updates last.
    /// </summary>
    private static void StartCore(Application app, string[] args)
    {
        // 1. 日志 + 版本打点
        AppPaths paths = AppPaths.ForCurrentUser();
        AppLog.Initialize(paths, LogEventLevel.Information);
        AppLog.App.Information("launch {Version} args={Args}",
            AppVersion.Current.HeaderValue, string.Join(' ', args));

        // Handlers are hooked before the single-instance check, so failures in every later step
        // are logged.
        app.DispatcherUnhandledException +=
            (_, e) => OnDispatcherUnhandledException(app, e);
        // 主线程以外的异常也落盘
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
            AppLog.App.Fatal(e.ExceptionObject as Exception, "unhandled exception");

        // 内部预览入口:不获取单例锁,不初始化账号/音频/键盘,只复用真实 Theme。
        if (args.Contains(UpdateUiPreview.Arg))
        {
            // Preview path returns before the lock, services and windows are created, so the
            // static fields stay null.
            ThemeManager.Apply(AppearanceMode.System);
            UpdateUiPreview.Show();
            return;
        }

        // 2. 单例(--restart 时最多等旧实例 5s 退出)
        _instance = args.Contains(RestartArg)
            ? SingleInstance.Acquire(TimeSpan.FromSeconds(5))
            : SingleInstance.Acquire();
        // A secondary instance only signals the primary and exits with code 0; no services are
        // built.
        if (!_instance.IsPrimary)
        {
            _instance.SignalPrimary();   // 已有实例置顶(主窗口或引导窗口)
            app.Shutdown();
            return;
        }

        // 3. 服务
        AppServices s = _services = new AppServices(paths);
        Preferences prefs = s.Preferences;
        var ui = app.Dispatcher;

        // Language and theme are applied before any window is built. Enum.Parse maps the
        // preference enum to the theme enum by member name and throws if a name has no match,
        // which Start reports as a startup failure.
        Strings.Language = prefs.UiLanguage;
        ThemeManager.Apply(Enum.Parse<AppearanceMode>(prefs.AppearanceMode.ToString()));

        s.Mute.RecoverFromCrash();

        // 先建浮层,再组协调器
        ProgressTrackingHud progressHud = new ProgressTrackingHud();
        // The HUD reads the audio level, progress and the timings flag through delegates, so it
        // always shows current values, including later preference changes.
        HudWindow hudWin = new HudWindow(
            () => s.Audio.Level,
            progressHud.Fraction,
            () => prefs.ShowStageTimings);
        progressHud.Attach(hudWin);
        CopyLastPopup copyPopup = new CopyLastPopup(
            text => { s.Clipboard.SetText(text, false); });
        HotkeyHintPopup hintPopup = new HotkeyHintPopup();
        QuotaWallOverlay quotaWall = new QuotaWallOverlay(s.Shell);
        FileReceivedPopup filePopup = new FileReceivedPopup(s.Shell);

        // 4. 热键线程(需协调器 -> 协调器需弹窗 -> 用惰性转发打破环)
        DeferredPopups deferred = new DeferredPopups();
        // The coordinator receives the forwarder, not the real popups; calls before Target is
        // assigned do nothing.
        var coordinator = s.CreateCoordinator(progressHud, deferred);

        _hotkeys = new HotkeyLoop(s.Keyboard, coordinator, prefs);

        // 引导窗口 / 弹窗服务
        var onboarding = new OnboardingWindow(
            new OnboardingDependencies
            {
                Account = s.Account,
                Preferences = prefs,
                Keyboard = s.Keyboard,
                Demo = coordinator.Demo,
                Startup = s.Startup,
                Shell = s.Shell,
                IsMicrophoneAllowed = () => MicrophonePrivacy.Check()
                    == MicrophonePrivacyState.Allowed,
                SetHotkeyCaptureActive = SetHotkeyCapturing,
                Referral = s.Referral,
            });
        // From here on popup requests from the coordinator reach the real windows.
        deferred.Target = new PopupService(
            ui, copyPopup, hintPopup, quotaWall, onboarding, filePopup);

        // 主窗口
        var sidebarVm = new SidebarViewModel();
        // 词典页视图模型单独建,托盘"加到词典"也要用
        var dictionaryVm = new DictionaryPageViewModel(s.Dictionary, s.Candidates,
            () => s.ProfileSync.SyncDictionaryOnForegroundAsync());
        var pageVms = new PageViewModels(
            new HomePageViewModel(s.History, prefs, s.Referral,
                CheckForUpdates,
                () => OpenPrefs(PrefsTab.Settings),
                () => ShowMain(MainPage.History),
                () => OpenPrefs(PrefsTab.Invite)),
            new HistoryPageViewModel(s.History,
                prefs, coordinator, s.Clipboard, s.ClipboardHistory, s.Shell,
                () => _main?.Hide()),
            new ClipboardPageViewModel(s.ClipboardHistory,
                s.Phrases, prefs, s.Account, s.Clipboard,
                () => OpenPrefs(PrefsTab.Devices),
                () => s.ProfileSync.PullPhrasesAsync()),
            dictionaryVm,
            new SnippetsPageViewModel(s.Snippets, s.Shell, OpenSelfRepair));
        _main = new MainWindow(sidebarVm, pageVms)
        {
            ShowInTaskbar = prefs.ShowInTaskbar,
        };
        app.MainWindow = _main;
        new SidebarBinder(sidebarVm, s.Account, s.Candidates, ui);
        sidebarVm.OpenPrefs = OpenPrefs;
        sidebarVm.OpenTransfer = OpenTransfer;

        _tray = new TrayIconController(new TrayActions
        {
            OpenMainWindow = () => ShowMain(MainPage.Home),
            ShowHistory = () => ShowMain(MainPage.History),
            AddToDictionary = () =>
            {
                ShowMain(MainPage.Dictionary);
                dictionaryVm.RequestAddWord();
            },
            OpenSettings = () => OpenPrefs(PrefsTab.Settings),
            ListMicrophones = s.Audio.ListDevices,
            SelectedMicrophoneId = () => prefs.MicDeviceId,
            SelectMicrophone = id => prefs.MicDeviceId = id,
            OpenSelfRepair = OpenSelfRepair,
            CheckForUpdates = CheckForUpdates,
            PendingFailure = () => s.FailureRecovery.Pending,
            RetryLastFailure = () => RunRecovery(coordinator.RetryLastFailureAsync),
            PasteRawFromLastFailure = () => RunRecovery(coordinator.PasteRawFromLastFailureAsync),
            DismissLastFailure = s.FailureRecovery.Clear,
            Quit = () => Exit(app),
        });

        // BeginInvoke runs the audio start on the UI dispatcher whatever thread raises the event;
        // ending a recording is one of the points where resident audio is retried.
        coordinator.RecordingStateChanged += recording =>
        {
            _tray.SetRecording(recording);
        };
        coordinator.RecordingStateChanged += recording =>
        {
            if (!recording)
                ui.BeginInvoke(TryStartResidentAudio);
        };

        // 跨实例激活(置顶引导窗口或主窗口)
        _instance.ListenForActivation(() => ui.BeginInvoke(() =>
        {
            if (!prefs.DidCompleteOnboarding || !s.Account.IsSignedIn)
                onboarding.ShowOrActivate();
            else
                ShowMain(null);
        }));

        // 麦克风 / 降噪偏好
        s.Audio.DeviceId = prefs.MicDeviceId;
        s.Audio.Denoise = prefs.MicDenoise;

        // Preference changes may be raised off the UI thread, so handling is queued on the
        // dispatcher.
        prefs.PropertyChanged += (_, e) => ui.BeginInvoke(() => OnPrefsChanged(e));

        // 启动
        s.Keyboard.Start();
        // May return without starting if onboarding is incomplete or the microphone is denied; it
        // is retried after a recording ends and when onboarding completes.
        TryStartResidentAudio();
        StartForegroundTracker();
        new CrossDeviceWiring(s, deferred);

        // Not awaited; the task runs in the background and its result is not observed here.
        s.Referral.RefreshAsync(false);
        s.TransferHistory.Cleanup();

        bool firstRun = !prefs.DidCompleteOnboarding || !s.Account.IsSignedIn;

        if (firstRun)
        {
            onboarding.ShowOrActivate();
            _tray.ShowFirstRunHint();
        }
        else if (MicrophonePrivacy.Check() != MicrophonePrivacyState.Allowed)
        {
            // Queued rather than shown inline so the blocking message box appears after startup
            // has finished.
            ui.BeginInvoke(PromptMicrophonePermission);
        }

        // What's New is skipped on first run and shown 0.7 s after launch; the timer stops itself
        // on its first tick, so it fires once.
        if (WhatsNewWindow.ShouldShowOnLaunch(prefs, AppVersion.Current.Marketing) && !firstRun)
        {
            var whatsNew = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(0.7),
            };
            whatsNew.Tick += (_, _) =>
            {
                whatsNew.Stop();
                new WhatsNewWindow(s.Shell).ShowNote(null);
            };
            whatsNew.Start();
        }

        // Started last, so a failure here is retried or logged inside StartUpdates and does not
        // abort startup.
        StartUpdates(app);
    }

    /// <summary>创建并启动 <see cref="UpdateService"/>;失败时删除磁盘状态文件后重试一次。</summary>
    private static void StartUpdates(Application app)
    {
        // Two tries at most. E.g. attempt 0 throws and the state file exists, so it is deleted and
        // attempt 1 runs; if that also throws, the method gives up. Success returns at once.
        for (int attempt = 0; attempt < 2; attempt++)
        {
            try
            {
                _updates = new UpdateService(AppVersion.Current,
                    () => app
                        .Dispatcher
                        .Invoke(() => Exit(app)));
                _updates.Start();
            }
            catch (Exception ex)
            {
                AppLog.App.Error(ex, "updates: start failed (attempt {N})", attempt + 1);
                // The constructor may have succeeded before Start threw, so the partial service is
                // disposed before retrying.
                _updates?.Dispose();
                _updates = null;
                if (attempt > 0) return;
                if (!File.Exists(UpdateService.StatePath)) return;
                try { File.Delete(UpdateService.StatePath); }
                catch (Exception deleteEx)
                {
                    AppLog.App.Warning(deleteEx, "updates: delete state file failed");
                    return;
                }
                continue;
            }
            return;
        }
    }

    /// <summary>
    /// The single-instance lock is released last, after logs are closed, so a waiting restarted
    /// instance cannot take over while this one is still disposing.
    /// </summary>
    public static void Stop()
    {
        _foregroundTracker?.Stop();
        _hotkeys?.Dispose();
        _updates?.Dispose();
        _tray?.Dispose();
        _services?.Dispose();
        AppLog.Shutdown();
        _instance?.Dispose();
    }

    /// <summary>
    /// Guarded by _exiting so repeated calls from tray, updater and error counter shut down once.
    /// </summary>
    static void Exit(Application app, int exitCode = 0)
    {
        if (_exiting) return;
        _exiting = true;
        _main?.CloseForExit();
        app.Shutdown(exitCode);
    }

    // ---- 窗口入口 ----

    static void ShowMain(MainPage? page)
    {
        // No-op before the main window exists, such as in preview or secondary-instance runs.
        if (_main is null) return;
        if (page is { } p) _main.Navigate(p);
        _main.ShowAndActivate();
        _services?.Account.Refresh();   // 主窗口出现 = 刷新账号
    }

    /// <summary>
    /// Requires services, completed onboarding and an allowed microphone; any missing condition
    /// leaves the flag false so a later call can still start the engine.
    /// </summary>
    static void TryStartResidentAudio()
    {
        var s = _services;
        if (s is null || _residentAudio)
            return;

        if (!s.Preferences.DidCompleteOnboarding)
            return;

        if (MicrophonePrivacy.Check() != MicrophonePrivacyState.Allowed)
            return;

        // Flag is set before StartEngine, so even if the engine throws it is not started again.
        _residentAudio = true;
        s.Audio.StartEngine();
    }

    static void PromptMicrophonePermission()
    {
        var result = MessageBox.Show(
            L.AppMicPermissionPrompt,
            L.AppDisplayName,
            MessageBoxButton.OKCancel,
            MessageBoxImage.Information);
        // Only OK opens the system microphone privacy page; Cancel or closing the box does
        // nothing.
        if (result == MessageBoxResult.OK)
            _services?.Shell.OpenMicrophonePrivacySettings();
    }

    /// <summary>设置面板:主窗口里的模态层,打开前确保窗口可见;面板首次打开时创建。</summary>
    static void OpenPrefs(PrefsTab tab)
    {
        // The modal is built once and reused; later calls only switch tab and reopen it.
        if (_main is null || _services is null) return;
        ShowMain(null);
        var s = _services;
        _prefsModal ??= new PreferencesModal(
            new PreferencesServices(s.Preferences, s.Account, s.Referral, s.Devices,
                s.NewTransferBatch, s.TransferHistory, s.ProfileSync, s.History,
                s.AudioArchive, s.Dictionary, s.Candidates, s.StyleProfile,
                s.Keyboard, s.Audio, s.Startup, s.Shell, s.Identity, s.Clipboard,
                SetHotkeyCapturing, CheckForUpdates, s.AppTones),
            tab);
        _prefsModal.Open(tab);
        _main.OpenModal(_prefsModal);
    }

    /// <summary>文件传输:独立模态发送对话框。</summary>
    static void OpenTransfer()
    {
        // A new dialog and view model are created on every call, unlike the reused preferences
        // modal.
        if (_services is null || _main is null) return;
        var s = _services;
        ShowMain(null);
        var dialog = new FileTransferSendDialog(
            new FileTransferSendViewModel(s.Devices, s.TransferHistory,
                s.NewTransferBatch),
            s.TransferHistory,
            s.Shell);
        ModalHost.SetIsAlert(dialog, true);
        _main.OpenModal(dialog);
    }

    /// <summary>录制快捷键时暂停热键线程(避免把正在录的组合当成口述触发)。</summary>
    static void SetHotkeyCapturing(bool capturing)
    {
        // Delegates to the hotkey loop; both branches do nothing if it was never created.
        if (capturing) _hotkeys?.BeginCapture();
        else _hotkeys?.EndCapture();
    }

    static void CheckForUpdates()
    {
        _updates?.CheckNow();
    }

    /// <summary>托盘菜单收起后焦点要先回到原来的窗口,再把恢复交给协调器(它按当前前台窗口投递)。</summary>
    static readonly TimeSpan RecoveryFocusDelay = TimeSpan.FromMilliseconds(180);

    /// <summary>
    /// async void has no caller to observe failures, so every exception from the delay or recovery
    /// is caught and logged here.
    /// </summary>
    static async void RunRecovery(Func<Task> recover)
    {
        try
        {
            await Task.Delay(RecoveryFocusDelay);
            await recover();
        }
        catch (Exception ex)
        {
            AppLog.App.Error(ex, "tray: failure recovery faulted");
        }
    }

    /// <summary>
    /// Runs on the UI thread via BeginInvoke; property names not listed are ignored.
    /// </summary>
    static void OnPrefsChanged(System.ComponentModel.PropertyChangedEventArgs e)
    {
        var s = _services!;
        switch (e.PropertyName)
        {
            case nameof(Preferences.MicDeviceId):
                s.Audio.DeviceId = s.Preferences.MicDeviceId;
                break;
            case nameof(Preferences.MicDenoise):
                s.Audio.Denoise = s.Preferences.MicDenoise;
                break;
            case nameof(Preferences.ShowInTaskbar):
                if (_main is not null) _main.ShowInTaskbar = s.Preferences.ShowInTaskbar;
                break;
            // Only a change to true retries resident audio; turning it back to false does not stop
            // the engine.
            case nameof(Preferences.DidCompleteOnboarding):
                if (s.Preferences.DidCompleteOnboarding) TryStartResidentAudio();
                break;
        }
    }

    /// <summary>
    /// Matches processes with the same name as this one, excluding this process by id.
    /// </summary>
    static Process[] OtherInstances()
    {
        var self = Process.GetCurrentProcess();
        return Process.GetProcessesByName(self.ProcessName)
            .Where(p => p.Id != self.Id)
            .ToArray();
    }

    /// <summary>
    /// Each second it records the foreground window unless the handle is 0 or the window belongs to
    /// this app, so _lastForeground keeps the last outside window.
    /// </summary>
    static void StartForegroundTracker()
    {
        var s = _services!;
        // ProcessName carries no extension, so ".exe" is appended before the case-insensitive
        // compare with the snapshot's ExeName.
        string selfExe = Process.GetCurrentProcess().ProcessName + ".exe";
        _foregroundTracker = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(1),
        };
        _foregroundTracker.Tick += (_, _) =>
        {
            AppContextSnapshot snap = s.Foreground.Capture();
            if (snap.Hwnd != 0
                && !string.Equals(snap.ExeName, selfExe, StringComparison.OrdinalIgnoreCase))
            {
                _lastForeground = snap;
            }
        };
        _foregroundTracker.Start();
    }

    /// <summary>
    /// Stays Empty until the tracker sees a foreign foreground window.
    /// </summary>
    static AppContextSnapshot _lastForeground = AppContextSnapshot.Empty;

    /// <summary>
    /// WPF 未处理异常滑动窗口计数(仅 UI 线程访问):带时间戳记录,判定时丢弃 10s 窗口外的旧记录。
    /// </summary>
    static readonly Queue<DateTime> _recentUiErrors = new();

    /// <summary>惰性弹窗转发器:协调器构造时尚无浮层窗口。</summary>
    private sealed class DeferredPopups : IPopups
    {
        /// <summary>
        /// Set once in StartCore after the onboarding window and popup service exist.
        /// </summary>
        public IPopups? Target { get; set; }

        /// <summary>
        /// Every member forwards to Target and silently drops the call while Target is null.
        /// </summary>
        public void ShowCopyLast(string text) => Target?.ShowCopyLast(text);
        public void ShowHotkeyHint(IReadOnlyList<string> hotkeyParts) =>
            Target?.ShowHotkeyHint(hotkeyParts);
        public void ShowQuotaWall(QuotaWallKind kind) => Target?.ShowQuotaWall(kind);
        public void ShowOnboarding() => Target?.ShowOnboarding();
        public void ShowFileReceived(string filePath, string fromDeviceName, int totalCount) =>
            Target?.ShowFileReceived(filePath, fromDeviceName, totalCount);
    }
}
