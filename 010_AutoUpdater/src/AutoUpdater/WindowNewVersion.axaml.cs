/*
 * Drives a NetSparkle updater, taken from a DoUpdate helper, in two ways from one Avalonia window.
 * In the manual path, the check stores its result in _updateInfo and enables the download button.
 * The download reports progress into progressText, and when it finishes it saves the file path and
 * enables the install button. Install passes the first update and that saved path back to the
 * updater. In the automatic path, the updater downloads and installs by itself, and the window
 * only writes status messages into statusText.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using NetSparkleUpdater;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Events;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace AutoUpdater;

public partial class WindowNewVersion : Window
{
    /// <summary>
    /// Copied from the helper after Init; every handler does nothing while it is null.
    /// </summary>
    SparkleUpdater? _sparkle;
    /// <summary>
    /// Result of the last manual check; download and install both use its first update item.
    /// </summary>
    UpdateInfo? _updateInfo;

    string _filePath;
    /// <summary>
    /// Set when the download finishes so that late progress or started events cannot overwrite the
    /// finished message; cleared before each new download.
    /// </summary>
    bool _isDownloadCompleted = false;

    DoUpdate updater;

    public WindowNewVersion()
    {
        updater = new DoUpdate();
        DataContext = this;
        InitializeComponent();
        // Download is enabled only after a check finds an update, and install only after a
        // download finishes.
        downloadButton.IsEnabled = false;
        installButton.IsEnabled = false;
        // Init has to run before the updater field is read, or _sparkle would be copied too early.
        updater.Init();
        _sparkle = updater._sparkle;
    }

    private async void CheckUpdatesByManual(object? sender, RoutedEventArgs e)
    {
        if (null != _sparkle)
        {
            installButton.IsEnabled = false;

            versionLabel.Content = Properties.Resource.CheckingUpdates;

            _updateInfo = await _sparkle.CheckForUpdatesAtUserRequest();

            if (null != _updateInfo)
            {
                switch (_updateInfo.Status)
                {
                    case UpdateStatus.UpdateAvailable:
                        //有新版本
                        versionLabel.Content = Properties.Resource.WindowNewVersionHaveNew;
                        downloadButton.IsEnabled = true;
                        break;
                    case UpdateStatus.UpdateNotAvailable:
                        //已经是最新版本
                        versionLabel.Content = Properties.Resource.ThisIsLatestVersion;
                        downloadButton.IsEnabled = false;
                        break;
                    // A skipped update is shown with the same failure message as an undetermined
                    // check.
                    case UpdateStatus.UserSkipped:
                    case UpdateStatus.CouldNotDetermine:
                        //检测更新失败
                        versionLabel.Content = Properties.Resource.CheckingUpdatesFail;
                        downloadButton.IsEnabled = false;
                        break;
                    // Any other status leaves the label and buttons as they were.
                    default:
                        break;
                }
            }
        }
    }

    private async void DownloadNewVersion(object? sender, RoutedEventArgs e)
    {
        if (null != _sparkle)
        {
            // Removing each handler before adding it keeps one subscription per event, so repeated
            // clicks do not stack duplicate handlers.
            _sparkle.DownloadStarted -= OnDownloadStarted;
            _sparkle.DownloadStarted += OnDownloadStarted;

            _sparkle.DownloadFinished -= OnDownloadFinished;
            _sparkle.DownloadFinished += OnDownloadFinished;

            _sparkle.DownloadHadError -= OnDownloadError;
            _sparkle.DownloadHadError += OnDownloadError;

            _sparkle.DownloadMadeProgress -= OnDownloadProgress;
            _sparkle.DownloadMadeProgress += OnDownloadProgress;

            _isDownloadCompleted = false;

            // Downloads the first listed update; the same item is used again at install time.
            await _sparkle.InitAndBeginDownload(_updateInfo?.Updates.First());
        }
    }

    private void OnDownloadProgress(object sender, AppCastItem item, ItemDownloadProgressEventArgs e)
    {
        // For a ProgressPercentage of 42, the value 42 is formatted into the DownloadProgress
        // resource text.
        if (!_isDownloadCompleted)
            progressText.Text = string.Format(Properties.Resource.DownloadProgress, e.ProgressPercentage);
    }

    private void OnDownloadError(AppCastItem item, string path, Exception exception)
    {
        progressText.Text = Properties.Resource.DownloadProgressError + exception.Message;
        installButton.IsEnabled = false;
    }

    private void OnDownloadStarted(AppCastItem item, string path)
    {
        if (!_isDownloadCompleted)
        {
            progressText.Text = Properties.Resource.DownloadProgressStarted;
            installButton.IsEnabled = false;
        }
    }

    private void OnDownloadFinished(AppCastItem item, string path)
    {
        _isDownloadCompleted = true;
        progressText.Text = Properties.Resource.DownloadProgressEnded;
        installButton.IsEnabled = true;
        // Kept for InstallUpdate, which needs the downloaded file's location.
        _filePath = path;
    }

    private async void DoUpdate(object? sender, RoutedEventArgs e)
    {
        if (null != _sparkle)
        {
            // When the updater asks the app to close during install, the process ends with exit
            // code 0.
            _sparkle.CloseApplication += ExitApp;
            await _sparkle.InstallUpdate(_updateInfo?.Updates.First(), _filePath);
        }
    }

    private void ExitApp()
    {
        Environment.Exit(0);
    }

    private async void CheckUpdatesWhenClient(object? sender, RoutedEventArgs e)
    {
        if (null != _sparkle)
        {
            // In this mode the updater downloads and installs without using the window's buttons.
            _sparkle.UserInteractionMode = UserInteractionMode.DownloadAndInstall;
            statusText.Text = Properties.Resource.CheckingUpdates;
            _sparkle.UpdateDetected += OnUpdateDetected;
            _sparkle.DownloadStarted += OnAutoDownloadStarted;
            _sparkle.DownloadFinished += OnAutoDownloadFinished;
            _sparkle.CloseApplication += CloseUpdater;
            await _sparkle.CheckForUpdatesAtUserRequest();
        }
    }

    private void OnUpdateDetected(object sender, UpdateDetectedEventArgs e)
    {
        statusText.Text = Properties.Resource.WindowNewVersionHaveNew;
    }

    private void OnAutoDownloadStarted(AppCastItem item, string path)
    {
        statusText.Text = Properties.Resource.DownloadProgressStarted;
    }

    private void OnAutoDownloadFinished(AppCastItem item, string path)
    {
        statusText.Text = Properties.Resource.DownloadProgressEnded;
    }

    private async void CloseUpdater()
    {
        statusText.Text = Properties.Resource.MakingSureAllcChangesAreSaved;
        // Waits two seconds so the message stays visible before the process exits.
        await Task.Delay(2000);
        Environment.Exit(0);
    }
}
