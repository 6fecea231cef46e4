// Stand-in for the NetSparkleUpdater library, written from the App's calls.
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Interfaces;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Rfc8032 = Org.BouncyCastle.Math.EC.Rfc8032;

namespace NetSparkleUpdater.SignatureVerifiers;

/// <summary>
/// Pure Ed25519 (RFC 8032) over the raw bytes: a base64 32-byte public key, base64 64-byte signatures.
/// The key comes from <c>publicKey</c>, or else from the file <c>publicKeyFile</c> beside the program.
/// </summary>
public class Ed25519Checker : ISignatureVerifier
{
    private readonly byte[]? _publicKey;
    private readonly bool _readInChunks;
    private readonly int _chunkSize;

    public Ed25519Checker(SecurityMode mode, string? publicKey, string? publicKeyFile,
        bool readFileBeingVerifiedInChunks, int chunkSize)
    {
        SecurityMode = mode;
        if (string.IsNullOrWhiteSpace(publicKey) && !string.IsNullOrEmpty(publicKeyFile))
            publicKey = new[] { AppContext.BaseDirectory, Environment.CurrentDirectory }
                .Select(dir => Path.Combine(dir, publicKeyFile))
                .Where(File.Exists).Select(File.ReadAllText).FirstOrDefault();
        _publicKey = Decode(publicKey, Ed25519PublicKeyParameters.KeySize);
        _readInChunks = readFileBeingVerifiedInChunks;
        _chunkSize = chunkSize > 0 ? chunkSize : 25 * 1024 * 1024;
    }

    public SecurityMode SecurityMode { get; set; }

    public ValidationResult VerifySignatureOfFile(string? signature, string binaryPath)
        => Check(signature, (key, sig) =>
        {
            if (!_readInChunks)
            {
                var data = File.ReadAllBytes(binaryPath);
                return Rfc8032.Ed25519.Verify(sig, 0, key, 0, data, 0, data.Length);
            }
            var signer = new Ed25519Signer();
            signer.Init(false, new Ed25519PublicKeyParameters(key, 0));
            using var file = File.OpenRead(binaryPath);
            var buffer = new byte[(int)Math.Min(_chunkSize, Math.Max(file.Length, 1))];
            int read;
            while ((read = file.Read(buffer, 0, buffer.Length)) > 0) signer.BlockUpdate(buffer, 0, read);
            return signer.VerifySignature(sig);
        });

    private ValidationResult Check(string? signature, Func<byte[], byte[], bool> verify)
    {
        if (SecurityMode == SecurityMode.Unsafe) return ValidationResult.Unchecked;
        if (SecurityMode == SecurityMode.UseIfPossible && (_publicKey is null || string.IsNullOrWhiteSpace(signature)))
            return ValidationResult.Unchecked;
        var sig = Decode(signature, Rfc8032.Ed25519.SignatureSize);
        if (_publicKey is null || sig is null) return ValidationResult.Invalid;
        return verify(_publicKey, sig) ? ValidationResult.Valid : ValidationResult.Invalid;
    }

    private static byte[]? Decode(string? base64, int length)
    {
        try
        {
            var bytes = Convert.FromBase64String(base64?.Trim() ?? "");
            return bytes.Length == length ? bytes : null;
        }
        catch (FormatException)
        {
            return null;
        }
    }
}
