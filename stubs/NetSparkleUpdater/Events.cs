// Stand-in for NetSparkleUpdater.Events (NetSparkleUpdater): the event arguments the AutoUpdater uses.
namespace NetSparkleUpdater.Events;

public class ItemDownloadProgressEventArgs : EventArgs
{
    public ItemDownloadProgressEventArgs(int progressPercentage) => ProgressPercentage = progressPercentage;

    public int ProgressPercentage { get; }
}

public class UpdateDetectedEventArgs : EventArgs
{
    public UpdateDetectedEventArgs(AppCastItem latestVersion) => LatestVersion = latestVersion;

    public AppCastItem LatestVersion { get; }
}
