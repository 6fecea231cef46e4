/*
 * Exposes the app's user-facing texts as static members of L, so callers write L.SomeName and
 * never handle lookup keys themselves. A text with no values is a property that passes one key
 * string to Strings.Get. A text with values is a method that packs its arguments, in parameter
 * order, into a new object array for Strings.Format; a few methods also pass name/value pairs for
 * named placeholders. L keeps no state and caches nothing: every member is expression-bodied, so
 * each read calls Strings again. Two helpers at the end map a platform id or an option index onto
 * the matching label member.
 */
namespace QuavaLia.Core.Localization;

/// <summary>
/// Localization accessor: `L.HomeHeroTitle`, `L.AboutVersion(v)` etc.
/// </summary>
public static class L
{
    /// <summary>
    /// The key is the property name with its first letter lowered, and most members below follow
    /// that pattern. The string literal, not the member name, is what reaches Strings, so renaming
    /// a property leaves its key unchanged, and a typo in the literal changes which entry is read
    /// for that one text only. Because the property is re-evaluated on each access, a caller that
    /// keeps the returned string holds that value only as of the moment it was read.
    /// </summary>
    public static string AppDisplayName => Strings.Get("appDisplayName");
    /// <summary>
    /// The five polish-style labels are separate properties and nothing in L links them to a style
    /// value, so the caller chooses which label to show. Adding a style means adding both a key and
    /// a property here.
    /// </summary>
    public static string PolishStyleEveryday => Strings.Get("polishStyleEveryday");
    public static string PolishStyleIntimate => Strings.Get("polishStyleIntimate");
    public static string PolishStyleBusiness => Strings.Get("polishStyleBusiness");
    public static string PolishStyleHumor    => Strings.Get("polishStyleHumor");
    public static string PolishStyleMine     => Strings.Get("polishStyleMine");
    /// <summary>
    /// Arguments go into the array in parameter order: n lands at index 0 and minN at index 1, so n
    /// = 2 and minN = 5 reach the template as {2, 5}. Swapping the parameters here without changing
    /// every translation would swap the numbers shown.
    /// </summary>
    public static string MyStyleTooFewSamples(int n, int minN) =>
        Strings.Format("myStyleTooFewSamples", new object[] { n, minN });
    /// <summary>
    /// MyStyleBuildEmpty and MyStyleBuildFailed take no values and read plain keys, while
    /// MyStyleBuildOK between them takes a count; the caller picks one of the three outcomes.
    /// </summary>
    public static string MyStyleBuildEmpty => Strings.Get("myStyleBuildEmpty");
    /// <summary>
    /// Each call allocates a fresh one-element array and boxes the int as object; how the number
    /// becomes text is left to Strings.Format.
    /// </summary>
    public static string MyStyleBuildOK(int n) => Strings.Format("myStyleBuildOK", new object[] { n });
    public static string MyStyleBuildFailed => Strings.Get("myStyleBuildFailed");
    /// <summary>
    /// The translate menu texts come in fixed forms (MenuTranslateToEnglish, MenuTranslateModeOff,
    /// MenuTranslateOff) and forms that take a target name. The target arrives as a string the
    /// caller has already made displayable.
    /// </summary>
    public static string MenuTranslateToEnglish => Strings.Get("menuTranslateToEnglish");
    public static string MenuTranslateModeOff => Strings.Get("menuTranslateModeOff");
    /// <summary>
    /// MenuTranslateModeOn and MenuTranslateTo both take the same target argument at index 0 but
    /// read different keys, so their wording can differ per language while the inserted value stays
    /// the same.
    /// </summary>
    public static string MenuTranslateModeOn(string target) => Strings.Format("menuTranslateModeOn", new object[] { target });
    public static string MenuTranslateTo(string target) => Strings.Format("menuTranslateTo", new object[] { target });
    public static string MenuTranslateOff => Strings.Get("menuTranslateOff");
    public static string MenuHotkey => Strings.Get("menuHotkey");
    public static string MenuLanguage => Strings.Get("menuLanguage");
    public static string MenuModels => Strings.Get("menuModels");
    public static string MenuDictionary => Strings.Get("menuDictionary");
    public static string MenuShowWelcome => Strings.Get("menuShowWelcome");
    public static string MenuQuit => Strings.Get("menuQuit");
    /// <summary>
    /// The three recover entries and RecoverWAVGone are plain labels; none of them carries the name
    /// or age of the recording, so any such detail has to be shown by the caller beside the label.
    /// </summary>
    public static string MenuRecoverRetry => Strings.Get("menuRecoverRetry");
    public static string MenuRecoverPasteRaw => Strings.Get("menuRecoverPasteRaw");
    public static string MenuRecoverDismiss => Strings.Get("menuRecoverDismiss");
    public static string RecoverWAVGone => Strings.Get("recoverWAVGone");
    /// <summary>
    /// OnbDemoBlurb and OnbDemoIdle receive the hotkey as display text at index 0. L does not look
    /// up the current hotkey itself, so the caller must pass the name it wants shown.
    /// </summary>
    public static string OnbDemoBlurb(string hotkey) => Strings.Format("onbDemoBlurb", new object[] { hotkey });
    public static string OnbDemoIdle(string hotkey) => Strings.Format("onbDemoIdle", new object[] { hotkey });
    public static string OnbDemoDone => Strings.Get("onbDemoDone");
    public static string OnbDemoResultTitle => Strings.Get("onbDemoResultTitle");
    public static string OnbDemoAgain => Strings.Get("onbDemoAgain");
    public static string OnbDemoErrorLabel => Strings.Get("onbDemoErrorLabel");
    public static string MenuOpenMainWindow => Strings.Get("menuOpenMainWindow");
    public static string MenuShowHistory => Strings.Get("menuShowHistory");
    public static string MenuAddToDictionary => Strings.Get("menuAddToDictionary");
    public static string MenuSelectMic => Strings.Get("menuSelectMic");
    public static string MenuCheckForUpdates => Strings.Get("menuCheckForUpdates");
    public static string MenuSelfRepair => Strings.Get("menuSelfRepair");

    /// <summary>
    /// The self-repair texts fall into step titles (RepairStep...), per-step outcome lines and the
    /// panel's buttons. Only a few outcomes carry values; the rest are fixed sentences that the
    /// caller chooses according to what a check found.
    /// </summary>
    public static string RepairTitle => Strings.Get("repairTitle");
    public static string RepairBlurb => Strings.Get("repairBlurb");
    public static string RepairRun => Strings.Get("repairRun");
    public static string RepairRunning => Strings.Get("repairRunning");
    public static string RepairRerun => Strings.Get("repairRerun");
    public static string RepairCopyReport => Strings.Get("repairCopyReport");
    public static string RepairCopied => Strings.Get("repairCopied");
    public static string RepairOpenSystemSettings => Strings.Get("repairOpenSystemSettings");
    /// <summary>
    /// The step titles read independent keys; their order on screen is set by the caller, not by
    /// the order of these declarations.
    /// </summary>
    public static string RepairStepPermissions => Strings.Get("repairStepPermissions");
    public static string RepairStepHotkey => Strings.Get("repairStepHotkey");
    public static string RepairStepAudio => Strings.Get("repairStepAudio");
    public static string RepairStepService => Strings.Get("repairStepService");
    public static string RepairStepInstances => Strings.Get("repairStepInstances");
    /// <summary>
    /// RepairPermMic, RepairPermAX and RepairPermListen are separate names for individual
    /// permissions, and the matching RepairAdvice... entries below are separate as well, so pairing
    /// a missing permission with its advice is left to the caller.
    /// </summary>
    public static string RepairPermMic => Strings.Get("repairPermMic");
    public static string RepairPermAX => Strings.Get("repairPermAX");
    public static string RepairPermListen => Strings.Get("repairPermListen");
    public static string RepairPermAllGranted => Strings.Get("repairPermAllGranted");
    /// <summary>
    /// names is a single string at index 0; if several permissions are missing, the caller joins
    /// their names before the call, because L inserts the value exactly as given.
    /// </summary>
    public static string RepairPermMissing(string names) => Strings.Format("repairPermMissing", new object[] { names });
    public static string RepairAdviceAX => Strings.Get("repairAdviceAX");
    public static string RepairAdviceListen => Strings.Get("repairAdviceListen");
    public static string RepairAdviceMic => Strings.Get("repairAdviceMic");
    public static string RepairAdhocWarning => Strings.Get("repairAdhocWarning");
    /// <summary>
    /// The hotkey outcome lines are fixed texts; choosing between healthy, reinstalled, failed,
    /// blocked and no-manager depends on the caller's check results.
    /// </summary>
    public static string RepairHotkeyHealthy => Strings.Get("repairHotkeyHealthy");
    public static string RepairHotkeyReinstalled => Strings.Get("repairHotkeyReinstalled");
    public static string RepairHotkeyReinstallFailed => Strings.Get("repairHotkeyReinstallFailed");
    public static string RepairHotkeyBlockedByPermission => Strings.Get("repairHotkeyBlockedByPermission");
    public static string RepairHotkeyNoManager => Strings.Get("repairHotkeyNoManager");
    /// <summary>
    /// RepairAudioReset receives the device name at index 0. RepairAudioDefaultDevice is a separate
    /// plain label, so a caller with no named device can pass that label in as the device argument.
    /// </summary>
    public static string RepairAudioReset(string device) => Strings.Format("repairAudioReset", new object[] { device });
    public static string RepairAudioDefaultDevice => Strings.Get("repairAudioDefaultDevice");
    public static string RepairAudioDeviceMissing => Strings.Get("repairAudioDeviceMissing");
    public static string RepairAudioNoPermission => Strings.Get("repairAudioNoPermission");
    public static string RepairAudioNoRecorder => Strings.Get("repairAudioNoRecorder");
    /// <summary>
    /// RepairServiceOK and RepairServiceSlow both take a millisecond count at index 0; L holds no
    /// threshold, so whether 850 ms counts as OK or slow is decided by the caller before it picks
    /// one of the two.
    /// </summary>
    public static string RepairServiceOK(int ms) => Strings.Format("repairServiceOK", new object[] { ms });
    public static string RepairServiceSlow(int ms) => Strings.Format("repairServiceSlow", new object[] { ms });
    public static string RepairServiceAuthExpired => Strings.Get("repairServiceAuthExpired");
    public static string RepairServiceNotSignedIn => Strings.Get("repairServiceNotSignedIn");
    /// <summary>
    /// The message string is inserted verbatim at index 0; any trimming or shortening of a long
    /// error message must happen in the caller.
    /// </summary>
    public static string RepairServiceUnreachable(string msg) => Strings.Format("repairServiceUnreachable", new object[] { msg });
    public static string RepairInstancesSingle => Strings.Get("repairInstancesSingle");
    /// <summary>
    /// RepairInstancesDuplicate takes the count at index 0 (for example 3), whereas
    /// RepairInstancesSingle is a fixed text for the case where nothing needs to be ended.
    /// </summary>
    public static string RepairInstancesDuplicate(int n) => Strings.Format("repairInstancesDuplicate", new object[] { n });
    public static string RepairInstancesTerminated => Strings.Get("repairInstancesTerminated");
    public static string RepairTerminateDuplicates => Strings.Get("repairTerminateDuplicates");
    public static string RepairRestartApp => Strings.Get("repairRestartApp");
    public static string RepairRestartConfirm => Strings.Get("repairRestartConfirm");
    public static string MenuCopyLastTranscript => Strings.Get("menuCopyLastTranscript");
    public static string MenuDictationMode => Strings.Get("menuDictationMode");
    public static string MenuModeNormal => Strings.Get("menuModeNormal");
    /// <summary>
    /// MenuVersion passes the version only by position. AboutVersion and HomeFooterVersion below
    /// also pass it under the name appVersion, so the three version texts do not receive their
    /// value in the same way.
    /// </summary>
    public static string MenuVersion(string v) => Strings.Format("menuVersion", new object[] { v });
    public static string MenuCleanupMode => Strings.Get("menuCleanupMode");
    /// <summary>
    /// The cleanup mode labels are plain properties; nothing here maps a mode value onto them.
    /// </summary>
    public static string CleanupAuto => Strings.Get("cleanupAuto");
    public static string CleanupCasual => Strings.Get("cleanupCasual");
    public static string CleanupEmail => Strings.Get("cleanupEmail");
    public static string CleanupCode => Strings.Get("cleanupCode");
    public static string CleanupNotes => Strings.Get("cleanupNotes");
    /// <summary>
    /// DevPending is a plain label.
    /// </summary>
    public static string DevPending => Strings.Get("devPending");

    // ----- Main window shell (sidebar labels) -----

    public static string NavHome => Strings.Get("navHome");
    /// <summary>
    /// The sidebar labels are plain properties.
    /// </summary>
    public static string NavHistory => Strings.Get("navHistory");
    public static string NavDictionary => Strings.Get("navDictionary");
    public static string NavSnippets => Strings.Get("navSnippets");
    public static string NavClipboard         => Strings.Get("navClipboard");
    public static string NavTransfer          => Strings.Get("navTransfer");

    // ----- Snippets -----

    public static string SnippetsSubhead => Strings.Get("snippetsSubhead");
    public static string SnippetsAdd => Strings.Get("snippetsAdd");
    public static string SnippetsSearchPlaceholder => Strings.Get("snippetsSearchPlaceholder");
    public static string SnippetsRevealFile => Strings.Get("snippetsRevealFile");
    public static string SnippetsRevealHelp => Strings.Get("snippetsRevealHelp");
    public static string SnippetsEmptyTitle => Strings.Get("snippetsEmptyTitle");
    public static string SnippetsEmptyBody  => Strings.Get("snippetsEmptyBody");
    /// <summary>
    /// The search query goes in unchanged at index 0; an empty query still produces a call, and the
    /// result is whatever the template makes of an empty string.
    /// </summary>
    public static string SnippetsNoMatch(string q) => Strings.Format("snippetsNoMatch", new object[] { q });
    /// <summary>
    /// The add and edit sheet titles read separate keys, so the same form can be titled differently
    /// depending on whether a snippet already exists.
    /// </summary>
    public static string SnippetsAddTitle  => Strings.Get("snippetsAddTitle");
    public static string SnippetsEditTitle => Strings.Get("snippetsEditTitle");
    public static string SnippetsTriggerLabel => Strings.Get("snippetsTriggerLabel");
    public static string SnippetsTriggerPlaceholder => Strings.Get("snippetsTriggerPlaceholder");
    public static string SnippetsTriggerHelp => Strings.Get("snippetsTriggerHelp");
    public static string SnippetsExpansionLabel => Strings.Get("snippetsExpansionLabel");
    public static string SnippetsExpansionHelp => Strings.Get("snippetsExpansionHelp");
    public static string SnippetsSave => Strings.Get("snippetsSave");
    public static string SnippetsDelete => Strings.Get("snippetsDelete");

