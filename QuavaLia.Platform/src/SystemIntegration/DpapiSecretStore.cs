using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Storage;

namespace QuavaLia.Platform.SystemIntegration;

/// <summary>
/// Secrets encrypted with DPAPI for the current user, one file each under the app's data folder.
/// A secret that is missing or no longer decrypts reads as null.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class DpapiSecretStore : ISecretStore
{
    private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("QuavaLia.secret-store");

    private readonly object _gate = new();
    private readonly string _directory;

    public DpapiSecretStore()
        : this(Path.Combine(AppPaths.ForCurrentUser().Root, "secrets"))
    {
    }

    internal DpapiSecretStore(string directory) => _directory = directory;

    public string? Get(string name)
    {
        lock (_gate)
        {
            try
            {
                var path = PathOf(name);
                if (!File.Exists(path)) return null;
                var plain = ProtectedData.Unprotect(File.ReadAllBytes(path), Entropy, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(plain);
            }
            catch (Exception e) when (e is CryptographicException or IOException or UnauthorizedAccessException)
            {
                return null;
            }
        }
    }

    public void Set(string name, string value)
    {
        lock (_gate)
        {
            Directory.CreateDirectory(_directory);
            var path = PathOf(name);
            var tmp = path + ".tmp";
            File.WriteAllBytes(tmp, ProtectedData.Protect(Encoding.UTF8.GetBytes(value), Entropy, DataProtectionScope.CurrentUser));
            File.Move(tmp, path, overwrite: true);
        }
    }

    public void Delete(string name)
    {
        lock (_gate)
        {
            var path = PathOf(name);
            if (File.Exists(path)) File.Delete(path);
        }
    }

    private string PathOf(string name)
    {
        var safe = new StringBuilder(name.Length);
        foreach (char c in name) safe.Append(char.IsAsciiLetterOrDigit(c) || c is '.' or '-' or '_' ? c : '_');
        return Path.Combine(_directory, safe + ".bin");
    }
}
