using System.IO;
using System.Text.Json.Serialization;
using QuavaLia.Core.Abstractions;

namespace QuavaLia.Core.Storage;

/// <summary>Stores the audio and metadata of the last failed conversion so the failure can be retried later.
/// There is a single slot, and a later failure overwrites it.</summary>
public sealed record PendingFailure
{
    /// <summary>The stage that failed: ASR (no transcript) or Cleaner (raw transcript saved).</summary>
    [JsonPropertyName("stage")] public RecoveryStage Stage { get; init; }
    /// <summary>The slot's audio file name, relative to the recovery directory.</summary>
    [JsonPropertyName("wavFilename")] public string WavFilename { get; init; } = "last.wav";
    [JsonPropertyName("rawTranscript")] public string RawTranscript { get; init; } = "";
    [JsonPropertyName("errorMessage")] public string ErrorMessage { get; init; } = "";
    [JsonPropertyName("translateMode")] public bool TranslateMode { get; init; }
    [JsonPropertyName("timestamp")] public DateTimeOffset Timestamp { get; init; }
    /// <summary>The foreground app at the time of the failure.</summary>
    [JsonPropertyName("appBundleID")] public string AppBundleId { get; init; } = "";      // kept under the legacy JSON name for compat
    [JsonPropertyName("appName")] public string AppName { get; init; } = "";
    [JsonPropertyName("windowTitle")] public string WindowTitle { get; init; } = "";
    /// <summary>The model's output when only injection failed. It is null for ASR and model failures.</summary>
    [JsonPropertyName("cleanedTranscript")] [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public string? CleanedTranscript { get; init; }
    /// <summary>Text already committed at the target before a break. It is null unless the delivery was partial.</summary>
    [JsonPropertyName("committedText")] [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public string? CommittedText { get; init; }
    /// <summary>The pipeline session that produced this failure.</summary>
    [JsonPropertyName("sessionId")] [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public long? SessionId { get; init; }

    [JsonIgnore] public bool HasPartialDelivery => !string.IsNullOrEmpty(CommittedText);
    /// <summary>Context rebuilt from the stored exe, name and title. No window handle is kept.</summary>
    [JsonIgnore] public AppContextSnapshot ContextSnapshot => new(IntPtr.Zero, AppBundleId, AppName, WindowTitle, false);
}

public sealed class FailureRecovery
{
    private const string WavName = "last.wav";
    private readonly string _dir;
    private readonly JsonFile<PendingFailure> _meta;
    private readonly TimeProvider _time;
    private readonly object _lock = new();

    public FailureRecovery(AppPaths paths, TimeProvider? time = null)
    {
        _dir = paths.RecoveryDir;
        Directory.CreateDirectory(_dir);
        _meta = new JsonFile<PendingFailure>(Path.Combine(_dir, "last.json"));
        _time = time ?? TimeProvider.System;
        Pending = _meta.Load();
    }

    /// <summary>Fires on record and clear, on an unspecified thread.</summary>
    public event Action? Changed;

    public PendingFailure? Pending { get; private set; }

    public void RecordAsrFailure(byte[] wav, string errorMessage, AppContextSnapshot context, bool translate, long? sessionId = null)
        => Record(RecoveryStage.Asr, wav, null, errorMessage, context, translate, sessionId: sessionId);

    public void RecordCleanerFailure(byte[] wav, string raw, string errorMessage, AppContextSnapshot context, bool translate,
        string? committedText = null, long? sessionId = null)
        => Record(RecoveryStage.Cleaner, wav, raw, errorMessage, context, translate, committedText: committedText, sessionId: sessionId);

    public void RecordInjectionFailure(byte[] wav, string raw, string cleaned, string committedText, string errorMessage, AppContextSnapshot context, bool translate,
        long? sessionId = null)
        => Record(RecoveryStage.Cleaner, wav, raw, errorMessage, context, translate, cleaned: cleaned, committedText: committedText, sessionId: sessionId);   // model ran fine — only injection failed

    /// <summary>Wipes the slot only if it still holds <paramref name="expected"/>. It returns false when another record
    /// has taken the slot since.</summary>
    public bool ClearIfCurrent(PendingFailure? expected)
    {
        lock (_lock)
        {
            if (!ReferenceEquals(Pending, expected)) return false;
            ClearLocked();
        }
        Changed?.Invoke();
        return true;
    }

    public void Clear()
    {
        lock (_lock)
        {
            if (Pending is null && !File.Exists(_meta.Path)) return;   // skip the Changed storm on the every-normal-conversion no-op
            ClearLocked();
        }
        Changed?.Invoke();
    }

    private void ClearLocked()
    {
        Pending = null;
        File.Delete(_meta.Path);
        File.Delete(Path.Combine(_dir, WavName));
    }

    public byte[]? LoadWav() => LoadWav(Pending);

    /// <summary>Loads the given record's audio, but only while it is still the current Pending. It returns null otherwise,
    /// or when the file is missing or unreadable.</summary>
    public byte[]? LoadWav(PendingFailure? expected)
    {
        lock (_lock)
        {
            if (expected is null || !ReferenceEquals(Pending, expected)) return null;
            string path = Path.Combine(_dir, expected.WavFilename);
            try { return File.Exists(path) ? File.ReadAllBytes(path) : null; } catch (IOException) { return null; }
        }
    }

    private void Record(RecoveryStage stage, byte[] wav, string? raw, string errorMessage, AppContextSnapshot context, bool translate, string? cleaned = null,
        string? committedText = null, long? sessionId = null)
    {
        var pending = new PendingFailure
        {
            Stage = stage, WavFilename = WavName, RawTranscript = raw ?? "", ErrorMessage = errorMessage,
            TranslateMode = translate, Timestamp = _time.GetUtcNow(),
            AppBundleId = context.ExeName, AppName = context.AppName, WindowTitle = context.WindowTitle,
            CleanedTranscript = cleaned, CommittedText = string.IsNullOrEmpty(committedText) ? null : committedText, SessionId = sessionId,
        };
        lock (_lock)
        {
            // Write the audio BEFORE the envelope: a record never points at audio that isn't there yet
            // (LoadWav while a new failure is landing must not read the PREVIOUS session's audio).
            AtomicFile.Write(Path.Combine(_dir, WavName), wav);
            _meta.Save(pending);
            Pending = pending;
        }
        Changed?.Invoke();
    }
}