    // ----- Sidebar trial chip -----

    public static string SidebarProTrialChip => Strings.Get("sidebarProTrialChip");

    // ----- Pro trial card -----

    public static string ProTrialTitle => Strings.Get("proTrialTitle");
    /// <summary>
    /// used goes to index 0 and total to index 1; with 3 of 10 used, the template receives {3, 10}.
    /// L does no checking, so used above total is passed on as it is.
    /// </summary>
    public static string ProTrialUsage(int used, int total)
        => Strings.Format("proTrialUsage", new object[] { used, total });
    public static string ProTrialBlurb => Strings.Get("proTrialBlurb");
    public static string ProTrialUpgrade => Strings.Get("proTrialUpgrade");

    // ----- Membership card -----

    public static string MembershipBadgeFree => Strings.Get("membershipBadgeFree");
    public static string MembershipBadgePro => Strings.Get("membershipBadgePro");
    public static string MembershipBadgeUltra => Strings.Get("membershipBadgeUltra");
    public static string SidebarFreeChip => Strings.Get("sidebarFreeChip");
    /// <summary>
    /// SidebarMemberTitle and SidebarMemberUntil both take ready-made strings, so tier naming and
    /// date formatting happen before the call; L never formats a date itself.
    /// </summary>
    public static string SidebarMemberTitle(string tier) => Strings.Format("sidebarMemberTitle", new object[] { tier });
    public static string SidebarMemberUntil(string date) => Strings.Format("sidebarMemberUntil", new object[] { date });
    public static string SidebarFreeTitle => Strings.Get("sidebarFreeTitle");
    public static string SidebarFreeBlurb => Strings.Get("sidebarFreeBlurb");
    public static string SidebarProBlurb => Strings.Get("sidebarProBlurb");
    public static string SidebarUltraBlurb => Strings.Get("sidebarUltraBlurb");
    /// <summary>
    /// The capped form sends used and limit as indices 0 and 1 (for example {42, 100}), while the
    /// unlimited form sends only used. The caller decides which applies.
    /// </summary>
    public static string SidebarUsageCapped(int used, int limit) => Strings.Format("sidebarUsageCapped", new object[] { used, limit });
    public static string SidebarUsageUnlimited(int used) => Strings.Format("sidebarUsageUnlimited", new object[] { used });
    public static string SidebarUnlimitedPill => Strings.Get("sidebarUnlimitedPill");
    /// <summary>
    /// SidebarQuotaReset and SidebarCountReset take the same days value but read different keys, so
    /// one number can be worded differently depending on what is being reset.
    /// </summary>
    public static string SidebarQuotaReset(int days) => Strings.Format("sidebarQuotaReset", new object[] { days });
    public static string SidebarCountReset(int days) => Strings.Format("sidebarCountReset", new object[] { days });
    /// <summary>
    /// The star and feedback texts for free users are plain labels.
    /// </summary>
    public static string SidebarFreeStar => Strings.Get("sidebarFreeStar");
    public static string SidebarFreeFeedback => Strings.Get("sidebarFreeFeedback");

    // ----- Dashboard (Home) -----

    public static string HomeHeadline                     => Strings.Get("homeHeadline");
    /// <summary>
    /// This member uses the three-argument overload. The same value is passed at index 0 and again
    /// under the name hotkeyConfigDisplayName, so it reaches Strings.Format both by position and by
    /// name; which form a translation refers to is decided there.
    /// </summary>
    public static string HomeSubhead(string hotkeyConfigDisplayName) =>
        Strings.Format("homeSubhead", new object[] { hotkeyConfigDisplayName },
            new (string, object)[] { ("hotkeyConfigDisplayName", hotkeyConfigDisplayName) });
    public static string HomePopularUseCases              => Strings.Get("homePopularUseCases");
    public static string HomeHeroTitle                    => Strings.Get("homeHeroTitle");
    public static string HomeHeroSubtitle                 => Strings.Get("homeHeroSubtitle");
    /// <summary>
    /// The home dashboard labels below are plain properties unless they take a value; units such as
    /// days, minutes, times and chars are separate keys, so a number and its unit are joined by the
    /// caller.
    /// </summary>
    public static string HomeHotkeyDictation              => Strings.Get("homeHotkeyDictation");
    public static string HomeUsageOverview                => Strings.Get("homeUsageOverview");
    public static string HomeUsageOverviewSub             => Strings.Get("homeUsageOverviewSub");
    public static string HomeStatDaysUsed                 => Strings.Get("homeStatDaysUsed");
    public static string HomeStatDictationTime            => Strings.Get("homeStatDictationTime");
    public static string HomeStatDictationCount           => Strings.Get("homeStatDictationCount");
    public static string HomeStatDictatedWords            => Strings.Get("homeStatDictatedWords");
    /// <summary>
    /// HomeStatTimeSaved2 and HomeStatTimeSaved further down read different keys, like
    /// HomeStatDictatedWords and HomeStatDictatedChars; each pair holds two distinct texts, not
    /// aliases.
    /// </summary>
    public static string HomeStatTimeSaved2               => Strings.Get("homeStatTimeSaved2");
    public static string HomeStatAvgSpeed                 => Strings.Get("homeStatAvgSpeed");
    public static string HomeUnitDays                     => Strings.Get("homeUnitDays");
    public static string HomeUnitMinutes                  => Strings.Get("homeUnitMinutes");
    public static string HomeUnitTimes                    => Strings.Get("homeUnitTimes");
    public static string HomeUnitChars                    => Strings.Get("homeUnitChars");
    public static string HomeUnitCharsPerMin              => Strings.Get("homeUnitCharsPerMin");
    public static string HomeStatPersonalization          => Strings.Get("homeStatPersonalization");
    public static string HomeStatTotalDictation           => Strings.Get("homeStatTotalDictation");
    public static string HomeStatDictatedChars            => Strings.Get("homeStatDictatedChars");
    public static string HomeStatTimeSaved                => Strings.Get("homeStatTimeSaved");
    public static string HomeStatWPM                      => Strings.Get("homeStatWPM");
    public static string HomeStatsPrivacyHint             => Strings.Get("homeStatsPrivacyHint");
    public static string HomeStatsViewReport              => Strings.Get("homeStatsViewReport");
    public static string HomeRingCaption                  => Strings.Get("homeRingCaption");
    /// <summary>
    /// have goes to index 0 and target to index 1; 12 of 50 reaches the template as {12, 50}.
    /// </summary>
    public static string HomeRingHint(int have, int target) => Strings.Format("homeRingHint", new object[] { have, target });
    /// <summary>
    /// The referral and affiliate promo cards each have tag, title, body and CTA keys; the two sets
    /// are independent.
    /// </summary>
    public static string HomePromoReferTag                => Strings.Get("homePromoReferTag");
    public static string HomePromoReferTitle              => Strings.Get("homePromoReferTitle");
    public static string HomePromoReferBody               => Strings.Get("homePromoReferBody");
    public static string HomePromoReferCTA                => Strings.Get("homePromoReferCTA");
    public static string HomePromoAffiliateTag            => Strings.Get("homePromoAffiliateTag");
    public static string HomePromoAffiliateTitle          => Strings.Get("homePromoAffiliateTitle");
    public static string HomePromoAffiliateBody           => Strings.Get("homePromoAffiliateBody");
    public static string HomePromoAffiliateCTA            => Strings.Get("homePromoAffiliateCTA");
    public static string HomeFeedbackTitle                => Strings.Get("homeFeedbackTitle");
    public static string HomeFeedbackLastTranscript       => Strings.Get("homeFeedbackLastTranscript");
    /// <summary>
    /// HomeFeedbackAudioSilent and HomeFeedbackLastTranscript are plain texts; neither carries the
    /// transcript itself.
    /// </summary>
    public static string HomeFeedbackAudioSilent          => Strings.Get("homeFeedbackAudioSilent");
    /// <summary>
    /// Same pattern as HomeSubhead: appVersion is sent at index 0 and under the name appVersion.
    /// </summary>
    public static string HomeFooterVersion(string appVersion) =>
        Strings.Format("homeFooterVersion", new object[] { appVersion },
            new (string, object)[] { ("appVersion", appVersion) });
    public static string HomeFooterCheckUpdates           => Strings.Get("homeFooterCheckUpdates");
    /// <summary>
    /// HomeGreeting inserts the name at index 0. The time-of-day greetings further down take no
    /// name, so a greeting with both a period of the day and a name has to be built from two texts
    /// by the caller.
    /// </summary>
    public static string HomeGreeting(string name)        => Strings.Format("homeGreeting", new object[] { name });
    public static string HomeStatWordsShort               => Strings.Get("homeStatWordsShort");
    public static string HomeStatWpmShort                 => Strings.Get("homeStatWpmShort");
    public static string HomeStatStreakShort              => Strings.Get("homeStatStreakShort");
    public static string HomeHistoryEmptyTitle            => Strings.Get("homeHistoryEmptyTitle");
    public static string HomeHistoryEmptyBody             => Strings.Get("homeHistoryEmptyBody");
    /// <summary>
    /// There is no clock logic here: which of morning, noon, afternoon or evening is shown depends
    /// on the caller's time check.
    /// </summary>
    public static string HomeGreetingMorning              => Strings.Get("homeGreetingMorning");
    public static string HomeGreetingNoon                 => Strings.Get("homeGreetingNoon");
    public static string HomeGreetingAfternoon            => Strings.Get("homeGreetingAfternoon");
    public static string HomeGreetingEvening              => Strings.Get("homeGreetingEvening");
    /// <summary>
    /// n is a string, not an int, so grouping or any other number formatting is done before the
    /// call and reaches the template unchanged.
    /// </summary>
    public static string HomeTodayChars(string n)         => Strings.Format("homeTodayChars", new object[] { n });
    public static string HomeHotkeysTitle                 => Strings.Get("homeHotkeysTitle");
    public static string HomeHotkeyUnbound                => Strings.Get("homeHotkeyUnbound");
    public static string HomeActivityTitle                => Strings.Get("homeActivityTitle");
    /// <summary>
    /// current goes to index 0 and best to index 1; a streak of 4 with a best of 9 reaches the
    /// template as {4, 9}.
    /// </summary>
    public static string HomeStreakLine(int current, int best) =>
        Strings.Format("homeStreakLine", new object[] { current, best });
    /// <summary>
    /// The heatmap legend and day labels are plain properties; only Mon, Wed, Fri and Sun have
    /// keys, so any other weekday label would need a new key and property.
    /// </summary>
    public static string HomeHeatLess                     => Strings.Get("homeHeatLess");
    public static string HomeHeatMore                     => Strings.Get("homeHeatMore");
    public static string HomeHeatMon                      => Strings.Get("homeHeatMon");
    public static string HomeHeatWed                      => Strings.Get("homeHeatWed");
    public static string HomeHeatFri                      => Strings.Get("homeHeatFri");
    public static string HomeHeatSun                      => Strings.Get("homeHeatSun");
    public static string HomeRecentTitle                  => Strings.Get("homeRecentTitle");
    public static string HomeRecentViewAll                => Strings.Get("homeRecentViewAll");
    /// <summary>
    /// HomeUnitHours and HomeUnitMinShort are separate unit labels from HomeUnitMinutes above; pick
    /// the one that matches the layout.
    /// </summary>
    public static string HomeUnitHours                    => Strings.Get("homeUnitHours");
    public static string HomeUnitMinShort                 => Strings.Get("homeUnitMinShort");

    // ----- History -----

    public static string HistoryRetainTitle               => Strings.Get("historyRetainTitle");
    public static string HistoryRetainBlurb               => Strings.Get("historyRetainBlurb");
    public static string HistoryRetainForever             => Strings.Get("historyRetainForever");
    public static string HistoryRetainMonth               => Strings.Get("historyRetainMonth");
    public static string HistoryRetainWeek                => Strings.Get("historyRetainWeek");
    public static string HistoryPrivacyTitle              => Strings.Get("historyPrivacyTitle");
    public static string HistoryPrivacyBlurb              => Strings.Get("historyPrivacyBlurb");
    public static string HistoryFilterAll                 => Strings.Get("historyFilterAll");
    public static string HistoryFilterDictation           => Strings.Get("historyFilterDictation");
    /// <summary>
    /// The section headers cover only today and yesterday; older dates are not produced here.
    /// </summary>
    public static string HistorySectionToday              => Strings.Get("historySectionToday");
    public static string HistoryRetry                     => Strings.Get("historyRetry");
    public static string HistoryDevNote                   => Strings.Get("historyDevNote");
    public static string HistorySectionYesterday          => Strings.Get("historySectionYesterday");
    public static string HistoryRetryHelp                 => Strings.Get("historyRetryHelp");
    public static string HistoryCopyHelp                  => Strings.Get("historyCopyHelp");
    public static string HistoryDelete                    => Strings.Get("historyDelete");
    /// <summary>
    /// HistoryCount passes only the number; any singular/plural wording has to live in the
    /// template, unlike HistorySearchMatches below, which passes a suffix.
    /// </summary>
    public static string HistoryCount(int n)              => Strings.Format("historyCount", new object[] { n });
    public static string HistoryEmptyTitle                => Strings.Get("historyEmptyTitle");
    public static string HistoryEmptyBody                 => Strings.Get("historyEmptyBody");

    // ----- History search -----

    public static string HistorySearchPlaceholder         => Strings.Get("historySearchPlaceholder");
    /// <summary>
    /// Besides n at index 0 and q at index 1, this passes the named value n1Es: "" when n is 1,
    /// "es" otherwise. So n = 1 gives "", and n = 0 or n = 3 gives "es". The rule is built into the
    /// code for every language, and a template only uses it if it refers to n1Es.
    /// </summary>
    public static string HistorySearchMatches(int n, string q) =>
        Strings.Format("historySearchMatches", new object[] { n, q },
            new (string, object)[] { ("n1Es", n == 1 ? "" : "es") });
    public static string HistorySearchNoMatchTitle        => Strings.Get("historySearchNoMatchTitle");
    /// <summary>
    /// The query is passed at index 0 exactly as typed.
    /// </summary>
    public static string HistorySearchNoMatchBody(string q) =>
        Strings.Format("historySearchNoMatchBody", new object[] { q });
    public static string HistorySearchClear               => Strings.Get("historySearchClear");

