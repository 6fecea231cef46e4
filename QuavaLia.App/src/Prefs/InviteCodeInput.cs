/*
 * Cleans the typed invite code, looks it up once it reaches the minimum length and shows the
 * result as State and Note. A sequence counter makes results from superseded lookups or a Reset
 * get dropped.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using QuavaLia.Core.Account;
using QuavaLia.Core.Localization;
using QuavaLia.Core.Net;

namespace QuavaLia.App.Prefs;

/// <summary>
/// 输入邀请码 ViewModel（设置 → 邀请好友）：
/// 删非法字符 → 满 6 位向后端查（只查，绝不提交）→ 返回状态显示在输入框下方。
/// </summary>
public sealed partial class InviteCodeInput : ObservableObject
{
    private readonly ReferralStore _referral;
    /// <summary>
    /// Bumped by each Lookup and by Reset; a lookup applies its result only if its captured value
    /// still matches.
    /// </summary>
    private int _seq;
    private string _code = "";

    public InviteCodeInput(ReferralStore referral) => _referral = referral;

    /// <summary>输入框内容（绑定）；每次改动都会清理非法字符并（满 6 位时）查询。</summary>
    public string Code
    {
        get => _code;
        set
        {
            var normalized = ReferralStore.NormalizeCode(value);
            if (normalized == _code)
            {
                // Raising Code makes a bound text box snap back to the cleaned text; no lookup
                // runs, since the stored code did not change.
                if (value != normalized) OnPropertyChanged(nameof(Code)); // 含非法字符、规范化后不变
                return;
            }
            _code = normalized;
            OnPropertyChanged(nameof(Code));
            // Runs on every real change, so even a too-short code clears the old State and Note.
            Lookup(normalized);
        }
    }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsValid), nameof(IsInvalid))]
    private int _state; // 0 空闲 / 1 有效 / -1 无效

    public bool IsValid => State == 1;
    public bool IsInvalid => State == -1;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(NoteText))]
    private string _note = "";

    /// <summary>提示文字：有查询结果用结果文案，否则用默认提示。</summary>
    public string NoteText => Note.Length > 0 ? Note : L.InviteCodeNote;

    /// <summary>清空输入与状态。</summary>
    public void Reset()
    {
        _seq++; // 让在途的查询结果作废
        _code = "";
        // Sets the field directly so no lookup starts.
        OnPropertyChanged(nameof(Code));
        State = 0;
        Note = "";
    }

    /// <summary>切语言后由宿主调用，重算提示文案（状态标记不变）。</summary>
    public void RefreshTexts() => OnPropertyChanged(nameof(NoteText));

    private async void Lookup(string code)
    {
        // Captured before any await so a later edit or Reset can invalidate this call.
        var seq = ++_seq;
        State = 0;
        Note = "";
        // Short codes still bump _seq, so any earlier lookup in flight is dropped.
        if (code.Length < ReferralStore.LookupMinLength) return;
        OpsReferralLookup result;
        try
        {
            result = await _referral.LookupAsync(code);
        }
        catch (Exception e) when (e is OpsException or HttpRequestException or OperationCanceledException)
        {
            // State stays 0 and Note stays empty, so NoteText shows the default hint.
            return; // 查询失败就当没填邀请码，不阻断设置输入
        }
        if (seq != _seq) return; // 期间又改了输入，丢弃旧结果
        // Example: a valid result with an empty InviterName shows the fallback friend name in the
        // note.
        State = result.Valid ? 1 : -1;
        Note = result.Valid
            ? L.InviteLookupValid(string.IsNullOrEmpty(result.InviterName) ? L.InviteFriendFallback : result.InviterName)
            : L.InviteLookupInvalid;
    }
}
