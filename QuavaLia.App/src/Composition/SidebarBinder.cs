/*
 * Copies account and dictionary-candidate state into the sidebar view model, once at construction
 * and again whenever the account, the candidate list or the UI language changes. Change handlers
 * marshal onto the UI dispatcher with BeginInvoke, so later pushes run asynchronously on the UI
 * thread.
 */
using QuavaLia.App.Controls;
using QuavaLia.App.Shell;
using QuavaLia.Core.Account;
using QuavaLia.Core.Localization;
using QuavaLia.Core.Text;

namespace QuavaLia.App.Composition;

/// <summary>
/// Pushes account state and pending-candidate count into the <see cref="SidebarViewModel"/> — the sidebar is
/// platform UI and never reaches into Core.
/// </summary>
internal sealed class SidebarBinder
{
    private readonly SidebarViewModel _vm;
    private readonly AccountStore _account;
    private readonly DictionaryCandidates _candidates;
    private readonly System.Windows.Threading.Dispatcher _ui;

    public SidebarBinder(
        SidebarViewModel vm,
        AccountStore account,
        DictionaryCandidates candidates,
        System.Windows.Threading.Dispatcher ui)
    {
        _vm = vm;
        _account = account;
        _candidates = candidates;
        _ui = ui;

        _account.PropertyChanged += OnAccountChanged;
        _candidates.Changed += () => _ui.BeginInvoke(PushCandidates);
        // A language change re-pushes account text so its labels are read again.
        Strings.LanguageChanged += () => _ui.BeginInvoke(PushAccount);

        // Initial values are pushed synchronously on the constructing thread.
        PushAccount();
        PushCandidates();
    }

    private void OnAccountChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) =>
        _ui.BeginInvoke(PushAccount);

    private void PushAccount()
    {
        // A null tier name counts as free; any tier outside the three known ones shows as Unknown.
        _vm.Tier = MembershipTiers.Parse(_account.TierName ?? "free") switch
        {
            Core.Account.MembershipTier.Free => Controls.MembershipTier.Free,
            Core.Account.MembershipTier.Pro => Controls.MembershipTier.Pro,
            Core.Account.MembershipTier.Ultra => Controls.MembershipTier.Ultra,
            _ => Controls.MembershipTier.Unknown,
        };
        _vm.TierLabel = _account.PlanCardTitle;
        _vm.PlanBlurb = _account.PlanCardBlurb;
        _vm.UsageLine = _account.UsageLine;
        // A missing usage fraction shows as zero progress.
        _vm.UsageProgress = _account.UsageFraction ?? 0;
        _vm.IsUnlimited = _account.UsageIsUnlimited;
        _vm.ResetHint = _account.ResetReminder;
        _vm.ExpiryText = _account.PlanExpiryChip;
        _vm.IsPaid = _account.IsPaid;
    }

    private void PushCandidates()
    {
        _vm.CandidateCount = _candidates.Candidates.Count;
    }
}