    // ----- Dictionary -----

    public static string DictNewWord                      => Strings.Get("dictNewWord");
    public static string DictFilterAll                    => Strings.Get("dictFilterAll");
    public static string DictFilterAuto                   => Strings.Get("dictFilterAuto");
    public static string DictFilterManual                 => Strings.Get("dictFilterManual");
    public static string DictEmptyHeading                 => Strings.Get("dictEmptyHeading");
    public static string DictEmptyBody                    => Strings.Get("dictEmptyBody");
    public static string DictAddSheetTitle                => Strings.Get("dictAddSheetTitle");
    public static string DictAddSheetPlaceholder          => Strings.Get("dictAddSheetPlaceholder");
    public static string DictAddSheetConfirm              => Strings.Get("dictAddSheetConfirm");
    public static string DictImportCSV                    => Strings.Get("dictImportCSV");
    /// <summary>
    /// Same approach as HistorySearchMatches, with the suffix named n1S: "" for n = 1 and "s"
    /// otherwise; n = 2 gives "s".
    /// </summary>
    public static string DictCandidatesTitle(int n)       =>
        Strings.Format("dictCandidatesTitle", new object[] { n },
            new (string, object)[] { ("n1S", n == 1 ? "" : "s") });
    /// <summary>
    /// DictCandidatesBlurb and DictCandidatesReview are plain texts for the candidate card; the
    /// count is carried only by DictCandidatesTitle.
    /// </summary>
    public static string DictCandidatesBlurb              => Strings.Get("dictCandidatesBlurb");
    public static string DictCandidatesReview             => Strings.Get("dictCandidatesReview");
    // This-or-That 候补审核轮次
    public static string DictReviewTitle                 => Strings.Get("dictReviewTitle");
    /// <summary>
    /// The review round's actions (add, skip, ignore) are separate labels, and DictReviewAllDone is
    /// the fixed text for the end of the round.
    /// </summary>
    public static string DictReviewBlurb                 => Strings.Get("dictReviewBlurb");
    public static string DictReviewAdd                   => Strings.Get("dictReviewAdd");
    public static string DictReviewSkip                  => Strings.Get("dictReviewSkip");
    public static string DictReviewIgnore                => Strings.Get("dictReviewIgnore");
    public static string DictReviewAllDone               => Strings.Get("dictReviewAllDone");
    /// <summary>
    /// Also passes n1S, "" for n = 1 and "s" otherwise, next to n at index 0.
    /// </summary>
    public static string DictReviewSeen(int n)           =>
        Strings.Format("dictReviewSeen", new object[] { n },
            new (string, object)[] { ("n1S", n == 1 ? "" : "s") });
    /// <summary>
    /// The CSV import texts cover the help line, the picker prompt and the read failure; only the
    /// result line takes values.
    /// </summary>
    public static string DictImportCSVHelp                => Strings.Get("dictImportCSVHelp");
    public static string DictImportCSVPickerMessage       => Strings.Get("dictImportCSVPickerMessage");
    public static string DictImportCSVReadFailed          => Strings.Get("dictImportCSVReadFailed");
    /// <summary>
    /// added goes to index 0 and skipped to index 1; 12 added and 3 skipped reaches the template as
    /// {12, 3}. A zero for either is passed through unchanged.
    /// </summary>
    public static string DictImportCSVDone(int added, int skipped) => Strings.Format("dictImportCSVDone", new object[] { added, skipped });

    // ----- Preferences shell tabs -----

    public static string PrefsTabAccount                  => Strings.Get("prefsTabAccount");
    public static string PrefsTabSettings                 => Strings.Get("prefsTabSettings");
    public static string PrefsTabModels                   => Strings.Get("prefsTabModels");
    public static string PrefsTabPersonalization          => Strings.Get("prefsTabPersonalization");
    public static string PrefsTabAbout                    => Strings.Get("prefsTabAbout");
    public static string PrefsTabHelpCenter               => Strings.Get("prefsTabHelpCenter");
    public static string PrefsTabReleaseNotes             => Strings.Get("prefsTabReleaseNotes");

    // ----- Account -----

    public static string AccountEmail                     => Strings.Get("accountEmail");
    public static string AccountSubscription              => Strings.Get("accountSubscription");
    public static string AccountSubscriptionValue         => Strings.Get("accountSubscriptionValue");
    public static string AccountUpgrade                   => Strings.Get("accountUpgrade");
    public static string AccountGiftCard                  => Strings.Get("accountGiftCard");
    public static string AccountGiftCardBuy               => Strings.Get("accountGiftCardBuy");
    public static string AccountManagePlan                => Strings.Get("accountManagePlan");
    public static string AccountSignOut                   => Strings.Get("accountSignOut");
    public static string AccountLinksHeader               => Strings.Get("accountLinksHeader");
    public static string AccountSendFeedback              => Strings.Get("accountSendFeedback");

    // Account login（未登录态）
    public static string AccountLoginTitle                => Strings.Get("accountLoginTitle");
    /// <summary>
    /// AccountLoginBlurb and AccountLoginSharedNote have Win variants further down under their own
    /// keys; L does not choose between them.
    /// </summary>
    public static string AccountLoginBlurb                => Strings.Get("accountLoginBlurb");
    public static string AccountLoginTrialNote            => Strings.Get("accountLoginTrialNote");
    public static string AccountLoginSharedNote           => Strings.Get("accountLoginSharedNote");
    public static string AccountEmailPlaceholder          => Strings.Get("accountEmailPlaceholder");
    /// <summary>
    /// AccountSendCode and AccountCodeSentShort are two fixed states of the send step; no countdown
    /// value is passed here, unlike OnbSignUpResendIn.
    /// </summary>
    public static string AccountSendCode                  => Strings.Get("accountSendCode");
    public static string AccountCodeSentShort             => Strings.Get("accountCodeSentShort");
    public static string AccountCodePlaceholder           => Strings.Get("accountCodePlaceholder");
    public static string AccountSignIn                    => Strings.Get("accountSignIn");
    public static string AccountLoggedInAs                => Strings.Get("accountLoggedInAs");
    public static string AccountOfficialActive            => Strings.Get("accountOfficialActive");

    // Account 当天用量 / 配额
    public static string AccountQuotaToday                => Strings.Get("accountQuotaToday");
    /// <summary>
    /// used goes to index 0 and limit to index 1; AccountQuotaUnlimited is the fixed text for the
    /// case where there is no limit.
    /// </summary>
    public static string AccountQuotaUsage(int used, int limit) => Strings.Format("accountQuotaUsage", new object[] { used, limit });
    public static string AccountQuotaUnlimited            => Strings.Get("accountQuotaUnlimited");

    // 次数墙
    public static string QuotaWallTitleFree               => Strings.Get("quotaWallTitleFree");
    /// <summary>
    /// The quota-wall texts come as title, hint and button variants per plan state (free, pro,
    /// over); none takes a number, so counts or reset times must be shown elsewhere.
    /// </summary>
    public static string QuotaWallTitlePro                => Strings.Get("quotaWallTitlePro");
    public static string QuotaWallCardLeft                => Strings.Get("quotaWallCardLeft");
    public static string QuotaWallCardRight               => Strings.Get("quotaWallCardRight");
    public static string QuotaWallReset                   => Strings.Get("quotaWallReset");
    public static string QuotaWallHintFree                => Strings.Get("quotaWallHintFree");
    public static string QuotaWallTitleOver               => Strings.Get("quotaWallTitleOver");
    public static string QuotaWallNoReset                 => Strings.Get("quotaWallNoReset");
    public static string QuotaWallHintOver                => Strings.Get("quotaWallHintOver");
    public static string QuotaWallHintPro                 => Strings.Get("quotaWallHintPro");
    public static string QuotaWallUpgradePro              => Strings.Get("quotaWallUpgradePro");
    public static string QuotaWallUpgradeUltra            => Strings.Get("quotaWallUpgradeUltra");
    public static string QuotaWallLater                   => Strings.Get("quotaWallLater");

    // Account 用量卡
    public static string AccountPlanFree                  => Strings.Get("accountPlanFree");
    /// <summary>
    /// The plan labels are plain; AccountPlanUntil takes its date as a ready-made string.
    /// </summary>
    public static string AccountPlanTrial                 => Strings.Get("accountPlanTrial");
    public static string AccountPlanMonthly               => Strings.Get("accountPlanMonthly");
    public static string AccountPlanLifetime              => Strings.Get("accountPlanLifetime");
    public static string AccountPlanUntil(string date)    => Strings.Format("accountPlanUntil", new object[] { date });

    // Account 钱包「激活码」
    public static string AccountWalletTitle               => Strings.Get("accountWalletTitle");
    // 钱包独立页
    public static string WalletPageTitle                  => Strings.Get("walletPageTitle");
    /// <summary>
    /// WalletCurrentEntitlement is a fixed heading; the tier and remaining days come through
    /// WalletRemaining.
    /// </summary>
    public static string WalletCurrentEntitlement         => Strings.Get("walletCurrentEntitlement");
    /// <summary>
    /// The array mixes types: tier is a string at index 0 and days an int at index 1, for example
    /// {"Pro", 30}.
    /// </summary>
    public static string WalletRemaining(string tier, int days) => Strings.Format("walletRemaining", new object[] { tier, days });
    public static string WalletRedeemTitle                => Strings.Get("walletRedeemTitle");
    public static string WalletRedeemBlurb                => Strings.Get("walletRedeemBlurb");
    public static string WalletRedeemPlaceholder          => Strings.Get("walletRedeemPlaceholder");
    public static string WalletActivateBtn                => Strings.Get("walletActivateBtn");
    /// <summary>
    /// The card list texts (my cards, delete, delete confirmation) are plain properties.
    /// </summary>
    public static string WalletMyCards                    => Strings.Get("walletMyCards");
    public static string WalletDeleteCard                 => Strings.Get("walletDeleteCard");
    public static string WalletDeleteConfirmTitle         => Strings.Get("walletDeleteConfirmTitle");
    public static string WalletDeleteConfirmBody          => Strings.Get("walletDeleteConfirmBody");
    public static string AccountWalletEmpty               => Strings.Get("accountWalletEmpty");
    public static string AccountWalletActivated           => Strings.Get("accountWalletActivated");
    /// <summary>
    /// The pending and activated section headers are separate keys; which cards go under which
    /// header is decided by the caller.
    /// </summary>
    public static string AccountWalletPendingSection      => Strings.Get("accountWalletPendingSection");
    public static string AccountWalletActivatedSection    => Strings.Get("accountWalletActivatedSection");
    public static string AccountWalletUse                 => Strings.Get("accountWalletUse");
    public static string AccountWalletActivating          => Strings.Get("accountWalletActivating");
    /// <summary>
    /// tierLabel at index 0, n at index 1; the label is expected to be display text already,
    /// because L does not map tiers to names.
    /// </summary>
    public static string AccountWalletGrantOKTier(string tierLabel, int n) => Strings.Format("accountWalletGrantOKTier", new object[] { tierLabel, n });

