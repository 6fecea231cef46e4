/*
 * Bundles the callbacks the tray menu calls, and each one must be set in the object initializer.
 */
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Storage;

namespace QuavaLia.App.Tray;

/// 托盘菜单要触发的动作，由 app 在创建托盘时注入。
public sealed class TrayActions
{
    public required Action OpenMainWindow { get; init; }
    public required Action ShowHistory { get; init; }
    public required Action AddToDictionary { get; init; }
    public required Action OpenSettings { get; init; }
    public required Func<IReadOnlyList<MicDevice>> ListMicrophones { get; init; }
    /// <summary>
    /// An empty string means automatic selection; the tray checks the Auto entry then and passes ""
    /// back to SelectMicrophone.
    /// </summary>
    public required Func<string> SelectedMicrophoneId { get; init; }
    public required Action<string> SelectMicrophone { get; init; }
    public required Action OpenSelfRepair { get; init; }
    public required Action CheckForUpdates { get; init; }
    /// <summary>
    /// Returns null when there is nothing to recover, which hides every recovery entry in the tray
    /// menu.
    /// </summary>
    public required Func<PendingFailure?> PendingFailure { get; init; }
    public required Action RetryLastFailure { get; init; }
    public required Action PasteRawFromLastFailure { get; init; }
    public required Action DismissLastFailure { get; init; }
    public required Action Quit { get; init; }
}
