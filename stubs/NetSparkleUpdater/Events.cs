// Stand-in for the NetSparkleUpdater library, written from the App's calls.
using NetSparkleUpdater.Enums;

namespace NetSparkleUpdater.Events;

public delegate void UserRespondedToUpdate(object sender, UpdateResponseEventArgs e);

public delegate void DownloadInstallEventHandler(object sender, DownloadInstallEventArgs e);

public class UpdateResponseEventArgs(UpdateAvailableResult result, AppCastItem updateItem) : EventArgs
{
    public UpdateAvailableResult Result { get; } = result;
    public AppCastItem UpdateItem { get; } = updateItem;
}

public class DownloadInstallEventArgs(bool shouldInstall) : EventArgs
{
    public bool ShouldInstall { get; } = shouldInstall;
}

public class ItemDownloadProgressEventArgs(
    int progressPercentage, object? userState, long bytesReceived, long totalBytesToReceive) : EventArgs
{
    public int ProgressPercentage { get; } = progressPercentage;
    public object? UserState { get; } = userState;
    public long BytesReceived { get; } = bytesReceived;
    public long TotalBytesToReceive { get; } = totalBytesToReceive;
}
