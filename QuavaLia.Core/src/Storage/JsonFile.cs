using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Serilog;

namespace QuavaLia.Core.Storage;

/// <summary>Atomic JSON file: write-to-temp + <c>File.Move(overwrite)</c>; load returns null on missing/corrupt.</summary>
/// <remarks>
/// Explicit <c>File.Exists</c> + try/catch in <c>Load()</c>: a missing file is the normal first-run case,
/// distinguishable from corruption.
/// </remarks>
public sealed class JsonFile<T>
{
    private static ILogger Logger => Log.ForContext("SourceContext", "app");

    public JsonFile(string path, JsonSerializerOptions? options = null)
    {
        Path = path;
        Options = options ?? JsonDefaults.Compact;
    }

    public string Path { get; }
    public JsonSerializerOptions Options { get; }
    public bool Exists => File.Exists(Path);

    /// <summary>Null on missing or corrupt (catch → log → null).</summary>
    public T? Load()
    {
        try
        {
            if (!File.Exists(Path)) return default;
            return JsonSerializer.Deserialize<T>(File.ReadAllBytes(Path), Options);
        }
        catch (Exception e) when (e is IOException or JsonException or UnauthorizedAccessException or NotSupportedException)
        {
            Logger.Warning("json load failed {File}: {Error}", System.IO.Path.GetFileName(Path), e.GetType().Name);
            return default;
        }
    }

    public void Save(T value)
    {
        var dir = System.IO.Path.GetDirectoryName(Path);
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
        AtomicFile.Write(Path, JsonSerializer.SerializeToUtf8Bytes(value, Options));
    }
}

/// <summary>Atomic bytes-file write: write-to-temp + <c>File.Move(overwrite)</c> with Guid-unique temp name.</summary>
public static class AtomicFile
{
    public static void Write(string path, byte[] bytes)
    {
        var tmp = path + ".tmp-" + Guid.NewGuid().ToString("N");
        try
        {
            File.WriteAllBytes(tmp, bytes);
            File.Move(tmp, path, overwrite: true);    // POSIX atomic replace
        }
        finally { if (File.Exists(tmp)) File.Delete(tmp); }
    }
}

/// <summary>Two shapes, one contract: compact for wire + default, pretty for human-browseable data files.</summary>
public static class JsonDefaults
{
    private static JsonSerializerOptions Create(bool indented) => new()
    {
        WriteIndented = indented,                      // human-browseable files
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, // keep CJK raw
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        PropertyNameCaseInsensitive = false,
        Converters = { new MacIso8601Converter() },
    };

    public static JsonSerializerOptions Compact { get; } = Create(indented: false);
    public static JsonSerializerOptions Pretty { get; } = Create(indented: true);
}

/// <summary>ISO 8601 dates as <c>yyyy-MM-dd'T'HH:mm:ss'Z'</c>: seconds precision, UTC, no fractional part, Z suffix.</summary>
public sealed class MacIso8601Converter : JsonConverter<DateTimeOffset>
{
    public override DateTimeOffset Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        => DateTimeOffset.Parse(reader.GetString() ?? throw new JsonException("date is null"),
            System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal);
    public override void Write(Utf8JsonWriter writer, DateTimeOffset value, JsonSerializerOptions options)
        => writer.WriteStringValue(value.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", System.Globalization.CultureInfo.InvariantCulture));
}

/// <summary>Enum as camelCase string (<c>CaseBefore→caseBefore</c>); integer values are rejected.</summary>
public sealed class CamelCaseEnumConverter<TEnum> : JsonStringEnumConverter<TEnum> where TEnum : struct, Enum
{
    public CamelCaseEnumConverter() : base(namingPolicy: JsonNamingPolicy.CamelCase, allowIntegerValues: false) { }
}
