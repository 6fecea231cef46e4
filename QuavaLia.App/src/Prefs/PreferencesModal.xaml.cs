/*
 * Hosts the preferences content. PreferencesViewModel tracks the selected tab, and each tab change
 * disposes the current pane's view model and builds a new pane and view model from the shared
 * PreferencesServices. While loaded, the control listens for language, referral and window Escape
 * events. On unload it detaches them and clears the pane, so a reopened modal rebuilds it. An
 * inner DialogHost shows dialogs, including an invite reward prompt that marks the reward seen
 * when it closes. Static helpers walk up the element tree to find the enclosing ModalHost or
 * PreferencesModal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using QuavaLia.App.Controls;
using QuavaLia.App.Shell;
using QuavaLia.Core.Account;
using QuavaLia.Core.Localization;

namespace QuavaLia.App.Prefs;

/// <summary>
/// 偏好设置窗——纯内容
/// （<see cref="PrefsDialog"/> 弹在内嵌 DialogHost 上，Toast
/// 落在 Pane host 底部）。
/// </summary>
public partial class PreferencesModal : UserControl
{
	readonly PreferencesServices _services;

	readonly PreferencesViewModel _vm;

	/// <summary>
	/// This is the current pane's view model, owned here. It is disposed before being replaced and
	/// on unload, so a pane's subscriptions and loops end with the pane.
	/// </summary>
	IDisposable? _paneVm;

	Window? _window;

	/// <summary>
	/// Kept only so OnDialogClosed can tell the reward prompt apart from any other dialog.
	/// </summary>
	PrefsDialog? _rewardDialog;

	public PreferencesModal(
		PreferencesServices services,
		PrefsTab initialTab = PrefsTab.Account
	)
	{
		_services = services;
		_vm = new PreferencesViewModel(
			services.Shell,
			services.Referral,
			initialTab
		);
		// Must run before the DialogHost subscription below, since DialogHost is a named XAML
		// element that InitializeComponent creates.
		InitializeComponent();
		DataContext = _vm;
		// 换 tab 时换 pane 子 VM。页面VM 的生命周期跟着 pane：建时各自带
		// 重 RefreshAsync，显示/隐藏浪费带宽（web usePrefsPages）。
		_vm.PropertyChanged += OnVmPropertyChanged;
		DialogHost.Closed += OnDialogClosed;
		Loaded += OnLoaded;
		Unloaded += OnUnloaded;
	}

	// ===== 对外 API =====

	public void Open(PrefsTab tab) => _vm.SelectedTab = tab;

	public void ShowDialog(object content) => DialogHost.Open(content);

	public void CloseDialog() => DialogHost.Close();

	/// <summary>各 pane 共用的 pane 级提示。</summary>
	public void ShowToast(string text) => PaneToast.Show(text);

	/// <summary>VisualTree 向上找承载窗口的 ModalHost。</summary>
	public static ModalHost? HostOf(DependencyObject d)
	{
		// Visual elements step up through VisualTreeHelper and all others through
		// LogicalTreeHelper, so content that is not a Visual is still walked. The method returns
		// null when the root is passed without a match.
		while (d != null && d is not ModalHost)
		{
			d = d is Visual
				? VisualTreeHelper.GetParent(d)
				: LogicalTreeHelper.GetParent(d);
		}
		return d as ModalHost;
	}

	/// <summary>VisualTree 向上找最近的 PreferencesModal（内嵌弹窗拿它弹 toast）。</summary>
	public static PreferencesModal? Of(DependencyObject d)
	{
		while (d != null && d is not PreferencesModal)
		{
			d = d is Visual
				? VisualTreeHelper.GetParent(d)
				: LogicalTreeHelper.GetParent(d);
		}
		return d as PreferencesModal;
	}

	void OnVmPropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		if (e.PropertyName == nameof(PreferencesViewModel.SelectedTab))
		{
			ShowPane();
		}
	}

	void ShowPane()
	{
		// Disposing first stops the old pane, for example the device pane's refresh loop, before
		// its replacement starts.
		_paneVm?.Dispose();
		(_paneVm, PaneHost.Content) = CreatePane(_vm.SelectedTab);
		PaneScroll.ScrollToTop();
		// 奖励经 Invite tab 看到 = 已读
		if (_vm.SelectedTab == PrefsTab.Invite) _services.Referral.MarkRewardSeen();
		// Runs after MarkRewardSeen. On the Invite tab MaybeShowReward returns early anyway.
		MaybeShowReward();
	}

	/// <summary>消费一笔"邀请奖励"（web useInviteRewardModal）。
	///
	/// 触发：打开 Prefs 时 pending 非空且不在 Invite tab；pending 尚未刷新时
	/// 由 <see cref="OnReferralChanged"/> 补触发。确定 → 看奖励（跳 Invite）；
	/// 弹窗关闭 → MarkRewardSeen。</summary>
	void MaybeShowReward()
	{
		var store = _services.Referral;
		IReadOnlyList<QuavaLia.Core.Net.OpsReferralUnseen> pending = store.PendingReward;
		// Each guard defers the prompt rather than dropping it. Nothing pending, not yet loaded,
		// already on Invite, or another dialog open all just return. OnLoaded, OnReferralChanged
		// and OnDialogClosed call again later.
		if (
			pending.Count == 0
			|| !IsLoaded
			|| _vm.SelectedTab == PrefsTab.Invite
			|| DialogHost.IsOpen
		)
		{
			return;
		}
		// When Overview is null, FriendsPerReward falls back to 3. The confirm button opens the
		// Invite tab, and the cancel button only closes the prompt.
		_rewardDialog = PrefsDialog.Confirm(
			L.InviteRewardTitle,
			ReferralStore.RewardMessage(
				pending,
				store.Overview?.FriendsPerReward ?? 3
			),
			L.InviteRewardMore,
			danger: false,
			onConfirm: () => Open(PrefsTab.Invite),
			onCancel: null,
			cancelLabel: L.InviteRewardOK
		);
		DialogHost.Open(_rewardDialog);
	}

	void OnDialogClosed(object? content)
	{
		// 关闭（不论点哪个按钮）= 已读 pending（web useInviteRewardModal
		// 的 onCancel/cancelText 路径）；经 Invite tab 看的走 PropertyChanged。
		if (content != null && content == _rewardDialog)
		{
			_rewardDialog = null;
			_services.Referral.MarkRewardSeen();
		}
		else
		{
			// 其它弹窗关上 → pending 可能已在后台刷新，补一次
			Dispatcher.BeginInvoke(MaybeShowReward);
		}
	}

	void OnReferralChanged()
	{
		// The invite entry is refreshed first, then the prompt is retried with the new pending
		// list.
		_vm.RefreshInviteEntry();
		MaybeShowReward();
	}

	/// <summary>tab → pane + 子 VM（web usePrefsPages 的纯 props 版）。</summary>
	(IDisposable ViewModel, FrameworkElement View) CreatePane(PrefsTab tab)
	{
		// Each case builds a new view model and view; no pane is reused between tabs. Callbacks
		// such as Open let a pane switch tabs, and an unknown tab value throws.
		PreferencesServices s = _services;
		switch (tab)
		{
			case PrefsTab.Account:
			{
				AccountPaneViewModel vm = new AccountPaneViewModel(
					s.Account,
					s.Referral,
					s.Shell,
					() => Open(PrefsTab.Invite)
				);
				return (vm, new AccountPane(vm));
			}
			case PrefsTab.Invite:
			{
				InvitePaneViewModel vm = new InvitePaneViewModel(
					s.Referral,
					s.Account,
					s.Clipboard,
					() => Open(PrefsTab.Account),
					ShowToast
				);
				return (vm, new InvitePane(vm));
			}
			case PrefsTab.Devices:
			{
				DevicesPaneViewModel vm = new DevicesPaneViewModel(
					s.Prefs,
					s.Account,
					s.Devices,
					s.ProfileSync,
					() => Open(PrefsTab.Account)
				);
				return (
					vm,
					new DevicesPane(
						vm,
						() => new FileTransferSendDialog(
							new FileTransferSendViewModel(
								s.Devices,
								s.TransferHistory,
								s.NewTransferBatch
							),
							s.TransferHistory,
							s.Shell
						)
					)
				);
			}
			case PrefsTab.Settings:
			{
				SettingsPaneViewModel vm = new SettingsPaneViewModel(
					s.Prefs,
					s.Keyboard,
					s.Audio,
					s.Startup,
					s.SetHotkeyCapturing
				);
				return (vm, new SettingsPane(vm));
			}
			case PrefsTab.Experimental:
			{
				ExperimentalPaneViewModel vm = new ExperimentalPaneViewModel(
					s.Prefs,
					s.AudioArchive,
					s.Shell
				);
				return (vm, new ExperimentalPane(vm));
			}
			case PrefsTab.Personalization:
			{
				PersonalizationPaneViewModel vm = new PersonalizationPaneViewModel(
					s.Prefs,
					s.Account,
					s.ProfileSync,
					s.Candidates,
					s.Dictionary,
					s.Style,
					s.History,
					s.AppTones,
					s.Shell
				);
				return (vm, new PersonalizationPane(vm));
			}
			case PrefsTab.About:
			{
				AboutPaneViewModel vm = new AboutPaneViewModel(
					s.Identity,
					s.Clipboard,
					s.Shell,
					s.CheckForUpdates
				);
				return (vm, new AboutPane(vm));
			}
			case PrefsTab.ReleaseNotes:
			{
				ReleaseNotesPaneViewModel vm = new ReleaseNotesPaneViewModel();
				return (vm, new ReleaseNotesPane(vm));
			}
			default:
				throw new ArgumentOutOfRangeException(nameof(tab), tab, null);
		}
	}

	void OnLoaded(object sender, RoutedEventArgs e)
	{
		// Content is null on first load and after OnUnloaded has cleared it.
		if (PaneHost.Content == null)
		{
			// 重开恢复上次 tab（SelectedTab 不变则不触发 CreatePane）
			ShowPane();
		}
		Strings.LanguageChanged += OnLanguageChanged;
		// The subscription comes before RefreshAsync, so a refresh that finishes quickly still
		// reaches OnReferralChanged.
		_services.Referral.Changed += OnReferralChanged;
		_vm.RefreshInviteEntry();
		// Not awaited. Its result arrives through the Changed event.
		_ = _services.Referral.RefreshAsync(false);
		MaybeShowReward();
		// Returns null when the control is not inside a window; the Escape hook is then skipped.
		_window = Window.GetWindow(this);
		if (_window != null)
		{
			// ContentPanel 无焦点节点，Esc 不会冒到窗口级
			// KeyboardShortcuts（handled 时窗口已 return）
			_window.PreviewKeyDown += OnWindowPreviewKeyDown;
		}
	}

	/// <summary>
	/// Mirrors OnLoaded by undoing each subscription it made, so repeated open and close cycles do
	/// not stack handlers.
	/// </summary>
	void OnUnloaded(object sender, RoutedEventArgs e)
	{
		Strings.LanguageChanged -= OnLanguageChanged;
		_services.Referral.Changed -= OnReferralChanged;
		if (_window != null)
		{
			_window.PreviewKeyDown -= OnWindowPreviewKeyDown;
		}
		_window = null;
		// 关窗清 pane（重开时不能带着失效子树）
		_paneVm?.Dispose();
		_paneVm = null;
		PaneHost.Content = null;
	}

	void OnLanguageChanged()
	{
		// LanguageChanged 常传非 UI 线程
		Dispatcher.BeginInvoke(_vm.RefreshTitle);
	}

	void OnWindowPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
	{
		// Any other key, or Escape with no dialog open, is left for other handlers.
		if (e.Key != System.Windows.Input.Key.Escape || !DialogHost.IsOpen)
		{
			return;
		}
		// Esc 只关内嵌弹窗，不再关整个 Prefs
		DialogHost.Close();
		// Marking the key handled stops it from reaching later handlers.
		e.Handled = true;
	}

	void OnCloseClick(object sender, RoutedEventArgs e)
	{
		// Unlike HostOf, this walks only the visual tree, and it does nothing when no ModalHost is
		// found.
		DependencyObject? cur = VisualTreeHelper.GetParent(this);
		while (cur != null && cur is not ModalHost)
		{
			cur = VisualTreeHelper.GetParent(cur);
		}
		(cur as ModalHost)?.Close();
	}
}
