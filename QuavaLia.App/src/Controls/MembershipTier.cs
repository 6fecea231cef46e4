using System.Windows;

namespace QuavaLia.App.Controls;

/// <summary>
/// Tier choices that drive the avatar's colors. The host page is responsible
/// for mapping the membership status onto one of these. <see cref="Unknown"/>
/// stands for "we haven't loaded profile yet".
/// </summary>
public enum MembershipTier
{
    Free = 0,
    Pro = 1,
    Ultra = 2,
    Unknown = 3,
}
