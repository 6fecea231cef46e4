using System.Security.Cryptography;
using System.Text;

namespace QuavaLia.Core.Account;

/// <summary>Short device identifier = last 8 hex chars of SHA-256(fingerprint),
/// uppercase — the "设备码".</summary>
public static class DeviceCode
{
    public static string FromFingerprint(string fingerprint)
    {
        if (string.IsNullOrEmpty(fingerprint)) return "";
        var digest = SHA256.HashData(Encoding.UTF8.GetBytes(fingerprint));
        var hex = Convert.ToHexString(digest);
        return hex[^8..].ToUpperInvariant();
    }
}