    // Invite / referral
    public static string InviteTitle                 => Strings.Get("inviteTitle");
    /// <summary>
    /// The invite page texts run from the headline through the reward explanation, share actions,
    /// records and binding form; most are plain, and the parameterized ones follow below.
    /// </summary>
    public static string InviteEntrySubtitle         => Strings.Get("inviteEntrySubtitle");
    public static string InviteBrand                 => Strings.Get("inviteBrand");
    public static string InviteHeadline              => Strings.Get("inviteHeadline");
    public static string InviteHeadlineNote          => Strings.Get("inviteHeadlineNote");
    public static string InviteYouGet                => Strings.Get("inviteYouGet");
    public static string InviteYouGetHow             => Strings.Get("inviteYouGetHow");
    public static string InviteFriendGets            => Strings.Get("inviteFriendGets");
    public static string InviteFriendGetsHow         => Strings.Get("inviteFriendGetsHow");
    public static string InviteDaysUnit              => Strings.Get("inviteDaysUnit");
    public static string InvitePeopleUnit            => Strings.Get("invitePeopleUnit");
    public static string InviteCopyLink              => Strings.Get("inviteCopyLink");
    public static string InviteLinkCopied            => Strings.Get("inviteLinkCopied");
    public static string InviteShare                 => Strings.Get("inviteShare");
    public static string InviteShareSubject          => Strings.Get("inviteShareSubject");
    public static string InviteShareFallback         => Strings.Get("inviteShareFallback");
    /// <summary>
    /// code at index 0 and link at index 1; the link is inserted as given, with no escaping by L.
    /// </summary>
    public static string InviteShareText(string code, string link) => Strings.Format("inviteShareText", new object[] { code, link });
    public static string InviteMyCode                => Strings.Get("inviteMyCode");
    public static string InviteCopy                  => Strings.Get("inviteCopy");
    public static string InviteCodeCopied            => Strings.Get("inviteCodeCopied");
    /// <summary>
    /// InviteInvitedBy inserts the inviter's name, InviteInvitedByGranted the days granted, and
    /// InviteInvitedByVoid is the fixed text for a void binding.
    /// </summary>
    public static string InviteInvitedBy(string name) => Strings.Format("inviteInvitedBy", new object[] { name });
    public static string InviteInvitedByGranted(int days) => Strings.Format("inviteInvitedByGranted", new object[] { days });
    public static string InviteInvitedByVoid         => Strings.Get("inviteInvitedByVoid");
    public static string InviteMine                  => Strings.Get("inviteMine");
    public static string InviteRecords               => Strings.Get("inviteRecords");
    /// <summary>
    /// The four stat labels (invited, qualified, rewarded, registered) are plain headers; the
    /// numbers are shown by the caller.
    /// </summary>
    public static string InviteStatInvited           => Strings.Get("inviteStatInvited");
    public static string InviteStatQualified         => Strings.Get("inviteStatQualified");
    public static string InviteStatRewarded          => Strings.Get("inviteStatRewarded");
    public static string InviteStatRegistered        => Strings.Get("inviteStatRegistered");
    public static string InviteYearFull              => Strings.Get("inviteYearFull");
    /// <summary>
    /// Three ints in this order: filled at 0, per at 1, left at 2. L does not work out left from
    /// the other two, so the caller must pass a consistent set, for example {2, 5, 3}.
    /// </summary>
    public static string InviteProgress(int filled, int per, int left) =>
        Strings.Format("inviteProgress", new object[] { filled, per, left });
    public static string InviteHowTitle              => Strings.Get("inviteHowTitle");
    /// <summary>
    /// The how-it-works steps are paired title and description keys numbered 1 to 3.
    /// </summary>
    public static string InviteStep1Title            => Strings.Get("inviteStep1Title");
    public static string InviteStep1Desc             => Strings.Get("inviteStep1Desc");
    public static string InviteStep2Title            => Strings.Get("inviteStep2Title");
    public static string InviteStep2Desc             => Strings.Get("inviteStep2Desc");
    public static string InviteStep3Title            => Strings.Get("inviteStep3Title");
    public static string InviteStep3Desc             => Strings.Get("inviteStep3Desc");
    /// <summary>
    /// The bind form texts include a submitting state separate from the submit label, so the caller
    /// switches labels while a request is pending.
    /// </summary>
    public static string InviteBindTitle             => Strings.Get("inviteBindTitle");
    public static string InviteCodeNote              => Strings.Get("inviteCodeNote");
    public static string InviteBindPlaceholder       => Strings.Get("inviteBindPlaceholder");
    public static string InviteBindSubmit            => Strings.Get("inviteBindSubmit");
    public static string InviteBindSubmitting        => Strings.Get("inviteBindSubmitting");
    public static string InviteBindFootnote          => Strings.Get("inviteBindFootnote");
    public static string InviteFootnote              => Strings.Get("inviteFootnote");
    /// <summary>
    /// The login prompt, load failure and retry texts are plain.
    /// </summary>
    public static string InviteNeedLoginTitle        => Strings.Get("inviteNeedLoginTitle");
    public static string InviteEmailLogin            => Strings.Get("inviteEmailLogin");
    public static string InviteLoadFailed            => Strings.Get("inviteLoadFailed");
    public static string InviteRetry                 => Strings.Get("inviteRetry");
    /// <summary>
    /// filled at index 0 and remaining at index 1.
    /// </summary>
    public static string InviteRecordsSummary(int filled, int remaining) =>
        Strings.Format("inviteRecordsSummary", new object[] { filled, remaining });
    public static string InviteFriendsHeader         => Strings.Get("inviteFriendsHeader");
    public static string InviteRecordsEmpty          => Strings.Get("inviteRecordsEmpty");
    public static string InviteRecordsFootnote       => Strings.Get("inviteRecordsFootnote");
    /// <summary>
    /// The friend status labels (claimed, qualified, void) are plain; the status-specific sub-lines
    /// with dates follow.
    /// </summary>
    public static string InviteFriendClaimed         => Strings.Get("inviteFriendClaimed");
    public static string InviteFriendQualified       => Strings.Get("inviteFriendQualified");
    public static string InviteFriendVoid            => Strings.Get("inviteFriendVoid");
    /// <summary>
    /// Both reward sub-lines take a ready-made date string at index 0; they differ only in key.
    /// </summary>
    public static string InviteFriendRewardedClaimedSub(string date)  => Strings.Format("inviteFriendRewardedClaimedSub", new object[] { date });
    public static string InviteFriendRewardedPendingSub(string date)  => Strings.Format("inviteFriendRewardedPendingSub", new object[] { date });
    /// <summary>
    /// InviteFriendSameDevice and InviteFriendVoidOther are plain texts.
    /// </summary>
    public static string InviteFriendSameDevice      => Strings.Get("inviteFriendSameDevice");
    public static string InviteFriendVoidOther       => Strings.Get("inviteFriendVoidOther");
    /// <summary>
    /// date is a string at index 0 and left an int at index 1.
    /// </summary>
    public static string InviteFriendPendingSub(string date, int left) =>
        Strings.Format("inviteFriendPendingSub", new object[] { date, left });
    /// <summary>
    /// month goes to index 0 and day to index 1; 3 March and 14 reaches the template as {3, 14}, so
    /// the template alone decides the order in which they appear.
    /// </summary>
    public static string InviteDate(int month, int day) => Strings.Format("inviteDate", new object[] { month, day });
    public static string InviteLoginPlaceholder      => Strings.Get("inviteLoginPlaceholder");
    /// <summary>
    /// InviteLookupValid inserts the found name; InviteLookupInvalid and InviteLookupValidChip are
    /// fixed.
    /// </summary>
    public static string InviteLookupValid(string name) => Strings.Format("inviteLookupValid", new object[] { name });
    public static string InviteLookupInvalid         => Strings.Get("inviteLookupInvalid");
    public static string InviteLookupValidChip       => Strings.Get("inviteLookupValidChip");
    /// <summary>
    /// InviteFriendFallback is a plain text for a friend entry.
    /// </summary>
    public static string InviteFriendFallback        => Strings.Get("inviteFriendFallback");
    /// <summary>
    /// name at index 0 and days at index 1, for example {"Sam", 7}.
    /// </summary>
    public static string InviteBindOK(string name, int days) => Strings.Format("inviteBindOK", new object[] { name, days });
    public static string InviteBindVoid              => Strings.Get("inviteBindVoid");
    public static string InviteBindFailed            => Strings.Get("inviteBindFailed");
    public static string InviteRewardTitle           => Strings.Get("inviteRewardTitle");
    /// <summary>
    /// InviteRewardDays takes the number of days and InviteRewardBody the number of friends; both
    /// put their single int at index 0.
    /// </summary>
    public static string InviteRewardDays(int days)  => Strings.Format("inviteRewardDays", new object[] { days });
    public static string InviteRewardBody(int friends) => Strings.Format("inviteRewardBody", new object[] { friends });
    public static string InviteRewardMore            => Strings.Get("inviteRewardMore");
    public static string InviteRewardOK              => Strings.Get("inviteRewardOK");

    // Devices Tab（本机 / 在线 / 下线 / 命名 / 移除）
    public static string PrefsTabDevices             => Strings.Get("prefsTabDevices");
    public static string DevicesBlurb                => Strings.Get("devicesBlurb");
    public static string DevicesSignInTitle          => Strings.Get("devicesSignInTitle");
    public static string DevicesSignInBlurb          => Strings.Get("devicesSignInBlurb");
    public static string DevicesSignInBtn            => Strings.Get("devicesSignInBtn");
    /// <summary>
    /// The list state texts (loading, empty, load failed) are separate keys; the caller shows one
    /// per state.
    /// </summary>
    public static string DevicesSectionMine          => Strings.Get("devicesSectionMine");
    public static string DevicesLoading              => Strings.Get("devicesLoading");
    public static string DevicesEmpty                => Strings.Get("devicesEmpty");
    public static string DevicesLoadFailed           => Strings.Get("devicesLoadFailed");
    /// <summary>
    /// The this-device, online and offline labels are plain; the device name is shown separately.
    /// </summary>
    public static string DevicesThisOne              => Strings.Get("devicesThisOne");
    public static string DevicesOnline               => Strings.Get("devicesOnline");
    public static string DevicesOffline              => Strings.Get("devicesOffline");
    public static string DevicesRename               => Strings.Get("devicesRename");
    public static string DevicesRemove               => Strings.Get("devicesRemove");
    public static string DevicesRenameTitle          => Strings.Get("devicesRenameTitle");
    public static string DevicesRenameBlurb          => Strings.Get("devicesRenameBlurb");
    public static string DevicesRenamePlaceholder    => Strings.Get("devicesRenamePlaceholder");
    public static string DevicesRemoveConfirmTitle   => Strings.Get("devicesRemoveConfirmTitle");
    /// <summary>
    /// The name is inserted at index 0.
    /// </summary>
    public static string DevicesRemoveConfirmBody(string name)
        => Strings.Format("devicesRemoveConfirmBody", new object[] { name });
    /// <summary>
    /// DevicesRemoveSelfConfirmBody is a separate key for removing the current device, and
    /// DevicesRemoveSelfConfirmBodyWin further down is another one.
    /// </summary>
    public static string DevicesRemoveSelfConfirmBody(string name)
        => Strings.Format("devicesRemoveSelfConfirmBody", new object[] { name });
    /// <summary>
    /// These four labels and DevicesPlatformWindows further down are the targets of the
    /// DevicesPlatform switch at the end. That switch matches string ids exactly and is
    /// case-sensitive, so "macos" maps to DevicesPlatformMacos while "MacOS" is returned unchanged,
    /// and a null id falls through to the default arm and comes back as null.
    /// </summary>
    public static string DevicesPlatformHarmony           => Strings.Get("devicesPlatformHarmony");
    public static string DevicesPlatformMacos           => Strings.Get("devicesPlatformMacos");
    public static string DevicesPlatformAndroid           => Strings.Get("devicesPlatformAndroid");
    public static string DevicesPlatformIos           => Strings.Get("devicesPlatformIos");

    // ----- 拓展 · 跨设备剪贴板 / 短语 -----

    public static string CrossPasteTitle       => Strings.Get("crossPasteTitle");
    /// <summary>
    /// The cross-device paste and drop texts are title and blurb pairs; the paste blurb has a Win
    /// variant further down.
    /// </summary>
    public static string CrossPasteBlurb       => Strings.Get("crossPasteBlurb");
    public static string CrossDropTitle        => Strings.Get("crossDropTitle");
    public static string CrossDropBlurb        => Strings.Get("crossDropBlurb");

    // ----- 跨设备文件快传 -----

    public static string TransferSendTo       => Strings.Get("transferSendTo");
    public static string TransferNoDevice     => Strings.Get("transferNoDevice");
    public static string TransferDropHint     => Strings.Get("transferDropHint");
    public static string TransferChoose       => Strings.Get("transferChoose");
    public static string TransferSend         => Strings.Get("transferSend");
    public static string TransferDone         => Strings.Get("transferDone");
    public static string TransferRetry        => Strings.Get("transferRetry");
    public static string TransferWaiting      => Strings.Get("transferWaiting");
    public static string TransferSent         => Strings.Get("transferSent");
    public static string TransferTooLarge     => Strings.Get("transferTooLarge");
    /// <summary>
    /// The phone-app prompts are split by phone type (iPhone, Android, generic); the caller picks
    /// one by what it knows about the peer.
    /// </summary>
    public static string TransferOpenIPhoneApp => Strings.Get("transferOpenIPhoneApp");
    public static string TransferOpenAndroidApp => Strings.Get("transferOpenAndroidApp");
    public static string TransferOpenPhoneApp => Strings.Get("transferOpenPhoneApp");
    /// <summary>
    /// The route labels (finding, LAN, waiting for acceptance, reconnecting, relay) are plain
    /// states; the caller decides which route is active.
    /// </summary>
    public static string TransferRouteFinding => Strings.Get("transferRouteFinding");
    public static string TransferRouteLan     => Strings.Get("transferRouteLan");
    public static string TransferRouteWaitingAccept => Strings.Get("transferRouteWaitingAccept");
    public static string TransferRouteReconnecting => Strings.Get("transferRouteReconnecting");
    public static string TransferInterruptedRetry => Strings.Get("transferInterruptedRetry");
    public static string TransferDeclined     => Strings.Get("transferDeclined");
    public static string TransferPeerNoResponse => Strings.Get("transferPeerNoResponse");
    public static string TransferRouteRelay   => Strings.Get("transferRouteRelay");
    /// <summary>
    /// The _1 accessors read the bare key and the later ones add a suffix: TransferPeerNoSpace_1
    /// reads "transferPeerNoSpace", TransferPeerNoSpace_2 reads "transferPeerNoSpace_2". The same
    /// rule holds for LanPairSendTo, LanCrossAccountAsk, AudioHealth, RecoveryStage,
    /// DiagnosticsStage and DiagnosticsOutcome.
    /// </summary>
    public static string TransferPeerNoSpace_1   => Strings.Get("transferPeerNoSpace");
    /// <summary>
    /// free is typed object, so any value (a number or a formatted size string) is boxed into index
    /// 0, and turning it into text is left to Strings.Format.
    /// </summary>
    public static string TransferPeerNoSpace_2(object free) => Strings.Format("transferPeerNoSpace_2", new object[] { free });
    public static string TransferPeerTooOld   => Strings.Get("transferPeerTooOld");
    public static string TransferOtherDevice  => Strings.Get("transferOtherDevice");
    /// <summary>
    /// The LAN pairing texts split into a receive side (title, hint, footer), an entry side (title,
    /// hint, connect) and error states (bad input, not found, expired).
    /// </summary>
    public static string LanPairReceiveTitle  => Strings.Get("lanPairReceiveTitle");
    public static string LanPairReceiveHint   => Strings.Get("lanPairReceiveHint");
    public static string LanPairReceiveFooter => Strings.Get("lanPairReceiveFooter");
    public static string LanPairSendOther     => Strings.Get("lanPairSendOther");
    public static string LanPairEntryTitle    => Strings.Get("lanPairEntryTitle");
    public static string LanPairEntryHint     => Strings.Get("lanPairEntryHint");
    public static string LanPairConnect       => Strings.Get("lanPairConnect");
    public static string LanPairFinding       => Strings.Get("lanPairFinding");
    public static string LanPairBadInput      => Strings.Get("lanPairBadInput");
    public static string LanPairNotFound      => Strings.Get("lanPairNotFound");
    public static string LanPairExpired       => Strings.Get("lanPairExpired");
    /// <summary>
    /// LanPairSendTo_1 reads "lanPairSendTo", and _2 and _3 read suffixed keys; none takes a value,
    /// so the device name is shown outside these texts.
    /// </summary>
    public static string LanPairSendTo_1      => Strings.Get("lanPairSendTo");
    public static string LanPairSendTo_2      => Strings.Get("lanPairSendTo_2");
    public static string LanPairSendTo_3      => Strings.Get("lanPairSendTo_3");
    public static string LanPairBack          => Strings.Get("lanPairBack");
    /// <summary>
    /// file at index 0 and device at index 1.
    /// </summary>
    public static string LanReceiving(string file, string device) => Strings.Format("lanReceiving", new object[] { file, device });
    public static string LanSaved(string file) => Strings.Format("lanSaved", new object[] { file });
    public static string LanInterrupted       => Strings.Get("lanInterrupted");
    /// <summary>
    /// The waiting count goes to index 0.
    /// </summary>
    public static string LanReceiveWaiting(int n) => Strings.Format("lanReceiveWaiting", new object[] { n });
    /// <summary>
    /// The _1 form sends device, file and size at indices 0 to 2. The _2 form puts account first,
    /// so device moves to index 1, file to 2 and size to 3. Templates for the two keys have to use
    /// those different indices.
    /// </summary>
    public static string LanCrossAccountAsk_1(string device, string file, string size) => Strings.Format("lanCrossAccountAsk", new object[] { device, file, size });
    public static string LanCrossAccountAsk_2(string account, string device, string file, string size) => Strings.Format("lanCrossAccountAsk_2", new object[] { account, device, file, size });
    /// <summary>
    /// The batch hint and accept or decline buttons are plain.
    /// </summary>
    public static string LanBatchHint         => Strings.Get("lanBatchHint");
    public static string LanAccept            => Strings.Get("lanAccept");
    public static string LanDecline           => Strings.Get("lanDecline");

