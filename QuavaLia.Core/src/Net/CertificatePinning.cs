/*
 * Decides whether a server's TLS certificate is accepted for an outbound connection. Any host
 * other than the backup host passes only when the platform reports no policy errors. The backup
 * host passes only when its leaf certificate's raw bytes equal an embedded certificate, whatever
 * the reported errors. Two adapters expose this check as an HTTP handler callback and as an SSL
 * stream callback with the host fixed up front.
 */
using System;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using QuavaLia.Core.Diagnostics;

namespace QuavaLia.Core.Net;

/// <summary>
/// 出口目标证书指纹校验谓词(纯比较逻辑,可单测)。
/// 主端点严格标准 PKI 校验;备份端点(裸 IP,自签)额外比对内置叶证书 DER,
/// 指纹不符即拒绝 —— "自签但固定"是产品安全模型(端到端加密本就假设不信任 ASR 服务端)。
/// </summary>
public static class CertificatePinning
{
    // 备份端点自签叶证书(DER,Base64)。
    private const string BackupCertBase64 =
        "MIIDJDCCAgygAwIBAgIUYruf86HCiuELrFIzrlzoBtxij3gwDQYJKoZIhvcNAQELBQAwGTEXMBUGA1UEAwwOMTA2LjE0LjEyNS4xMDQwHhcNMjYwNzI5MDUwOTA2WhcNMzYwNzI2MDUwOTA2WjAZMRcwFQYDVQQDDA4xMDYuMTQuMTI1LjEwNDCCASIwDQYJKoZIhvcNAQEBBQADggEPADCCAQoCggEBAKjW+1+clYvDQk06Hazy4YndLrNIPLCHQ60XYUZjeVfalifUMnMy094rJR2HFxio1zJzMabSlc2zyWaDAp1YqteV/T/vZyK5Pe+pBvijeUgFTh7339RxUXtXoE52kjzbOvVtfyEv6dcXLSIk98oYd2U/j0j15/Ij+uJ8KvdKWVlhmwBuLTMXUpQtvrzduV5xXj5rMcnm18xxladDJh02s6eueKxx28Fg57aRbMVGTUg2PYNZuQ+93YMxeU1yw+f9dfxbbsDq4KNymtrcoHwgz2LEP2rqck3b0OXqcRvjEO7ye3xXYmiVhaHnb9p0Mx66brZu7+Vl0+izJY034BUDj+cCAwEAAaNkMGIwHQYDVR0OBBYEFLKy9Q3Bdiiu5g5Wd8uUxdkL1wFoMB8GA1UdIwQYMBaAFLKy9Q3Bdiiu5g5Wd8uUxdkL1wFoMA8GA1UdEwEB/wQFMAMBAf8wDwYDVR0RBAgwBocEag59aDANBgkqhkiG9w0BAQsFAAOCAQEABp9bigxa1N7W3hGh1K+4Ro1oBl6dmIDdbkItb2yRtH5Bj2tvVlooAruc0McVIef1V7P4JvNIeODhiPPLIbH3oHQ/g8HgWMUJS0+R9IlockLGnBaX6ylN2GZyWiph+SgzDFTlHG8XzupVENqUhtKjObndaoQlN0IiEDkn3fHKCUZNsywM896V1EuGhPDO/9rlVf1LpWA2NqsaeHBtv3PLj0PyigKhuOny6XdYWg4OnVxuNsXY+b0yAbxV5vFMTKl6eVWNEbbj9oXR9B0i8Ozh1iAB8ORTL1QHxpwbZeTGNTtSuUugUa0XUrXH8mwVGE7YwtYXxCpyGI2/AaNS66azLw==";

    /// <summary>
    /// Decoded once at type initialization, so each validation only compares spans.
    /// </summary>
    public static ReadOnlyMemory<byte> BackupCertDer { get; } = Convert.FromBase64String(BackupCertBase64);

    public static bool Validate(string host, X509Certificate? leaf, SslPolicyErrors errors)
    {
        // Host match is ordinal and case-insensitive.
        if (!string.Equals(host, OpsEndpoint.BackupHost, StringComparison.OrdinalIgnoreCase))
            return errors == SslPolicyErrors.None; // 标准 PKI 校验
        // The whole DER encoding must match byte for byte, so a null leaf, or any reissued
        // certificate, is rejected.
        if (leaf != null &&
            leaf.GetRawCertData().AsSpan().SequenceEqual(BackupCertDer.Span))
            return true; // 指纹匹配的自签叶
        // Only backup-host rejections are logged; failures on the standard path return false
        // silently.
        AppLog.Asr.Warning("endpoint: 备份端点证书与内置指纹不符,拒绝连接");
        return false;
    }

    /// <summary>
    /// The chain is ignored, and a missing RequestUri is passed as an empty host.
    /// </summary>
    public static bool HttpCallback(HttpRequestMessage request, X509Certificate2? cert,
        X509Chain? chain, SslPolicyErrors errors)
        => Validate(request.RequestUri?.Host ?? "", cert, errors);

    /// <summary>
    /// The host is captured when the callback is created; the sender and chain arguments are
    /// discarded.
    /// </summary>
    public static RemoteCertificateValidationCallback ForHost(string host)
        => (_, cert, _, errors) => Validate(host, cert, errors);
}
