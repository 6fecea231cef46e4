namespace QuavaLia.Core.ReleaseNotes;

/// <summary>
/// What-Is-New hero visual concept (macOS WhatIsNewSheet's hero-visual door: a Seam card → <c>Kind</c> →
/// <c>WhatIsNewHeroVisual</c>). Value = release order, oldest → newest — <c>AboutControl</c>'s
/// modal and History sidebar resolve the concept via <c>HeroByKeyMiddle</c> (explicit middle key wins;
/// a missing/unknown key falls back to the newest upstream v201-era feature). Installer = the Chinese
/// ICE-IQ install story.
/// </summary>
public enum ReleaseHero
{
    Membership,
    Waveform,
    Pipeline,
    Login,
    DualHotkey,
    HomeOverview,
    Recovery,
    CrossDevice,
    Tiers,
    Streaming,
    Sidebar,
    Toggle,
    Installer,
}