    /// <summary>
    /// TransferReceivedTitle inserts the sending device's name; the open, show and close buttons
    /// below are plain.
    /// </summary>
    public static string TransferReceivedTitle(string device) => Strings.Format("transferReceivedTitle", new object[] { device });
    public static string TransferOpen               => Strings.Get("transferOpen");
    public static string TransferShowInFinder       => Strings.Get("transferShowInFinder");
    public static string TransferClose              => Strings.Get("transferClose");
    /// <summary>
    /// total goes to index 0 and also yields the named value totalMinus1, which is total - 1; with
    /// 5 files the template gets 5 by position and 4 under totalMinus1. The subtraction happens
    /// here, not in the caller.
    /// </summary>
    public static string TransferMoreFiles(int total) =>
        Strings.Format("transferMoreFiles", new object[] { total },
            new (string, object)[] { ("totalMinus1", total - 1) });

    /// <summary>
    /// The transfer history texts cover clearing (with confirm, note, cancel and OK), per-item
    /// states and date headers.
    /// </summary>
    public static string TransferHistoryTitle       => Strings.Get("transferHistoryTitle");
    public static string TransferHistoryClear       => Strings.Get("transferHistoryClear");
    public static string TransferHistoryClearConfirm => Strings.Get("transferHistoryClearConfirm");
    public static string TransferHistoryClearNote   => Strings.Get("transferHistoryClearNote");
    public static string TransferHistoryCancel      => Strings.Get("transferHistoryCancel");
    public static string TransferHistoryOK          => Strings.Get("transferHistoryOK");
    public static string TransferHistoryDelete      => Strings.Get("transferHistoryDelete");
    public static string TransferHistoryEmpty       => Strings.Get("transferHistoryEmpty");
    public static string TransferHistoryFooter      => Strings.Get("transferHistoryFooter");
    /// <summary>
    /// The item states (missing, saved, failed, canceled) are plain labels.
    /// </summary>
    public static string TransferHistoryMissing     => Strings.Get("transferHistoryMissing");
    public static string TransferHistorySaved       => Strings.Get("transferHistorySaved");
    public static string TransferHistoryFailed      => Strings.Get("transferHistoryFailed");
    public static string TransferHistoryCanceled    => Strings.Get("transferHistoryCanceled");
    /// <summary>
    /// Today and yesterday are fixed headers; other days go through TransferHistoryDate.
    /// </summary>
    public static string TransferHistoryToday       => Strings.Get("transferHistoryToday");
    public static string TransferHistoryYesterday   => Strings.Get("transferHistoryYesterday");
    /// <summary>
    /// Same shape as InviteDate, month at index 0 and day at index 1, but under its own key, so the
    /// two date forms can differ.
    /// </summary>
    public static string TransferHistoryDate(int month, int day) => Strings.Format("transferHistoryDate", new object[] { month, day });
    /// <summary>
    /// TransferHistoryTo and TransferHistoryFrom each insert a device name at index 0 and differ
    /// only in key.
    /// </summary>
    public static string TransferHistoryTo(string device) => Strings.Format("transferHistoryTo", new object[] { device });
    public static string TransferHistoryFrom(string device) => Strings.Format("transferHistoryFrom", new object[] { device });
    /// <summary>
    /// The phrase sync title and blurb are plain; the blurb has a Win variant further down.
    /// </summary>
    public static string PhraseSyncTitle       => Strings.Get("phraseSyncTitle");
    public static string PhraseSyncBlurb        => Strings.Get("phraseSyncBlurb");

    /// <summary>
    /// The clipboard panel has two tabs (history, phrases), each with its own empty-state title and
    /// body.
    /// </summary>
    public static string ClipTabHistory        => Strings.Get("clipTabHistory");
    public static string ClipTabPhrases        => Strings.Get("clipTabPhrases");
    public static string ClipSubhead           => Strings.Get("clipSubhead");
    public static string ClipClear             => Strings.Get("clipClear");
    public static string ClipClearConfirmTitle => Strings.Get("clipClearConfirmTitle");
    public static string ClipClearConfirmBody  => Strings.Get("clipClearConfirmBody");
    public static string ClipSaveAsPhrase      => Strings.Get("clipSaveAsPhrase");
    public static string ClipDelete            => Strings.Get("clipDelete");
    public static string ClipEdit              => Strings.Get("clipEdit");
    /// <summary>
    /// ClipCopiedToast and ClipSavedToast are fixed toasts; ClipCopiedToastWin further down is a
    /// separate key.
    /// </summary>
    public static string ClipCopiedToast       => Strings.Get("clipCopiedToast");
    public static string ClipSavedToast        => Strings.Get("clipSavedToast");
    public static string ClipPhraseExists      => Strings.Get("clipPhraseExists");
    /// <summary>
    /// ClipPhraseFull and ClipPhraseLimitHint take the limit from the caller at index 0; L stores
    /// no phrase limit.
    /// </summary>
    public static string ClipPhraseFull(int n) => Strings.Format("clipPhraseFull", new object[] { n });
    /// <summary>
    /// ClipJustNow is the fixed text for very recent items; longer spans use the ClipRel...Win or
    /// PrefsRelative... methods below.
    /// </summary>
    public static string ClipJustNow           => Strings.Get("clipJustNow");
    public static string ClipFromOtherDevice   => Strings.Get("clipFromOtherDevice");
    /// <summary>
    /// ClipFromDevice inserts a device name, while ClipFromOtherDevice is the fixed text to use
    /// when no name is at hand.
    /// </summary>
    public static string ClipFromDevice(string name) => Strings.Format("clipFromDevice", new object[] { name });
    public static string ClipHistoryEmptyTitle => Strings.Get("clipHistoryEmptyTitle");
    public static string ClipHistoryEmptyBody  => Strings.Get("clipHistoryEmptyBody");
    /// <summary>
    /// ClipHistoryFootnote puts n at index 0; its Win variant does the same under a different key.
    /// </summary>
    public static string ClipHistoryFootnote(int n) => Strings.Format("clipHistoryFootnote", new object[] { n });
    public static string ClipPhrasesEmptyTitle => Strings.Get("clipPhrasesEmptyTitle");
    public static string ClipPhrasesEmptyBody  => Strings.Get("clipPhrasesEmptyBody");
    public static string ClipPhraseAdd         => Strings.Get("clipPhraseAdd");
    public static string ClipPhraseAddTitle    => Strings.Get("clipPhraseAddTitle");
    public static string ClipPhraseEditTitle   => Strings.Get("clipPhraseEditTitle");
    public static string ClipPhraseLimitHint(int n) => Strings.Format("clipPhraseLimitHint", new object[] { n });
    /// <summary>
    /// The three phrase sync states are plain labels; ClipPhraseSyncOffWin further down is a
    /// separate key.
    /// </summary>
    public static string ClipPhraseSyncOn      => Strings.Get("clipPhraseSyncOn");
    public static string ClipPhraseSyncOff     => Strings.Get("clipPhraseSyncOff");
    public static string ClipPhraseSyncOpen    => Strings.Get("clipPhraseSyncOpen");

    // ----- Errors -----

    public static string ErrAuthFailed(string provider) => Strings.Format("errAuthFailed", new object[] { provider });
    public static string ErrRateLimited(string provider) => Strings.Format("errRateLimited", new object[] { provider });
    /// <summary>
    /// provider at index 0 and the status code at index 1, for example {"Cloud", 503}.
    /// </summary>
    public static string ErrServer(string provider, int code) => Strings.Format("errServer", new object[] { provider, code });
    /// <summary>
    /// ErrOffline, ErrTimeout and ErrCannotReach are fixed and carry no provider name.
    /// </summary>
    public static string ErrOffline            => Strings.Get("errOffline");
    public static string ErrTimeout            => Strings.Get("errTimeout");
    public static string ErrCannotReach        => Strings.Get("errCannotReach");
    /// <summary>
    /// The target app's name is inserted at index 0; an empty name is passed through as an empty
    /// string.
    /// </summary>
    public static string ErrInjectionFailed(string appName) => Strings.Format("errInjectionFailed", new object[] { appName });

    // ----- Dictation settings -----

    public static string SettingsShortcutsTitle         => Strings.Get("settingsShortcutsTitle");

    /// <summary>
    /// The shortcut settings come as title and blurb pairs for dictation and translate; the toggles
    /// that follow use the same title and blurb pattern.
    /// </summary>
    public static string SettingsShortcutDictation        => Strings.Get("settingsShortcutDictation");
    public static string SettingsShortcutDictationBlurb   => Strings.Get("settingsShortcutDictationBlurb");
    public static string SettingsShortcutTranslate        => Strings.Get("settingsShortcutTranslate");
    public static string SettingsShortcutTranslateBlurb   => Strings.Get("settingsShortcutTranslateBlurb");
    /// <summary>
    /// Each toggle (hold to talk, strip modal, experimental, background context, mic denoise, stage
    /// timings) has a separate title and blurb key.
    /// </summary>
    public static string SettingsHoldToTalkTitle         => Strings.Get("settingsHoldToTalkTitle");
    public static string SettingsHoldToTalkBlurb            => Strings.Get("settingsHoldToTalkBlurb");
    public static string SettingsStripModalTitle         => Strings.Get("settingsStripModalTitle");
    public static string SettingsStripModalBlurb            => Strings.Get("settingsStripModalBlurb");
    public static string SettingsExperimentalTitle        => Strings.Get("settingsExperimentalTitle");
    public static string SettingsExperimentalBlurb           => Strings.Get("settingsExperimentalBlurb");
    public static string SettingsBgContextTitle          => Strings.Get("settingsBgContextTitle");
    public static string SettingsBgContextBlurb             => Strings.Get("settingsBgContextBlurb");
    public static string SettingsMicDenoiseTitle         => Strings.Get("settingsMicDenoiseTitle");
    public static string SettingsMicDenoiseBlurb            => Strings.Get("settingsMicDenoiseBlurb");
    public static string SettingsStageTimingsTitle       => Strings.Get("settingsStageTimingsTitle");
    public static string SettingsStageTimingsBlurb          => Strings.Get("settingsStageTimingsBlurb");

    /// <summary>
    /// The language section reads separate keys for the UI language, the translate target and the
    /// language variant, each with a blurb.
    /// </summary>
    public static string SettingsLanguageTitle            => Strings.Get("settingsLanguageTitle");
    public static string SettingsUILang                   => Strings.Get("settingsUILang");
    public static string SettingsUILangBlurb              => Strings.Get("settingsUILangBlurb");
    public static string SettingsTranslateTarget          => Strings.Get("settingsTranslateTarget");
    public static string SettingsTranslateTargetBlurb     => Strings.Get("settingsTranslateTargetBlurb");
    public static string SettingsLanguageVariant          => Strings.Get("settingsLanguageVariant");
    public static string SettingsLanguageVariantBlurb     => Strings.Get("settingsLanguageVariantBlurb");
    public static string SettingsPickVariant              => Strings.Get("settingsPickVariant");
    /// <summary>
    /// The language names are plain properties; nothing here maps a language code to them, unlike
    /// DevicesPlatform for platform ids.
    /// </summary>
    public static string LangEnglish                      => Strings.Get("langEnglish");
    public static string LangSimplifiedChinese            => Strings.Get("langSimplifiedChinese");
    public static string LangTraditionalChinese           => Strings.Get("langTraditionalChinese");
    public static string LangJapanese                     => Strings.Get("langJapanese");
    public static string LangKorean                       => Strings.Get("langKorean");
    public static string LangSpanish                      => Strings.Get("langSpanish");
    public static string LangFrench                       => Strings.Get("langFrench");
    public static string LangGerman                       => Strings.Get("langGerman");

    // ----- Preferences / 个性化 -----

