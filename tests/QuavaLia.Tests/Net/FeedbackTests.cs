/*
 * Submits one feedback item from a signed-in device and finds it in the test server's state by the
 * returned id. The stored entry must carry the signed-in email, the lowercase category, the text,
 * the contact, the platform "windows" and the client's version header value.
 */
using QuavaLia.Core.Diagnostics;
using QuavaLia.Core.Net;
using QuavaLia.Tests.TestSupport;

namespace QuavaLia.Tests.Net;

public class FeedbackTests
{
    [Fact]
    public async Task FeedbackIsSentAndStoredWithTheAccountAndTheAppVersion()
    {
        using var device = new ClientDevice();
        var email = OpsServerHost.NewEmail();
        await device.SignInAsync(email);

        var id = await device.Api.SubmitFeedbackAsync(FeedbackCategory.Voice, "The HUD stays open after Esc.", "ana@example.com");

        // Server state is shared across tests, so the entry is picked out by id rather than by
        // position.
        var entry = Assert.Single(OpsServerHost.State.Feedback, f => f.Id == id);
        Assert.Equal((email, "voice", "The HUD stays open after Esc.", "ana@example.com", "windows", AppVersion.Current.HeaderValue),
            (entry.Email, entry.Category, entry.Content, entry.Contact, entry.Platform, entry.AppVersion));
    }
}
