namespace QuavaLia.Core.Account;

/// <summary>
/// 免费/付费权益层级 —— 语音输入额度档位(网站定价 Free/Pro/Ultra)。与应用壳层的本地试用无关:
/// 这是服务端按账号返回的会员层级,本地不自行判定,只缓存。决定额度上限、Pro 专属功能的门控。
/// </summary>
public enum MembershipTier
{
    Free,
    Pro,
    Ultra,
}