    public static string PersonalizationPrivacyTitle      => Strings.Get("personalizationPrivacyTitle");
    public static string PersonalizationPrivacyBody       => Strings.Get("personalizationPrivacyBody");
    public static string PersonalizationMore              => Strings.Get("personalizationMore");
    public static string PersonalizationLess              => Strings.Get("personalizationLess");
    public static string PersonalizationPrivacyBody2      => Strings.Get("personalizationPrivacyBody2");
    public static string PersonalizationPrivacyBody3      => Strings.Get("personalizationPrivacyBody3");
    public static string PersonalizationOverall           => Strings.Get("personalizationOverall");
    public static string PersonalizationInsufficient      => Strings.Get("personalizationInsufficient");
    /// <summary>
    /// The dictionary cloud sync title, blurb and need-login text sit in the personalization block.
    /// </summary>
    public static string DictCloudSyncTitle               => Strings.Get("dictCloudSyncTitle");
    public static string DictCloudSyncBlurb               => Strings.Get("dictCloudSyncBlurb");
    public static string DictCloudSyncNeedLogin           => Strings.Get("dictCloudSyncNeedLogin");
    /// <summary>
    /// The auto-accept choice is shown through PersonalizationAutoAcceptOption at the end. Index 0
    /// maps to the never label, 1 to the immediately label, and any other int, negatives included,
    /// goes to PersonalizationAutoAcceptAfter; for example n = 3 gives
    /// PersonalizationAutoAcceptAfter(3).
    /// </summary>
    public static string PersonalizationAutoAcceptTitle   => Strings.Get("personalizationAutoAcceptTitle");
    public static string PersonalizationAutoAcceptBlurb   => Strings.Get("personalizationAutoAcceptBlurb");
    public static string PersonalizationAutoAcceptNever   => Strings.Get("personalizationAutoAcceptNever");
    public static string PersonalizationAutoAcceptImmediately   => Strings.Get("personalizationAutoAcceptImmediately");
    /// <summary>
    /// The count goes to index 0; the option helper at the end passes its own index here, so the
    /// value shown equals the option index.
    /// </summary>
    public static string PersonalizationAutoAcceptAfter(int n) => Strings.Format("personalizationAutoAcceptAfter", new object[] { n });
    /// <summary>
    /// The app tone texts include a reveal action, a last-target prefix and a copy-bundle-id
    /// action; the prefix text is joined with the target by the caller.
    /// </summary>
    public static string PersonalizationAppTonesTitle     => Strings.Get("personalizationAppTonesTitle");
    public static string PersonalizationAppTonesBlurb     => Strings.Get("personalizationAppTonesBlurb");
    public static string PersonalizationAppTonesReveal    => Strings.Get("personalizationAppTonesReveal");
    public static string PersonalizationAppTonesLastTargetPrefix => Strings.Get("personalizationAppTonesLastTargetPrefix");
    public static string PersonalizationAppTonesCopyBundleID => Strings.Get("personalizationAppTonesCopyBundleID");
    /// <summary>
    /// The recent auto-accept list has a title, blurb and undo label.
    /// </summary>
    public static string PersonalizationAutoAcceptRecentTitle => Strings.Get("personalizationAutoAcceptRecentTitle");
    public static string PersonalizationAutoAcceptRecentBlurb => Strings.Get("personalizationAutoAcceptRecentBlurb");
    public static string PersonalizationAutoAcceptUndo    => Strings.Get("personalizationAutoAcceptUndo");

    // ----- About tab -----

    public static string AboutVersionLabel                => Strings.Get("aboutVersionLabel");
    public static string AboutDeviceCodeLabel             => Strings.Get("aboutDeviceCodeLabel");
    public static string AboutDeviceCodeCopied            => Strings.Get("aboutDeviceCodeCopied");
    public static string AboutDeviceCodeHint              => Strings.Get("aboutDeviceCodeHint");
    /// <summary>
    /// TrialDeviceUsed, TrialAccountUsed and TrialDeviceUsedHint are fixed texts for a trial that
    /// has already been used.
    /// </summary>
    public static string TrialDeviceUsed                  => Strings.Get("trialDeviceUsed");
    public static string TrialAccountUsed                 => Strings.Get("trialAccountUsed");
    public static string TrialDeviceUsedHint              => Strings.Get("trialDeviceUsedHint");
    public static string AboutPrivacyPolicy               => Strings.Get("aboutPrivacyPolicy");
    public static string AboutTerms                       => Strings.Get("aboutTerms");
    /// <summary>
    /// Same pattern as HomeFooterVersion: appVersion at index 0 and under the name appVersion.
    /// </summary>
    public static string AboutVersion(string appVersion)  =>
        Strings.Format("aboutVersion", new object[] { appVersion },
            new (string, object)[] { ("appVersion", appVersion) });
    public static string AboutWhatsNew                    => Strings.Get("aboutWhatsNew");
    /// <summary>
    /// WhatsNewTitle and WhatsNewViewAll are plain; WhatsNewLearnMore is declared further down.
    /// </summary>
    public static string WhatsNewTitle                    => Strings.Get("whatsNewTitle");
    public static string WhatsNewViewAll                  => Strings.Get("whatsNewViewAll");
    public static string AboutTagline                     => Strings.Get("aboutTagline");

    // ----- Overlay HUD -----

    public static string StatusReady                       => Strings.Get("statusReady");
    public static string StatusListening                   => Strings.Get("statusListening");
    public static string StatusTranscribing                => Strings.Get("statusTranscribing");
    public static string StatusHeard                       => Strings.Get("statusHeard");
    public static string StatusCleaning                    => Strings.Get("statusCleaning");
    public static string StatusTooShort                    => Strings.Get("statusTooShort");
    public static string StatusInjectionUnverified         => Strings.Get("statusInjectionUnverified");
    /// <summary>
    /// The inserted character count goes to index 0.
    /// </summary>
    public static string StatusInserted(int chars)         => Strings.Format("statusInserted", new object[] { chars });
    /// <summary>
    /// The error message is inserted verbatim at index 0.
    /// </summary>
    public static string StatusError(string msg)           => Strings.Format("statusError", new object[] { msg });
    /// <summary>
    /// The HUD texts for thinking, cancelled, preempted and cancelled-with-undo are plain.
    /// </summary>
    public static string HudThinking                       => Strings.Get("hudThinking");
    public static string HudCancelled                      => Strings.Get("hudCancelled");
    public static string DevicePreempted            => Strings.Get("devicePreempted");
    public static string HudCancelledUndo                  => Strings.Get("hudCancelledUndo");

    // ----- Overlay copy-only / unverified copy-fallback banner -----

    public static string CopyUnverifiedTitle               => Strings.Get("copyUnverifiedTitle");
    public static string CopyUnverifiedHint                => Strings.Get("copyUnverifiedHint");

    // ----- History storage-failure inline banner -----

    public static string HistoryStorageWarning             => Strings.Get("historyStorageWarning");

    // ----- Last transcript rung banner -----

    public static string CopyLastTitle                     => Strings.Get("copyLastTitle");
    /// <summary>
    /// CopyLastTitle, CopyLastHint and CopyLastButton read their own keys, separate from
    /// MenuCopyLastTranscript in the menu.
    /// </summary>
    public static string CopyLastHint                      => Strings.Get("copyLastHint");
    public static string CopyLastButton                    => Strings.Get("copyLastButton");

    // ----- Onboarding hotkey ack -----

    public static string HotkeyHintPrefix                  => Strings.Get("hotkeyHintPrefix");
    public static string HotkeyHintSuffix                  => Strings.Get("hotkeyHintSuffix");
    public static string HotkeyHintAck                     => Strings.Get("hotkeyHintAck");
    /// <summary>
    /// StatusReadyHold and StatusReadyTap both take the hotkey text at index 0; the caller picks
    /// the form that matches the trigger mode.
    /// </summary>
    public static string StatusReadyHold(string hotkey)    => Strings.Format("statusReadyHold", new object[] { hotkey });
    public static string StatusReadyTap(string hotkey)     => Strings.Format("statusReadyTap", new object[] { hotkey });

    // ----- Triggers (main menu bar / recorder) -----

    public static string HotkeyRightOption                 => Strings.Get("hotkeyRightOption");
    public static string HotkeyFn                          => Strings.Get("hotkeyFn");
    public static string HotkeyRightCommand                => Strings.Get("hotkeyRightCommand");
    public static string ModKeyLeftCommand                 => Strings.Get("modKeyLeftCommand");
    public static string ModKeyRightCommand                => Strings.Get("modKeyRightCommand");
    public static string ModKeyLeftShift                   => Strings.Get("modKeyLeftShift");
    public static string ModKeyRightShift                  => Strings.Get("modKeyRightShift");
    public static string ModKeyLeftOption                  => Strings.Get("modKeyLeftOption");
    public static string ModKeyRightOption                 => Strings.Get("modKeyRightOption");
    public static string ModKeyLeftControl                 => Strings.Get("modKeyLeftControl");
    public static string ModKeyRightControl                => Strings.Get("modKeyRightControl");
    public static string ModKeyFn                          => Strings.Get("modKeyFn");
    public static string ModKeyCapsLock                    => Strings.Get("modKeyCapsLock");
    /// <summary>
    /// The recorder texts cover current value, record and clear actions, trigger modes (hold,
    /// toggle), conflict and the AX requirement.
    /// </summary>
    public static string RecorderTitle                     => Strings.Get("recorderTitle");
    public static string RecorderCurrent                   => Strings.Get("recorderCurrent");
    public static string RecorderClickToRecord             => Strings.Get("recorderClickToRecord");
    public static string RecorderListening                 => Strings.Get("recorderListening");
    public static string RecorderCancel                    => Strings.Get("recorderCancel");
    public static string RecorderTriggerHold               => Strings.Get("recorderTriggerHold");
    public static string RecorderTriggerToggle             => Strings.Get("recorderTriggerToggle");
    public static string RecorderTriggerHint               => Strings.Get("recorderTriggerHint");
    public static string RecorderUnset                     => Strings.Get("recorderUnset");
    public static string RecorderRecord                    => Strings.Get("recorderRecord");
    public static string RecorderRecording                 => Strings.Get("recorderRecording");
    public static string RecorderClear                     => Strings.Get("recorderClear");
    public static string RecorderConflict                  => Strings.Get("recorderConflict");
    public static string RecorderNeedsAX                   => Strings.Get("recorderNeedsAX");

    // ----- Onboarding -----

    public static string OnbWindowTitle                    => Strings.Get("onbWindowTitle");
    public static string OnbSkip                           => Strings.Get("onbSkip");
    public static string OnbBack                           => Strings.Get("onbBack");
    public static string OnbNext                           => Strings.Get("onbNext");
    public static string OnbFinish                         => Strings.Get("onbFinish");
    public static string OnbMicTitle                       => Strings.Get("onbMicTitle");
    public static string OnbMicBlurb                       => Strings.Get("onbMicBlurb");
    public static string OnbMicAllow                       => Strings.Get("onbMicAllow");
    public static string OnbMicGranted                     => Strings.Get("onbMicGranted");
    /// <summary>
    /// The mic states granted, denied and not yet are separate keys; the AX step has granted and
    /// not yet but no denied text.
    /// </summary>
    public static string OnbMicDenied                      => Strings.Get("onbMicDenied");
    public static string OnbMicNotYet                      => Strings.Get("onbMicNotYet");
    public static string OnbAxTitle                        => Strings.Get("onbAxTitle");
    public static string OnbAxBlurb                        => Strings.Get("onbAxBlurb");
    public static string OnbAxOpen                         => Strings.Get("onbAxOpen");
    public static string OnbAxGranted                      => Strings.Get("onbAxGranted");
    public static string OnbAxNotYet                       => Strings.Get("onbAxNotYet");
    public static string OnbHotkeyTitle                    => Strings.Get("onbHotkeyTitle");
    public static string OnbHotkeyBlurb                    => Strings.Get("onbHotkeyBlurb");
    public static string OnbHotkeyPickerLabel              => Strings.Get("onbHotkeyPickerLabel");
    // Onboarding steps
    public static string OnbStepRegister                   => Strings.Get("onbStepRegister");
    public static string OnbStepSettings                   => Strings.Get("onbStepSettings");
    public static string OnbStepHotkey                     => Strings.Get("onbStepHotkey");
    public static string OnbStepTry                        => Strings.Get("onbStepTry");
    public static string OnbContinue                       => Strings.Get("onbContinue");
    public static string OnbBackArrow                      => Strings.Get("onbBackArrow");
    public static string OnbPermHeading                    => Strings.Get("onbPermHeading");
    public static string OnbPermMicPill                    => Strings.Get("onbPermMicPill");
    public static string OnbPermAxPill                     => Strings.Get("onbPermAxPill");
    // Onboarding privacy cards
    public static string OnbPrivacyTitle1                  => Strings.Get("onbPrivacyTitle1");
    public static string OnbPrivacyBody1                   => Strings.Get("onbPrivacyBody1");
    public static string OnbPrivacyTitle2                  => Strings.Get("onbPrivacyTitle2");
    public static string OnbPrivacyBody2                   => Strings.Get("onbPrivacyBody2");
    public static string OnbPrivacyTitle3                  => Strings.Get("onbPrivacyTitle3");
    public static string OnbPrivacyBody3                   => Strings.Get("onbPrivacyBody3");
    // Onboarding hotkey step
    public static string OnbHotkeyHeading                  => Strings.Get("onbHotkeyHeading");
    /// <summary>
    /// The recommended hotkey's display name is inserted at index 0.
    /// </summary>
    public static string OnbHotkeyRecommend(string name)   => Strings.Format("onbHotkeyRecommend", new object[] { name });
    public static string OnbHotkeyChange                   => Strings.Get("onbHotkeyChange");
    public static string OnbHotkeyRecording                => Strings.Get("onbHotkeyRecording");
    public static string OnbHotkeyTestQuestion             => Strings.Get("onbHotkeyTestQuestion");
    public static string OnbHotkeyYes                      => Strings.Get("onbHotkeyYes");
    // Onboarding sign-up step
    public static string OnbSignUpHeading                  => Strings.Get("onbSignUpHeading");
    public static string OnbSignUpBlurb                    => Strings.Get("onbSignUpBlurb");
    public static string OnbSignUpEmailLabel               => Strings.Get("onbSignUpEmailLabel");
    public static string OnbSignUpCodeLabel                => Strings.Get("onbSignUpCodeLabel");
    public static string OnbSignUpSendCode                 => Strings.Get("onbSignUpSendCode");
    public static string OnbSignUpResend                   => Strings.Get("onbSignUpResend");
    /// <summary>
    /// s is an int count of seconds at index 0, whereas OnbSignUpCodeValidFor takes a ready-made
    /// mmss string, so each timer is formatted differently.
    /// </summary>
    public static string OnbSignUpResendIn(int s)          => Strings.Format("onbSignUpResendIn", new object[] { s });
    public static string OnbSignUpCodeValidFor(string mmss) => Strings.Format("onbSignUpCodeValidFor", new object[] { mmss });
    public static string OnbSignUpCodeExpired              => Strings.Get("onbSignUpCodeExpired");
    public static string OnbSignUpVerify                   => Strings.Get("onbSignUpVerify");
    public static string OnbSignUpDone                     => Strings.Get("onbSignUpDone");
    public static string OnbSignUpRequired                 => Strings.Get("onbSignUpRequired");
    /// <summary>
    /// The hook texts (eyebrow, number, unit) are three separate keys, so even the number shown is
    /// a translated string rather than a value passed in.
    /// </summary>
    public static string OnbSignUpHookEyebrow              => Strings.Get("onbSignUpHookEyebrow");
    public static string OnbSignUpHookNumber               => Strings.Get("onbSignUpHookNumber");
    public static string OnbSignUpHookUnit                 => Strings.Get("onbSignUpHookUnit");
    public static string OnbSignUpCrossPlatform            => Strings.Get("onbSignUpCrossPlatform");
    /// <summary>
    /// The platform names here (Mac, iOS, Android, Harmony, Windows) read onboarding keys distinct
    /// from the DevicesPlatform... labels.
    /// </summary>
    public static string OnbSignUpPlatMac                  => Strings.Get("onbSignUpPlatMac");
    public static string OnbSignUpPlatIOS                  => Strings.Get("onbSignUpPlatIOS");
    public static string OnbSignUpPlatAndroid              => Strings.Get("onbSignUpPlatAndroid");
    public static string OnbSignUpPlatHarmony              => Strings.Get("onbSignUpPlatHarmony");
    public static string OnbSignUpPlatWindows              => Strings.Get("onbSignUpPlatWindows");
    public static string OnbReadyHeading                   => Strings.Get("onbReadyHeading");
    public static string OnbReadyBlurb                     => Strings.Get("onbReadyBlurb");

