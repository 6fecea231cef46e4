// Stand-in for the NetSparkleUpdater library, written from the App's calls.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using NetSparkleUpdater.Interfaces;

namespace NetSparkleUpdater.Configurations;

/// <summary>
/// The updater's state (last check, skipped version, remind-later) kept in a JSON file. A missing or
/// unreadable-as-JSON file gives the defaults; other I/O errors are thrown.
/// </summary>
public class JSONConfiguration
{
    private readonly string _savePath;
    private readonly object _saveLock = new();

    public JSONConfiguration(IAssemblyAccessor assemblyAccessor, string savePath)
    {
        _savePath = savePath;
        InstalledVersion = assemblyAccessor.AssemblyVersion;
        ApplicationName = assemblyAccessor.AssemblyProduct;
        if (!File.Exists(savePath)) return;
        try
        {
            if (JsonNode.Parse(File.ReadAllText(savePath)) is not JsonObject json) return;
            LastCheckTime = Time(json["LastCheckTime"]);
            LastVersionSkipped = (string?)json["LastVersionSkipped"];
            RemindLaterVersion = (string?)json["RemindLaterVersion"];
            RemindLaterUntil = Time(json["RemindLaterUntil"]);
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException or FormatException)
        {
            LastCheckTime = RemindLaterUntil = DateTime.MinValue;
            LastVersionSkipped = RemindLaterVersion = null;
        }
    }

    /// <summary>The running version, from <see cref="IAssemblyAccessor.AssemblyVersion"/>.</summary>
    public string InstalledVersion { get; }

    public string ApplicationName { get; }

    /// <summary>UTC time of the last appcast fetched.</summary>
    public DateTime LastCheckTime { get; set; }

    /// <summary>Versions up to this one are not offered unless skipped versions are ignored.</summary>
    public string? LastVersionSkipped { get; set; }

    /// <summary>Background checks do not offer this version before <see cref="RemindLaterUntil"/> (UTC).</summary>
    public string? RemindLaterVersion { get; set; }

    public DateTime RemindLaterUntil { get; set; }

    public void Save()
    {
        var json = new JsonObject
        {
            ["ApplicationName"] = ApplicationName,
            ["InstalledVersion"] = InstalledVersion,
            ["LastCheckTime"] = LastCheckTime.ToString("O", CultureInfo.InvariantCulture),
            ["LastVersionSkipped"] = LastVersionSkipped,
            ["RemindLaterVersion"] = RemindLaterVersion,
            ["RemindLaterUntil"] = RemindLaterUntil.ToString("O", CultureInfo.InvariantCulture),
        };
        lock (_saveLock)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_savePath))!);
            File.WriteAllText(_savePath + ".tmp", json.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            File.Move(_savePath + ".tmp", _savePath, overwrite: true);
        }
    }

    private static DateTime Time(JsonNode? node) => node is null
        ? DateTime.MinValue
        : DateTime.Parse((string?)node ?? "", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
}
