using System.Text.Json.Serialization;

namespace QuavaLia.Core.Storage;

/// <summary>
/// One persisted transfer — a file sent to or received from the phone.
/// </summary>
public sealed record TransferRecord {
    /// <summary>Unique identifier.</summary>
    [JsonPropertyName("id")]
    public string Id { get; init; } = "";

    [JsonPropertyName("direction")]
    public TransferDirection Direction { get; init; }

    /// <summary>File name (including extension) - what the UI shows.</summary>
    [JsonPropertyName("name")]
    public string Name { get; init; } = "";

    [JsonPropertyName("size")]
    public long Size { get; init; }

    /// <summary>MIME type.</summary>
    [JsonPropertyName("mime")]
    public string Mime { get; init; } = "application/octet-stream";

    /// <summary>Peer identifier.</summary>
    [JsonPropertyName("peerDeviceId")]
    public string PeerDeviceId { get; init; } = "";

    /// <summary>Name of the device that sent/received.</summary>
    [JsonPropertyName("peerName")]
    public string PeerName { get; init; } = "";

    /// <summary>Timestamp (millisecond Unix timestamp, used for cleanup and sorting).</summary>
    [JsonPropertyName("time")]
    public long Time { get; init; }

    [JsonPropertyName("status")]
    public TransferStatus Status { get; init; }

    /// <summary>Local path. Unset when a send did not complete.</summary>
    [JsonPropertyName("location")]
    public string? Location { get; init; }

    /// <summary>Route label. Unset when unknown.</summary>
    [JsonPropertyName("route")]
    public string? Route { get; init; }
}
