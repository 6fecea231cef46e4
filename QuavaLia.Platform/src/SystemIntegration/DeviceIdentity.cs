using System.Net;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Storage;

namespace QuavaLia.Platform.SystemIntegration;

/// <summary>
/// This machine's identity for the service. The fingerprint is a salted SHA-256 of the OS machine id
/// (Windows MachineGuid, /etc/machine-id elsewhere), so it survives reinstalling the app; without a
/// machine id a random one is kept per user. Everything is computed once.
/// </summary>
public sealed class DeviceIdentity : IDeviceIdentity
{
    private const string Salt = "QuavaLia.device:";
    private const int MaxModelLength = 64;

    private readonly Lazy<string> _fingerprint;
    private readonly Lazy<string> _name;
    private readonly Lazy<string> _model;

    public DeviceIdentity()
        : this(MachineId, HostName, HardwareModel)
    {
    }

    internal DeviceIdentity(Func<string?> machineId, Func<string> name, Func<string> model)
    {
        _fingerprint = new Lazy<string>(() => FingerprintOf(machineId() ?? UserFallbackId()));
        _name = new Lazy<string>(name);
        _model = new Lazy<string>(() => AsciiHeaderValue(model()));
    }

    public string Fingerprint => _fingerprint.Value;
    public string DeviceCode => global::QuavaLia.Core.Account.DeviceCode.FromFingerprint(Fingerprint);
    public string DeviceName => _name.Value;
    public string DeviceModel => _model.Value;

    /// <summary>64 lower-case hex characters: safe in headers, query strings and TXT records.</summary>
    internal static string FingerprintOf(string machineId) =>
        Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(Salt + machineId.Trim().ToLowerInvariant())));

    /// <summary>Printable ASCII only (HTTP header values), whitespace collapsed, capped.</summary>
    internal static string AsciiHeaderValue(string value)
    {
        var sb = new StringBuilder(value.Length);
        foreach (char c in value)
        {
            char ch = c is >= '!' and <= '~' ? c : ' ';
            if (ch == ' ' && (sb.Length == 0 || sb[^1] == ' ')) continue;
            sb.Append(ch);
        }
        var result = sb.ToString().TrimEnd();
        return result.Length > MaxModelLength ? result[..MaxModelLength].TrimEnd() : result;
    }

    private static string? MachineId()
    {
        try
        {
            if (OperatingSystem.IsWindows())
            {
                using var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                    .OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
                return NullIfBlank(key?.GetValue("MachineGuid") as string);
            }
            foreach (var path in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
            {
                if (File.Exists(path)) return NullIfBlank(File.ReadAllText(path));
            }
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or System.Security.SecurityException)
        {
        }
        return null;
    }

    private static string UserFallbackId()
    {
        var path = Path.Combine(AppPaths.ForCurrentUser().Root, "device-id");
        try
        {
            if (File.Exists(path) && NullIfBlank(File.ReadAllText(path)) is { } stored) return stored;
            var id = Guid.NewGuid().ToString("N");
            File.WriteAllText(path, id);
            return id;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return Environment.MachineName + "/" + Environment.UserName;
        }
    }

    private static string HostName()
    {
        try
        {
            var name = Dns.GetHostName();
            if (!string.IsNullOrWhiteSpace(name)) return name;
        }
        catch (System.Net.Sockets.SocketException)
        {
        }
        return Environment.MachineName;
    }

    private static string HardwareModel()
    {
        try
        {
            if (OperatingSystem.IsWindows())
            {
                using var key = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\BIOS");
                return $"{key?.GetValue("SystemManufacturer")} {key?.GetValue("SystemProductName")}";
            }
            static string Dmi(string file) => File.Exists(file) ? File.ReadAllText(file).Trim() : "";
            return $"{Dmi("/sys/class/dmi/id/sys_vendor")} {Dmi("/sys/class/dmi/id/product_name")}";
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or System.Security.SecurityException)
        {
            return "";
        }
    }

    private static string? NullIfBlank(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
}
