/*
 * Defines the HTTP/1.1-shaped exchange for one file upload per connection. The sender builds a
 * POST head with BuildRequestHead. The receiver locates the head with FindHeaderEnd, decodes only
 * those bytes, validates them with ParseRequestHead and answers with BuildResponse. The sender
 * reads answers with ParseResponseHead and counts success only when IsOkBody accepts the body.
 * Both parse paths share ParseHeaders, which lowercases names so that lookups ignore case.
 */
using System.Globalization;
using System.Text.Json;

namespace QuavaLia.Core.Sync;

// Wire format for LAN file transfer, transport-agnostic: any Stream works. This
// layer owns framing, limits and timeouts; it closes every connection (Connection: close).
//
// TCP is a byte stream, so the request line is not self-delimiting — the method
// and path come from the header block parsed here, never from stream state.
public static class LanProtocol
{
    public const string ServiceType = "_voiceflow._tcp";
    public const string UploadPath = "/v1/lan/upload";
    /// <summary>
    /// 16 KiB (16,384 bytes); LanSender gives up on a response head once this much is buffered
    /// without a terminator.
    /// </summary>
    public const int MaxHeaderBytes = 16 * 1024;
    public const long MaxBodyBytes = 4L << 30; // 4GB
    public const int MaxPendingBytes = 32 << 20;
    /// <summary>
    /// 256 KiB (262,144 bytes), the largest single file read and socket write in LanSender.
    /// </summary>
    public const int SendChunk = 256 << 10;

    public static readonly TimeSpan FindTimeout = TimeSpan.FromSeconds(3);
    public static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(3);
    public static readonly TimeSpan ContinueTimeout = TimeSpan.FromSeconds(10);
    public static readonly TimeSpan FinalTimeout = TimeSpan.FromSeconds(30);
    public static readonly TimeSpan VerifyTimeout = TimeSpan.FromSeconds(10);
    public static readonly TimeSpan IdleTimeout = TimeSpan.FromSeconds(30);

    public static ReadOnlySpan<byte> ContinueResponse => "HTTP/1.1 100 Continue\r\n\r\n"u8;
    public const string OkJson = "{\"ok\":true}";
    private static ReadOnlySpan<byte> HeaderEnd => "\r\n\r\n"u8;

    /// <summary>
    /// FormC makes the composed and decomposed spellings of a name encode the same way, and
    /// percent-encoding keeps the header ASCII with no raw CR or LF; for example, "a b.txt" is sent
    /// as "a%20b.txt" and ParseRequestHead unescapes it.
    /// </summary>
    public static string EncodeFilename(string name) =>
        Uri.EscapeDataString(name.Normalize(System.Text.NormalizationForm.FormC));

    // Header block through "\r\n\r\n".
    public static byte[] BuildRequestHead(string fromDeviceId, string filename,
        string ticket, long size) =>
        System.Text.Encoding.UTF8.GetBytes(
            "POST " + UploadPath + " HTTP/1.1\r\n" +
            "Host: voiceflow.local\r\n" +
            "Content-Type: application/octet-stream\r\n" +
            "Content-Length: " + size.ToString(CultureInfo.InvariantCulture) + "\r\n" +
            "X-VF-From: " + fromDeviceId + "\r\n" +
            "X-VF-Filename: " + EncodeFilename(filename) + "\r\n" +
            "X-VF-Ticket: " + ticket + "\r\n" +
            "Expect: 100-continue\r\n" +
            "Connection: close\r\n\r\n");

    // Offset of "\r\n\r\n", or -1. Works on UTF-8 bytes so the caller can
    // slice the raw buffer without decoding the body.
    public static int FindHeaderEnd(ReadOnlySpan<byte> data)
    {
        // The result is the index of the terminator's first byte, so the body starts at end + 4.
        return data.IndexOf(HeaderEnd);
    }

