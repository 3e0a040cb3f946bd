// Stand-in for NetSparkleUpdater.Enums (NetSparkleUpdater): the values the AutoUpdater uses.
namespace NetSparkleUpdater.Enums;

public enum UpdateStatus
{
    UpdateAvailable,
    UpdateNotAvailable,
    UserSkipped,
    CouldNotDetermine
}

public enum SecurityMode
{
    // Feed unchecked; each downloaded file must carry a valid signature.
    OnlyVerifySoftwareDownloads
}

public enum UserInteractionMode
{
    // Default: the update window asks the user.
    NotSilent,
    // No window: an update found is downloaded and installed at once.
    DownloadAndInstall
}
