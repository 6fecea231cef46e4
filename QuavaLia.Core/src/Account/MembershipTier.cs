namespace QuavaLia.Core.Account;

/// <summary>Membership tiers in ascending order.</summary>
public enum MembershipTier
{
    /// <summary>未登录（无 token）的哨兵值。</summary>
    SignedOut = -1,
    Free = 0,
    Pro = 1,
    Ultra = 2,
}

/// <summary>Wire-string → <see cref="MembershipTier"/> mapping ("free"/"pro"/"ultra").</summary>
public static class MembershipTiers
{
    public static MembershipTier? Parse(string? tier) => tier switch
    {
        "free" => MembershipTier.Free,
        "pro" => MembershipTier.Pro,
        "ultra" => MembershipTier.Ultra,
        _ => null,
    };
}