    // ----- Models / ASR -----

    public static string ModelsTitle           => Strings.Get("modelsTitle");
    public static string ModelsBlurb           => Strings.Get("modelsBlurb");
    public static string ModelsUseChinaMirror  => Strings.Get("modelsUseChinaMirror");
    public static string ModelsChinaMirrorHelp => Strings.Get("modelsChinaMirrorHelp");
    /// <summary>
    /// ModelsTestOK puts the round-trip milliseconds at index 0; the other test results are fixed
    /// texts except ModelsTestServerError.
    /// </summary>
    public static string ModelsTestOK(int ms)  => Strings.Format("modelsTestOK", new object[] { ms });
    public static string ModelsTestAuthFailed  => Strings.Get("modelsTestAuthFailed");
    public static string ModelsTestRateLimited => Strings.Get("modelsTestRateLimited");
    /// <summary>
    /// The status code goes to index 0.
    /// </summary>
    public static string ModelsTestServerError(int code) => Strings.Format("modelsTestServerError", new object[] { code });
    public static string ModelsTestOffline     => Strings.Get("modelsTestOffline");
    public static string ModelsTestTimeout     => Strings.Get("modelsTestTimeout");
    public static string ModelsTestUnreachable => Strings.Get("modelsTestUnreachable");
    public static string ModelsTestNetwork     => Strings.Get("modelsTestNetwork");
    public static string ModelsTestUnknown     => Strings.Get("modelsTestUnknown");
    /// <summary>
    /// The per-model action labels (selected, use, installed, reveal, uninstall, cancel, retry,
    /// download, corrupt) are plain; the caller shows the one that fits each model's state.
    /// </summary>
    public static string ModelsSelected        => Strings.Get("modelsSelected");
    public static string ModelsUse             => Strings.Get("modelsUse");
    public static string ModelsInstalled       => Strings.Get("modelsInstalled");
    public static string ModelsReveal          => Strings.Get("modelsReveal");
    public static string ModelsUninstall       => Strings.Get("modelsUninstall");
    public static string ModelsCancel          => Strings.Get("modelsCancel");
    public static string ModelsRetry           => Strings.Get("modelsRetry");
    public static string ModelsDownload        => Strings.Get("modelsDownload");
    public static string ModelsCorrupt         => Strings.Get("modelsCorrupt");
    /// <summary>
    /// The model name is inserted at index 0; AsrRelay and CloudProviderName are fixed names for
    /// the other providers.
    /// </summary>
    public static string LocalProviderName(string modelName) => Strings.Format("localProviderName", new object[] { modelName });
    public static string AsrRelay              => Strings.Get("asrRelay");
    public static string CloudProviderName     => Strings.Get("cloudProviderName");

    // ----- Menu / general settings / dictionary editor -----

    public static string MenuSettings                     => Strings.Get("menuSettings");
    public static string MenuSetupGuide                   => Strings.Get("menuSetupGuide");
    public static string MenuEnabled                      => Strings.Get("menuEnabled");
    public static string MenuDisabled                     => Strings.Get("menuDisabled");
    public static string SettingsHotkeyTitle              => Strings.Get("settingsHotkeyTitle");
    public static string SettingsHotkeyHint               => Strings.Get("settingsHotkeyHint");
    public static string SettingsConflictFn               => Strings.Get("settingsConflictFn");
    public static string SettingsConflictNone             => Strings.Get("settingsConflictNone");
    /// <summary>
    /// The audio save setting has a title, a blurb, a count and a reveal action.
    /// </summary>
    public static string SettingsAudioSaveTitle           => Strings.Get("settingsAudioSaveTitle");
    public static string SettingsAudioSaveBlurb           => Strings.Get("settingsAudioSaveBlurb");
    /// <summary>
    /// The saved recording count goes to index 0.
    /// </summary>
    public static string SettingsAudioSaveCount(int n)    => Strings.Format("settingsAudioSaveCount", new object[] { n });
    public static string SettingsAudioSaveReveal          => Strings.Get("settingsAudioSaveReveal");
    public static string SettingsAudioSectionTitle        => Strings.Get("settingsAudioSectionTitle");
    public static string SettingsMicPickerTitle           => Strings.Get("settingsMicPickerTitle");
    public static string SettingsMicPickerBlurb           => Strings.Get("settingsMicPickerBlurb");
    /// <summary>
    /// SettingsMicAuto is the fixed label for automatic microphone choice; named devices are not
    /// localized here.
    /// </summary>
    public static string SettingsMicAuto                  => Strings.Get("settingsMicAuto");
    public static string SettingsSoundsTitle              => Strings.Get("settingsSoundsTitle");
    public static string SettingsSoundsBlurb              => Strings.Get("settingsSoundsBlurb");
    public static string SettingsMuteTitle                => Strings.Get("settingsMuteTitle");
    public static string SettingsMuteBlurb                => Strings.Get("settingsMuteBlurb");
    public static string SettingsGeneralSectionTitle      => Strings.Get("settingsGeneralSectionTitle");
    public static string SettingsAppearanceTitle          => Strings.Get("settingsAppearanceTitle");
    public static string SettingsAppearanceBlurb          => Strings.Get("settingsAppearanceBlurb");
    /// <summary>
    /// The appearance options light, dark and system are plain; the chosen mode is not known to L.
    /// </summary>
    public static string SettingsAppearanceLight          => Strings.Get("settingsAppearanceLight");
    public static string SettingsAppearanceDark           => Strings.Get("settingsAppearanceDark");
    public static string SettingsAppearanceSystem         => Strings.Get("settingsAppearanceSystem");
    public static string SettingsLaunchAtLoginTitle       => Strings.Get("settingsLaunchAtLoginTitle");
    public static string SettingsLaunchAtLoginBlurb       => Strings.Get("settingsLaunchAtLoginBlurb");
    public static string SettingsShowDockTitle            => Strings.Get("settingsShowDockTitle");
    public static string SettingsShowDockBlurb            => Strings.Get("settingsShowDockBlurb");
    /// <summary>
    /// These dictionary editor texts are a second set beside the Dict... list texts above, with
    /// their own keys.
    /// </summary>
    public static string DictTitle                        => Strings.Get("dictTitle");
    public static string DictBlurb                        => Strings.Get("dictBlurb");
    public static string DictTermCol                      => Strings.Get("dictTermCol");
    public static string DictHintCol                      => Strings.Get("dictHintCol");
    public static string DictTermPlaceholder              => Strings.Get("dictTermPlaceholder");
    public static string DictHintPlaceholder              => Strings.Get("dictHintPlaceholder");
    public static string DictAdd                          => Strings.Get("dictAdd");
    public static string DictDelete                       => Strings.Get("dictDelete");
    public static string DictSave                         => Strings.Get("dictSave");
    public static string DictRevert                       => Strings.Get("dictRevert");
    public static string DictReveal                       => Strings.Get("dictReveal");
    public static string DictSaved                        => Strings.Get("dictSaved");
    /// <summary>
    /// The term count goes to index 0.
    /// </summary>
    public static string DictCount(int n)                 => Strings.Format("dictCount", new object[] { n });
    public static string DictEmptyTitle                   => Strings.Get("dictEmptyTitle");
    public static string DictEmptyHint                    => Strings.Get("dictEmptyHint");
    public static string DictSaveError                    => Strings.Get("dictSaveError");

    // ----- Audio -----

    public static string AudioStartFailed                 => Strings.Get("audioStartFailed");
    public static string AudioInterrupted                 => Strings.Get("audioInterrupted");
    /// <summary>
    /// AudioHealth_1 reads "audioHealth" and _2 to _5 read suffixed keys; none takes a value, so
    /// any measured level must be shown elsewhere.
    /// </summary>
    public static string AudioHealth_1                       => Strings.Get("audioHealth");
    public static string AudioHealth_2                       => Strings.Get("audioHealth_2");
    public static string AudioHealth_3                       => Strings.Get("audioHealth_3");
    public static string AudioHealth_4                       => Strings.Get("audioHealth_4");
    public static string AudioHealth_5                       => Strings.Get("audioHealth_5");

    // ----- History "待补内容" (WAV recovery) -----

    public static string RecoveryQueueTitle(int n)        => Strings.Format("recoveryQueueTitle", new object[] { n });
    public static string RecoveryQueueHint                 => Strings.Get("recoveryQueueHint");
    /// <summary>
    /// The countdown text is fixed; the remaining time is not passed in.
    /// </summary>
    public static string RecoveryFocusCountdown            => Strings.Get("recoveryFocusCountdown");
    public static string RecoveryStorageWarning            => Strings.Get("recoveryStorageWarning");
    /// <summary>
    /// RecoveryCopyRaw and RecoveryCopyFinal are separate actions, one for the raw text and one for
    /// the final text.
    /// </summary>
    public static string RecoveryCopyRaw                   => Strings.Get("recoveryCopyRaw");
    public static string RecoveryCopyFinal                 => Strings.Get("recoveryCopyFinal");
    public static string RecoveryRetry                     => Strings.Get("recoveryRetry");
    /// <summary>
    /// RecoveryStage_1 reads "recoveryStage" and _2 and _3 read suffixed keys.
    /// </summary>
    public static string RecoveryStage_1                      => Strings.Get("recoveryStage");
    public static string RecoveryStage_2                      => Strings.Get("recoveryStage_2");
    public static string RecoveryStage_3                      => Strings.Get("recoveryStage_3");
    // ----- Item correction / self-correction learning -----
    public static string CorrectionLearningTitle          => Strings.Get("correctionLearningTitle");
    public static string CorrectionLearningHint           => Strings.Get("correctionLearningHint");
    public static string CorrectionConfirmStyle           => Strings.Get("correctionConfirmStyle");
    public static string CorrectionAddDictionary          => Strings.Get("correctionAddDictionary");
    public static string CorrectionIgnore                 => Strings.Get("correctionIgnore");
    public static string CorrectionClear                  => Strings.Get("correctionClear");
    public static string CorrectionStorageWarning         => Strings.Get("correctionStorageWarning");
    // ----- Deferred recovery / combined quit -----
    public static string DeferredRecoveryHint             => Strings.Get("deferredRecoveryHint");
    public static string DeferredRecoveryQuitHint         => Strings.Get("deferredRecoveryQuitHint");
    public static string DeferredRecoverySave             => Strings.Get("deferredRecoverySave");
    public static string DeferredRecoveryDiscard          => Strings.Get("deferredRecoveryDiscard");
    /// <summary>
    /// The term is inserted at index 0 as given.
    /// </summary>
    public static string CorrectionAddTerm(string term)   => Strings.Format("correctionAddTerm", new object[] { term });
    // Storage Inspector
    public static string RecoveryInspectStorage           => Strings.Get("recoveryInspectStorage");
    public static string RecoveryCleanupStorage           => Strings.Get("recoveryCleanupStorage");
    public static string RecoveryCleanupConfirm           => Strings.Get("recoveryCleanupConfirm");
    public static string RecoveryCleanupChanged           => Strings.Get("recoveryCleanupChanged");
    /// <summary>
    /// The four values go to indices 0 to 3 in parameter order, and the two text forms are also
    /// passed under the long names given below. bytes and protected are ints, so each raw count can
    /// be at most 2,147,483,647; the readable sizes come from bytesText and protectedText. The @
    /// prefix is needed because protected is a C# keyword.
    /// </summary>
    public static string RecoveryStoragePreview(int bytes, int @protected, string bytesText, string protectedText) =>
        Strings.Format("recoveryStoragePreview",
            new object[] { bytes, @protected, bytesText, protectedText },
            new (string, object)[]
            {
                ("ByteCountFormatterStringFromByteCountInt64BytesCountStyleFile", bytesText),
                ("ByteCountFormatterStringFromByteCountInt64ProtectedCountStyleFile", protectedText),
            });

    // ----- Diagnostics panel -----

    public static string DiagnosticsTitle                 => Strings.Get("diagnosticsTitle");
    public static string DiagnosticsHint                  => Strings.Get("diagnosticsHint");
    public static string DiagnosticsRefresh               => Strings.Get("diagnosticsRefresh");
    public static string DiagnosticsExport                => Strings.Get("diagnosticsExport");
    public static string DiagnosticsExportFailed          => Strings.Get("diagnosticsExportFailed");
    /// <summary>
    /// DiagnosticsStage_1 reads "diagnosticsStage" and _2 to _5 read suffixed keys.
    /// </summary>
    public static string DiagnosticsStage_1                  => Strings.Get("diagnosticsStage");
    public static string DiagnosticsStage_2                  => Strings.Get("diagnosticsStage_2");
    public static string DiagnosticsStage_3                  => Strings.Get("diagnosticsStage_3");
    public static string DiagnosticsStage_4                  => Strings.Get("diagnosticsStage_4");
    public static string DiagnosticsStage_5                  => Strings.Get("diagnosticsStage_5");
    /// <summary>
    /// DiagnosticsOutcome_1 reads "diagnosticsOutcome" and _2 to _4 read suffixed keys.
    /// </summary>
    public static string DiagnosticsOutcome_1                => Strings.Get("diagnosticsOutcome");
    public static string DiagnosticsOutcome_2                => Strings.Get("diagnosticsOutcome_2");
    public static string DiagnosticsOutcome_3                => Strings.Get("diagnosticsOutcome_3");
    public static string DiagnosticsOutcome_4                => Strings.Get("diagnosticsOutcome_4");
    /// <summary>
    /// n, p50, p95, p50Text and tail go to indices 0 to 4. p50 is boxed from double and p95 arrives
    /// as object, so their rendering is left to Strings.Format. p50Text is also passed under the
    /// name StringFormat0fP50, and tail under the name tail.
    /// </summary>
    public static string DiagnosticsSummary(int n, double p50, object p95, string p50Text, string tail) =>
        Strings.Format("diagnosticsSummary", new object[] { n, p50, p95, p50Text, tail },
            new (string, object)[] { ("StringFormat0fP50", p50Text), ("tail", tail) });

