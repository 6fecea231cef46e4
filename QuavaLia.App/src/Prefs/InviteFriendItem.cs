using System;
using System.Windows;
using QuavaLia.Core.Account;
using QuavaLia.Core.Net;

namespace QuavaLia.App.Prefs;

/// <summary>
/// A single friend's row for the invite friends UI. The status strings come
/// pre-computed from ReferralStore so the view binds directly with no converters.
/// </summary>
public sealed record InviteFriendItem(
    string Initial,           // first letter of Name, upper-cased
    string Name,
    string StatusText,        // pre-computed display status
    string SubText,           // pre-computed supporting line
    bool IsRewarded,
    bool IsVoid,
    bool IsPending,
    GridLength Filled,        // Star(f)    = "Filled" column width
    GridLength Rest,          // Star(1-f)  = "Rest" column width
    bool IsFirst)
{
    public static InviteFriendItem From(OpsReferralFriend f, int qualifyChars, bool isFirst)
    {
        var fill = Math.Clamp((double)f.Chars / qualifyChars, 0, 1);
        return new InviteFriendItem(
            Initial: f.Name.Length > 0 ? f.Name.Substring(0, 1).ToUpperInvariant() : "",
            Name: f.Name,
            StatusText: ReferralStore.FriendStatusText(f, qualifyChars),
            SubText: ReferralStore.FriendSubText(f, qualifyChars),
            IsRewarded: f.Status == "rewarded",
            IsVoid: f.Status == "void",
            IsPending: f.Status == "pending",
            Filled: new GridLength(fill, GridUnitType.Star),
            Rest: new GridLength(1.0 - fill, GridUnitType.Star),
            IsFirst: isFirst);
    }
}
