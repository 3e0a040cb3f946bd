// Stand-in for NetSparkleUpdater.SparkleUpdater (NetSparkleUpdater): reads the feed, compares it with
// the installed version, shows the UIFactory's windows, downloads with events, checks the signature,
// starts the installer and asks the application to close.
using System.Diagnostics;
using System.Net;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Events;
using NetSparkleUpdater.Interfaces;
using NetSparkleUpdater.UI.Avalonia;

namespace NetSparkleUpdater;

public class SparkleUpdater
{
    private static readonly HttpClient Http = new HttpClient();
    private readonly string _appCastUrl;
    private readonly ISignatureVerifier _verifier;

    public SparkleUpdater(string appcastUrl, ISignatureVerifier signatureVerifier, string referenceAssembly)
    {
        _appCastUrl = appcastUrl;
        _verifier = signatureVerifier;
        Configuration = new Configuration(referenceAssembly);
    }

    public UIFactory? UIFactory { get; set; }
    public bool ShowsUIOnMainThread { get; set; }
    /// <summary>
    /// Stored but never read in this stub, so nothing is started again after the installer; in
    /// NetSparkleUpdater this setting makes the application relaunch once the update is installed.
    /// </summary>
    public bool RelaunchAfterUpdate { get; set; }
    // HttpClient picks the protocol with the system; kept for the caller.
    public SecurityProtocolType SecurityProtocolType { get; set; }
    public Configuration Configuration { get; }
    public UserInteractionMode UserInteractionMode { get; set; }

    public event Action<AppCastItem, string>? DownloadStarted;
    public event Action<AppCastItem, string>? DownloadFinished;
    public event Action<AppCastItem, string, Exception>? DownloadHadError;
    public event Action<object, AppCastItem, ItemDownloadProgressEventArgs>? DownloadMadeProgress;
    public event Action? CloseApplication;
    public event Action<object, UpdateDetectedEventArgs>? UpdateDetected;

    // Checks and always tells the user the result.
    public async Task<UpdateInfo> CheckForUpdatesAtUserRequest(bool ignoreSkipped = false)
    {
        var info = await GetUpdateStatus(ignoreSkipped);
        if (info.Status == UpdateStatus.UpdateNotAvailable)
            Ui(f => f.ShowMessage(UIFactory.UpToDateText));
        else if (info.Status == UpdateStatus.CouldNotDetermine)
            Ui(f => f.ShowMessage(UIFactory.CannotReachFeedText));
        return info;
    }

    // Checks quietly; only an update found is shown.
    public Task<UpdateInfo> CheckForUpdatesNoCheckingUI() => GetUpdateStatus(false);

    private async Task<UpdateInfo> GetUpdateStatus(bool ignoreSkipped)
    {
        List<AppCastItem> items;
        try
        {
            var feedUri = new Uri(_appCastUrl);
            items = AppCastItem.Parse(await Http.GetStringAsync(feedUri), feedUri);
        }
        catch (Exception)
        {
            return new UpdateInfo(UpdateStatus.CouldNotDetermine);
        }
        var installed = AppCastItem.ParseVersion(Configuration.InstalledVersion);
        var updates = items.Where(i => installed == null || AppCastItem.ParseVersion(i.Version) > installed)
            .OrderByDescending(i => AppCastItem.ParseVersion(i.Version)).ToList();
        if (updates.Count == 0)
            return new UpdateInfo(UpdateStatus.UpdateNotAvailable);
        if (!ignoreSkipped && AppCastItem.ParseVersion(Configuration.SkippedVersion) == AppCastItem.ParseVersion(updates[0].Version))
            return new UpdateInfo(UpdateStatus.UserSkipped, updates);

        UpdateDetected?.Invoke(this, new UpdateDetectedEventArgs(updates[0]));
        if (UserInteractionMode == UserInteractionMode.DownloadAndInstall)
            _ = DownloadAndInstall(updates[0]);
        else
            Ui(f => f.ShowUpdateAvailable(this, updates));
        return new UpdateInfo(UpdateStatus.UpdateAvailable, updates);
    }

    private async Task DownloadAndInstall(AppCastItem item)
    {
        if (await Download(item) is { } path)
            await InstallUpdate(item, path);
    }

    internal void SkipVersion(AppCastItem item) => Configuration.SkippedVersion = item.Version;

    // Downloads into the temporary folder; the file is kept only when its signature is valid.
    public Task InitAndBeginDownload(AppCastItem item) => Download(item);

    private async Task<string?> Download(AppCastItem item)
    {
        var uri = new Uri(item.DownloadLink!);
        var path = Path.Combine(Path.GetTempPath(), Path.GetFileName(Uri.UnescapeDataString(uri.AbsolutePath)));
        Raise(() => DownloadStarted?.Invoke(item, path));
        try
        {
            using (var response = await Http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead))
            {
                response.EnsureSuccessStatusCode();
                var total = response.Content.Headers.ContentLength ?? item.Length;
                await using var source = await response.Content.ReadAsStreamAsync();
                await using var target = File.Create(path);
                var buffer = new byte[16384];
                long received = 0;
                int read, lastPercent = -1;
                while ((read = await source.ReadAsync(buffer)) > 0)
                {
                    await target.WriteAsync(buffer.AsMemory(0, read));
                    received += read;
                    var percent = total > 0 ? (int)(received * 100 / total) : 0;
                    if (percent != lastPercent)
                    {
                        lastPercent = percent;
                        Raise(() => DownloadMadeProgress?.Invoke(this, item, new ItemDownloadProgressEventArgs(percent)));
                    }
                }
            }
            // A bad signature deletes the file and is reported through DownloadHadError, because
            // this stub has no DownloadedFileIsCorrupt event such as NetSparkleUpdater raises for
            // that case.
            if (_verifier.SecurityMode == SecurityMode.OnlyVerifySoftwareDownloads
                && !_verifier.VerifySignature(item.DownloadSignature, await File.ReadAllBytesAsync(path)))
            {
                File.Delete(path);
                throw new InvalidDataException("The signature of the download is not valid.");
            }
        }
        catch (Exception ex)
        {
            Raise(() => DownloadHadError?.Invoke(item, path, ex));
            return null;
        }
        Raise(() => DownloadFinished?.Invoke(item, path));
        return path;
    }

    // Starts the downloaded installer, then asks the application to close.
    public Task InstallUpdate(AppCastItem item, string installPath)
    {
        // The installer is started directly while the application is still running, whereas
        // NetSparkleUpdater writes a small script that waits for the application to exit and then
        // runs the installer.
        var start = new ProcessStartInfo(installPath) { UseShellExecute = OperatingSystem.IsWindows() };
        if (!OperatingSystem.IsWindows())
            File.SetUnixFileMode(installPath, File.GetUnixFileMode(installPath) | UnixFileMode.UserExecute);
        Process.Start(start);
        Raise(() =>
        {
            if (CloseApplication != null)
                CloseApplication();
            else
                (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Shutdown();
        });
        return Task.CompletedTask;
    }

    private void Raise(Action action)
    {
        if (ShowsUIOnMainThread && !Dispatcher.UIThread.CheckAccess())
            Dispatcher.UIThread.Post(action);
        else
            action();
    }

    private void Ui(Action<UIFactory> show)
    {
        if (UIFactory is { } factory)
            Raise(() => show(factory));
    }
}