    // ----- Membership parameter card -----

    public static string MembershipCardBrand => Strings.Get("membershipCardBrand");
    public static string MembershipCardProTitle => Strings.Get("membershipCardProTitle");
    public static string MembershipCardUltraTitle => Strings.Get("membershipCardUltraTitle");
    /// <summary>
    /// The number of days granted goes to index 0.
    /// </summary>
    public static string MembershipCardGrantDays(int grantDays) => Strings.Format("membershipCardGrantDays", new object[] { grantDays });
    public static string MembershipCardValidLabel => Strings.Get("membershipCardValidLabel");
    public static string MembershipCardPro => Strings.Get("membershipCardPro");
    public static string MembershipCardUltra => Strings.Get("membershipCardUltra");
    public static string MembershipCardPremium => Strings.Get("membershipCardPremium");
    /// <summary>
    /// The connect time in milliseconds goes to index 0.
    /// </summary>
    public static string HudTimingConnect(int ms) => Strings.Format("hudTimingConnect", new object[] { ms });

    /// <summary>
    /// Declared apart from the other platform labels, but the DevicesPlatform switch at the end
    /// maps "windows" to it.
    /// </summary>
    public static string DevicesPlatformWindows => Strings.Get("devicesPlatformWindows");

    /// <summary>
    /// SettingsShowTaskbarTitle pairs with SettingsShowTaskbarBlurb further down.
    /// </summary>
    public static string SettingsShowTaskbarTitle => Strings.Get("settingsShowTaskbarTitle");

    /// <summary>
    /// The elevated-window repair texts are a title and a detail line; the per-app line with values
    /// is RepairElevatedWindowApp below.
    /// </summary>
    public static string RepairStepElevatedWindow => Strings.Get("repairStepElevatedWindow");
    public static string RepairElevatedWindowDetail => Strings.Get("repairElevatedWindowDetail");

    public static string OnbPermMicOpenSettings => Strings.Get("onbPermMicOpenSettings");

    /// <summary>
    /// The Windows key labels come in left and right forms and in forms without a side for Ctrl,
    /// Shift, Alt and Win, so the caller picks a sided or unsided name.
    /// </summary>
    public static string KeyLeftCtrl => Strings.Get("keyLeftCtrl");
    public static string KeyRightCtrl => Strings.Get("keyRightCtrl");
    public static string KeyLeftShift => Strings.Get("keyLeftShift");
    public static string KeyRightShift => Strings.Get("keyRightShift");
    public static string KeyLeftAlt => Strings.Get("keyLeftAlt");
    public static string KeyRightAlt => Strings.Get("keyRightAlt");
    public static string KeyLeftWin => Strings.Get("keyLeftWin");
    public static string KeyRightWin => Strings.Get("keyRightWin");
    public static string KeyCtrl => Strings.Get("keyCtrl");
    public static string KeyShift => Strings.Get("keyShift");
    public static string KeyAlt => Strings.Get("keyAlt");
    public static string KeyWin => Strings.Get("keyWin");

    /// <summary>
    /// ErrASRUnavailable and ErrRefineUnavailable are fixed and name no provider, unlike
    /// ErrAuthFailed.
    /// </summary>
    public static string ErrASRUnavailable => Strings.Get("errASRUnavailable");
    public static string ErrRefineUnavailable => Strings.Get("errRefineUnavailable");

    public static string OpsErrorBadResponse => Strings.Get("opsErrorBadResponse");
    /// <summary>
    /// The status code goes to index 0.
    /// </summary>
    public static string OpsErrorServer(int status) => Strings.Format("opsErrorServer", new object[] { status });

    // ----- Windows 更新窗口 -----

    public static string UpdateWindowTitle        => Strings.Get("updateWindowTitle");
    public static string UpdateAvailableTitle     => Strings.Get("updateAvailableTitle");
    /// <summary>
    /// newVersion goes to index 0 and currentVersion to index 1; swapping them here would swap the
    /// versions in every translation.
    /// </summary>
    public static string UpdateAvailableMessage(string newVersion, string currentVersion)
        => Strings.Format("updateAvailableMessage", new object[] { newVersion, currentVersion });
    public static string UpdateReleaseNotesHeader => Strings.Get("updateReleaseNotesHeader");
    public static string UpdateSkip               => Strings.Get("updateSkip");
    public static string UpdateRemindLater        => Strings.Get("updateRemindLater");
    public static string UpdateInstall            => Strings.Get("updateInstall");
    /// <summary>
    /// UpdateDownloadingTitle and UpdateReadyTitle each insert a version string at index 0.
    /// </summary>
    public static string UpdateDownloadingTitle(string version) => Strings.Format("updateDownloadingTitle", new object[] { version });
    /// <summary>
    /// done and total are strings, so the byte sizes are formatted by the caller and inserted at
    /// indices 0 and 1 unchanged.
    /// </summary>
    public static string UpdateDownloadBytes(string done, string total)
        => Strings.Format("updateDownloadBytes", new object[] { done, total });
    public static string UpdateDownloadHint       => Strings.Get("updateDownloadHint");
    public static string UpdateCancel             => Strings.Get("updateCancel");
    public static string UpdateReadyTitle(string version) => Strings.Format("updateReadyTitle", new object[] { version });
    public static string UpdateReadyMessage       => Strings.Get("updateReadyMessage");
    public static string UpdateLater              => Strings.Get("updateLater");
    public static string UpdateRestartNow         => Strings.Get("updateRestartNow");
    public static string UpdateDownloadFailedTitle => Strings.Get("updateDownloadFailedTitle");
    public static string UpdateDownloadFailedMessage => Strings.Get("updateDownloadFailedMessage");
    public static string UpdateCheckingTitle      => Strings.Get("updateCheckingTitle");
    public static string UpdateUpToDateTitle      => Strings.Get("updateUpToDateTitle");
    /// <summary>
    /// The current version is inserted at index 0.
    /// </summary>
    public static string UpdateUpToDateMessage(string version) => Strings.Format("updateUpToDateMessage", new object[] { version });
    public static string UpdateSkippedMessage     => Strings.Get("updateSkippedMessage");
    public static string UpdateCheckFailedTitle   => Strings.Get("updateCheckFailedTitle");
    public static string UpdateCheckFailedMessage => Strings.Get("updateCheckFailedMessage");
    public static string UpdateOk                 => Strings.Get("updateOk");

    // ----- Windows 文案差异包 -----

    public static string HomeHeroTitleWin => Strings.Get("homeHeroTitleWin");
    public static string WhatsNewLearnMore => Strings.Get("whatsNewLearnMore");

    /// <summary>
    /// AppStartupFailed and AppMicPermissionPrompt are plain texts.
    /// </summary>
    public static string AppStartupFailed => Strings.Get("appStartupFailed");
    public static string AppMicPermissionPrompt => Strings.Get("appMicPermissionPrompt");

    /// <summary>
    /// The current and longest streak labels are separate keys from HomeStatStreakShort above.
    /// </summary>
    public static string HomeStatStreakCurrent => Strings.Get("homeStatStreakCurrent");
    public static string HomeStatStreakLongest => Strings.Get("homeStatStreakLongest");

    public static string OnbPermAutostartPill => Strings.Get("onbPermAutostartPill");

    public static string TransferShowInExplorer => Strings.Get("transferShowInExplorer");

    /// <summary>
    /// RepairPermMicGranted is the fixed text for a granted microphone permission, beside the
    /// Repair... texts above.
    /// </summary>
    public static string RepairPermMicGranted => Strings.Get("repairPermMicGranted");

    /// <summary>
    /// The three elevated-window outcomes are none, self and a named app; only the last takes
    /// values.
    /// </summary>
    public static string RepairElevatedNone => Strings.Get("repairElevatedNone");
    public static string RepairElevatedSelf => Strings.Get("repairElevatedSelf");
    /// <summary>
    /// app at index 0 and detail at index 1.
    /// </summary>
    public static string RepairElevatedWindowApp(string app, string detail)
        => Strings.Format("repairElevatedWindowApp", new object[] { app, detail });

    /// <summary>
    /// The tray overflow hint is a title and body pair.
    /// </summary>
    public static string TrayOverflowHintTitle => Strings.Get("trayOverflowHintTitle");
    public static string TrayOverflowHintBody => Strings.Get("trayOverflowHintBody");

    /// <summary>
    /// These Win variants of the clipboard texts read separate keys from ClipSubhead,
    /// ClipClearConfirmBody and the others above.
    /// </summary>
    public static string ClipSubheadWin => Strings.Get("clipSubheadWin");
    public static string ClipClearConfirmBodyWin => Strings.Get("clipClearConfirmBodyWin");
    public static string ClipCopiedToastWin => Strings.Get("clipCopiedToastWin");
    public static string ClipHistoryFootnoteWin(int n) => Strings.Format("clipHistoryFootnoteWin", new object[] { n });
    public static string ClipPhraseSyncOffWin => Strings.Get("clipPhraseSyncOffWin");
    /// <summary>
    /// Each time unit (minutes, hours, days, weeks, months, years) has its own key and takes the
    /// count at index 0, with ClipRelOneDayWin as a fixed text for one day. Choosing the unit for
    /// an elapsed time is done by the caller: for 90 minutes it might call ClipRelHoursWin(1) or
    /// ClipRelMinutesWin(90), as L does no conversion.
    /// </summary>
    public static string ClipRelMinutesWin(int n) => Strings.Format("clipRelMinutesWin", new object[] { n });
    public static string ClipRelHoursWin(int n) => Strings.Format("clipRelHoursWin", new object[] { n });
    public static string ClipRelOneDayWin => Strings.Get("clipRelOneDayWin");
    public static string ClipRelDaysWin(int n) => Strings.Format("clipRelDaysWin", new object[] { n });
    public static string ClipRelWeeksWin(int n) => Strings.Format("clipRelWeeksWin", new object[] { n });
    public static string ClipRelMonthsWin(int n) => Strings.Format("clipRelMonthsWin", new object[] { n });
    public static string ClipRelYearsWin(int n) => Strings.Format("clipRelYearsWin", new object[] { n });
    public static string SnippetsRevealHelpWin => Strings.Get("snippetsRevealHelpWin");
    public static string DictSearchPlaceholderWin => Strings.Get("dictSearchPlaceholderWin");
    /// <summary>
    /// PrefsRelativeJoin is a plain text that the caller places between parts it builds itself.
    /// </summary>
    public static string PrefsRelativeJoin => Strings.Get("prefsRelativeJoin");
    /// <summary>
    /// TransferOverLanLimit is fixed; no size or limit is passed in.
    /// </summary>
    public static string TransferOverLanLimit => Strings.Get("transferOverLanLimit");
    /// <summary>
    /// These two language names read their own keys, separate from LangSimplifiedChinese and
    /// LangEnglish above.
    /// </summary>
    public static string LanguageNameZhHans => Strings.Get("languageNameZhHans");
    public static string LanguageNameEn => Strings.Get("languageNameEn");

    public static string AboutTaglineWin => Strings.Get("aboutTaglineWin");

    public static string AccountLoginBlurbWin => Strings.Get("accountLoginBlurbWin");
    public static string AccountLoginSharedNoteWin => Strings.Get("accountLoginSharedNoteWin");
    public static string CrossPasteBlurbWin => Strings.Get("crossPasteBlurbWin");
    public static string PhraseSyncBlurbWin => Strings.Get("phraseSyncBlurbWin");
    /// <summary>
    /// The name is inserted at index 0, as in DevicesRemoveSelfConfirmBody, but from a separate
    /// key.
    /// </summary>
    public static string DevicesRemoveSelfConfirmBodyWin(string name)
        => Strings.Format("devicesRemoveSelfConfirmBodyWin", new object[] { name });
    public static string DevicesRenamePlaceholderWin => Strings.Get("devicesRenamePlaceholderWin");
    public static string RevealInExplorer => Strings.Get("revealInExplorer");

    public static string SettingsShowTaskbarBlurb => Strings.Get("settingsShowTaskbarBlurb");

    public static string AccountPrivacyLink => Strings.Get("accountPrivacyLink");

    /// <summary>
    /// Each unit has its own key and takes the count at index 0; the caller picks seconds, minutes,
    /// hours or days, and may join two parts with PrefsRelativeJoin.
    /// </summary>
    public static string PrefsRelativeSeconds(int n) => Strings.Format("prefsRelativeSeconds", new object[] { n });
    public static string PrefsRelativeMinutes(int n) => Strings.Format("prefsRelativeMinutes", new object[] { n });
    public static string PrefsRelativeHours(int n) => Strings.Format("prefsRelativeHours", new object[] { n });
    public static string PrefsRelativeDays(int n) => Strings.Format("prefsRelativeDays", new object[] { n });

    /// <summary>
    /// SettingsShortcutAddAnother is the last plain label; the two mapping helpers that follow
    /// build on properties declared earlier in the class.
    /// </summary>
    public static string SettingsShortcutAddAnother => Strings.Get("settingsShortcutAddAnother");

    /// <summary>Maps a platform id to its display label; unknown ids pass through.</summary>
    public static string DevicesPlatform(string platform) => platform switch
    {
        "harmony" => DevicesPlatformHarmony,
        "macos" => DevicesPlatformMacos,
        "android" => DevicesPlatformAndroid,
        "ios" => DevicesPlatformIos,
        "windows" => DevicesPlatformWindows,
        _ => platform,
    };

    /// <summary>Label for the auto-accept option at index n.</summary>
    public static string PersonalizationAutoAcceptOption(int n) => n switch
    {
        0 => PersonalizationAutoAcceptNever,
        1 => PersonalizationAutoAcceptImmediately,
        _ => PersonalizationAutoAcceptAfter(n),
    };
}
