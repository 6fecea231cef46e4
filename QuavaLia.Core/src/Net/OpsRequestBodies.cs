/*
 * Declares immutable positional records that hold only data and have no behavior; each value is
 * fixed at construction, and records compare equal when their fields compare equal.
 */
using System.Net.Http.Json;
using System.Text.Json;

namespace QuavaLia.Core.Net
{
    internal sealed record RegisterDeviceBody(string DeviceId, string Platform, string Name, DeviceCapabilitiesBody Capabilities);

    internal sealed record DeviceCapabilitiesBody(bool DirectTransfer);

    internal sealed record LanTicketBody(string DeviceId, string ToDeviceId);

    internal sealed record LanVerifyBody(string DeviceId, string Ticket);

    internal sealed record DeviceIdBody(string DeviceId);

    internal sealed record RenameBody(string Name);

    internal sealed record ClipboardPutBody(string DeviceId, string Content);

    internal sealed record FeedbackBody(string Category, string Content, string Contact, string AppVersion, string Platform);

    internal sealed record ReferralBindBody(string Code);

    /// <summary>
    /// Record equality compares this array by reference, so two instances with identical ids in
    /// separate arrays are unequal.
    /// </summary>
    internal sealed record ReferralSeenBody(string[] Ids);

    /// <summary>
    /// Has no members, so every instance equals every other.
    /// </summary>
    internal sealed record EmptyBody;
}
