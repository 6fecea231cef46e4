namespace QuavaLia.Core.Sync;

/// <summary>
/// FROZEN route-label contract shared by the transfer history (the "收发" tab's 路线 badge, macOS TransferHistoryRouteLabel):
/// the app persists the sender's LIVE route string on each history entry (<see cref="TransferSendStatus.Sent"/> /
/// <see cref="TransferSendStatus.Failed"/> carry no route). Values: "lan" (shipped) | "finding" |
/// "relay" — the same three strings <see cref="FileSendBatch"/> already emits; unknown strings map to no badge.
/// </summary>
public static class TransferRoute
{
    public const string Finding = "finding";
    public const string Lan = "lan";
    public const string Relay = "relay";
}
