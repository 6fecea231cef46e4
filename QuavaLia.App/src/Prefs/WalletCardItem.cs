using QuavaLia.Core.Net;

namespace QuavaLia.App.Prefs;

/// <summary>
/// One ink postcard in the issued drawer. Non-unlocked cards carry their tier label and a status word.
/// </summary>
public sealed record WalletCardItem(OpsCard Card, string Tier, string StatusLabel, bool IsPending);
