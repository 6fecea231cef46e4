namespace QuavaLia.Core.Abstractions;

/// <summary>
/// Device fingerprint, spec §5.3.
/// </summary>
public interface IDeviceIdentity
{
    /// <summary>Device fingerprint string.</summary>
    string Fingerprint { get; }

    /// <summary>Short human-readable device code.</summary>
    string DeviceCode { get; }

    string DeviceName { get; }
    string DeviceModel { get; }
}
