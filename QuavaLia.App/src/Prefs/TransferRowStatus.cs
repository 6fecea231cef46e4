namespace QuavaLia.App.Prefs;

/// <summary>
/// Per-row lifecycle for the file-transfer page.
/// </summary>
public enum TransferRowStatus
{
    Waiting,
    Uploading,
    Sent,
    TooLarge,
    Failed,
}