    public static LanRequestHead ParseRequestHead(string text)
    {
        // The checks run in a fixed order that picks the status: a malformed request line gives
        // 400, a wrong method or path 404, a missing sender, filename or length (or a non-digit
        // length) 400, a missing ticket 403, and an oversize length 413.
        var lines = text.Split("\r\n");
        var parts = lines[0].Split(' ');
        if (parts.Length != 3 || !parts[2].StartsWith("HTTP/1.", StringComparison.Ordinal))
            return new LanRequestHead(400, "bad request line");
        if (parts[0] != "POST" || parts[1] != UploadPath)
            return new LanRequestHead(404, "not found");

        var headers = ParseHeaders(lines);
        string from = headers.GetValueOrDefault("x-vf-from", "");
        // The name is unescaped before the empty check, so the caller sees the decoded name.
        string filename = Uri.UnescapeDataString(headers.GetValueOrDefault("x-vf-filename", ""));
        string length = headers.GetValueOrDefault("content-length", "");
        if (from.Length == 0 || filename.Length == 0 || length.Length == 0 ||
            !length.All(char.IsAsciiDigit))
            return new LanRequestHead(400, "missing or bad header");
        string ticket = headers.GetValueOrDefault("x-vf-ticket", "");
        if (ticket.Length == 0)
            return new LanRequestHead(403, "missing ticket");
        // len is ASCII digits only; None also rejects a leading +.
        if (!long.TryParse(length, NumberStyles.None, CultureInfo.InvariantCulture, out long len) ||
            len > MaxBodyBytes) return new LanRequestHead(413, "too large");

        // Only the value is compared ignoring case here, because ParseHeaders already lowercased
        // the header name.
        bool expectContinue = string.Equals(headers.GetValueOrDefault("expect", ""),
            "100-continue", StringComparison.OrdinalIgnoreCase);
        // Status 0 is what IsValid treats as an acceptable head.
        return new LanRequestHead(0, "", from, filename, ticket, len, expectContinue);
    }

    // Unknown status line yields (0, ...) so the caller reports a bad response.
    public static (int Status, Dictionary<string, string> Headers) ParseResponseHead(string text)
    {
        var lines = text.Split("\r\n");
        var parts = lines[0].Split(' ');
        // The reason phrase is optional because only two parts are required; "HTTP/1.1 100
        // Continue" yields 100.
        if (parts.Length < 2 || !parts[0].StartsWith("HTTP/1.", StringComparison.Ordinal) ||
            !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out int status))
            return (0, []);
        return (status, ParseHeaders(lines));
    }

    public static byte[] BuildResponse(int status, string json)
    {
        // Content-Length counts UTF-8 bytes, not characters; OkJson is 11 bytes.
        byte[] body = System.Text.Encoding.UTF8.GetBytes(json);
        string head = $"HTTP/1.1 {status} {Reason(status)}\r\nContent-Type: application/json\r\n" +
            $"Content-Length: {body.Length}\r\nConnection: close\r\n\r\n";
        // ASCII is enough for the head because the status, reason and length contain only ASCII.
        byte[] headBytes = System.Text.Encoding.ASCII.GetBytes(head);
        var result = new byte[headBytes.Length + body.Length];
        headBytes.CopyTo(result, 0);
        body.CopyTo(result, headBytes.Length);
        return result;
    }

    /// <summary>
    /// Produces a body that IsOkBody always rejects, because ok is false.
    /// </summary>
    public static string ErrorJson(string error) => "{\"ok\":false,\"error\":\"" + error + "\"}";

    // Receive reports failures inside a 200 body; ok:true is the only pass.
    public static bool IsOkBody(string body)
    {
        try
        {
            // Only an object whose ok is the JSON literal true passes; "ok":1, "ok":"true" and
            // unparseable text all return false.
            using var doc = JsonDocument.Parse(body);
            return doc.RootElement.ValueKind == JsonValueKind.Object &&
                doc.RootElement.TryGetProperty("ok", out var ok) &&
                ok.ValueKind == JsonValueKind.True;
        }
        catch (JsonException) { return false; }
    }

    private static Dictionary<string, string> ParseHeaders(string[] lines)
    {
        var headers = new Dictionary<string, string>(StringComparer.Ordinal);
        // Index 0 is the start line, so the loop begins at 1.
        for (int i = 1; i < lines.Length; i++)
        {
            int colon = lines[i].IndexOf(':');
            // Lines with no colon, or with a colon first, are skipped; this includes the empty
            // lines left by splitting.
            if (colon <= 0) continue;
            // The value is everything after the first colon, so "Host: a:b" keeps "a:b"; when a
            // name repeats, the last value wins.
            headers[lines[i][..colon].Trim().ToLowerInvariant()] = lines[i][(colon + 1)..].Trim();
        }
        return headers;
    }

    /// <summary>
    /// A status not listed here keeps its own code but takes the 500 phrase.
    /// </summary>
    private static string Reason(int status) => status switch
    {
        200 => "OK",
        400 => "Bad Request",
        403 => "Forbidden",
        404 => "Not Found",
        413 => "Payload Too Large",
        431 => "Request Header Fields Too Large",
        503 => "Service Unavailable",
        _ => "Internal Server Error",
    };
}
