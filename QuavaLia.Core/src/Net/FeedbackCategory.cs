namespace QuavaLia.Core.Net;

/// <summary>
/// Closed set of support-ticket categories (macOS FeedbackTicket.Category wire values). Used by
/// <see cref="OpsApi.SubmitFeedbackAsync"/>'s caller-side validation (an unknown category is a no-op, like macOS)
/// and by the client-report UDS body (<c>SupportTicketProducer.submit</c>).
/// </summary>
public static class FeedbackCategory
{
    public const string Voice = "voice";
    public const string Keyboard = "keyboard";
    public const string Member = "member";
    public const string Other = "other";
}
