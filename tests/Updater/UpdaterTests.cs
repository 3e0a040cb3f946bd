/*
 * Tests the NetSparkle-based updater and its WindowNewVersion against the update server, which
 * serves installer scripts from UpdateServer.Folder. The collection disables parallel runs because
 * the tests share that folder, the server and the process's entry assembly. Each test's
 * constructor sets the entry assembly, starts the server if needed, empties the folder and reads
 * the installed version from a fresh DoUpdate. Place then writes a script whose version is a given
 * number of major steps above it. Tests click the window's buttons, poll with Until, and read
 * private fields by reflection to reach the updater and the update it found.
 */
using System.Reflection;
using AutoUpdater;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using NetSparkleUpdater;
using Xunit;
using Res = AutoUpdater.Properties.Resource;

namespace Tests.Updater;

[CollectionDefinition("Updater", DisableParallelization = true)]
public class UpdaterCollection;

[Collection("Updater")]
public class UpdaterTests : IDisposable
{
    readonly string _installed;
    /// <summary>
    /// The original entry assembly is saved here so Dispose can restore it for later tests.
    /// </summary>
    readonly Assembly? _entry = Assembly.GetEntryAssembly();

    public UpdaterTests()
    {
        // The window icon is an asset of the entry assembly.
        Assembly.SetEntryAssembly(typeof(App).Assembly);
        UpdateServer.Start();
        // Emptying the folder removes the scripts earlier tests placed, so the feed offers only
        // this test's versions.
        foreach (var file in Directory.GetFiles(UpdateServer.Folder)) File.Delete(file);
        var update = new DoUpdate();
        update.Init();
        _installed = update._sparkle!.Configuration.InstalledVersion;
    }

    public void Dispose() => Assembly.SetEntryAssembly(_entry);

    string Place(int majorStep, string marker = "")
    {
        var v = Version.Parse(_installed);
        // The name keeps the installed minor and build numbers, with a negative build raised to 0.
        // For example, installed 1.2 with majorStep 1 gives version 2.2.0. Each test uses its own
        // step, so a version skipped in one test is never one another test offers.
        var name = $"KurumiChecker_{v.Major + majorStep}.{v.Minor}.{Math.Max(v.Build, 0)}.sh";
        // An installer script, padded so that the download takes several pieces.
        File.WriteAllText(Path.Combine(UpdateServer.Folder, name), $"#!/bin/sh\necho done > '{marker}'\nexit 0\n#{new string('x', 300_000)}\n");
        return name;
    }

    static void Click(Button button) => button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    static async Task Until(Func<bool> done)
    {
        // Waits up to 500 rounds of 20 ms, about 10 seconds, then asserts, so a timeout fails the
        // test instead of hanging.
        for (var i = 0; i < 500 && !done(); i++) await Task.Delay(20);
        Assert.True(done());
    }

    static (WindowNewVersion, Label, Button, Button, TextBlock) Open()
    {
        var window = new WindowNewVersion();
        window.Show();
        return (window, window.FindControl<Label>("versionLabel")!, window.FindControl<Button>("downloadButton")!,
            window.FindControl<Button>("installButton")!, window.FindControl<TextBlock>("progressText")!);
    }

    // A private field of the window: what its buttons work on.
    static T Field<T>(WindowNewVersion window, string name) =>
        (T)typeof(WindowNewVersion).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(window)!;

    // The first button of the window: the manual check.
    static void Check(WindowNewVersion window) => Click(window.GetLogicalDescendants().OfType<Button>().First());

    [AvaloniaFact]
    public async Task NoUpdateWhenTheFolderHoldsTheCurrentVersion()
    {
        // With only the current and an older version in the folder, the check must report the
        // latest version and keep download disabled.
        Place(0);
        Place(-1);
        var (window, versionLabel, download, _, _) = Open();
        Check(window);
        await Until(() => (string?)versionLabel.Content == Res.ThisIsLatestVersion);
        Assert.False(download.IsEnabled);
    }

    [AvaloniaFact]
    public async Task NewerVersionIsOfferedDownloadedWithProgressAndHandedToInstall()
    {
        Place(0);
        var marker = Path.Combine(UpdateServer.Folder, "installed.txt");
        var name = Place(1, marker);
        var (window, versionLabel, download, install, progress) = Open();
        var texts = new List<string?>();
        // Every text the progress block shows is recorded, so the start, the percentages and the
        // end can all be checked.
        progress.PropertyChanged += (_, e) => { if (e.Property == TextBlock.TextProperty) texts.Add(progress.Text); };

        Check(window);
        await Until(() => download.IsEnabled);
        Assert.Equal(Res.WindowNewVersionHaveNew, versionLabel.Content);
        Assert.False(install.IsEnabled);

        Click(download);
        await Until(() => install.IsEnabled);
        Assert.Equal(Res.DownloadProgressStarted, texts[0]);
        Assert.Contains(string.Format(Res.DownloadProgress, 100), texts);
        // More than two percentage texts show the padded script really arrived in several pieces.
        Assert.True(texts.Count(t => t!.EndsWith('%')) > 2);
        Assert.Equal(Res.DownloadProgressEnded, progress.Text);
        var path = Field<string>(window, "_filePath");
        Assert.Equal(name, Path.GetFileName(path));

        // The install button's work, but with the close request caught here instead of ending the process.
        var sparkle = Field<SparkleUpdater>(window, "_sparkle");
        var closeAsked = false;
        sparkle.CloseApplication += () => closeAsked = true;
        var info = Field<UpdateInfo>(window, "_updateInfo");
        await sparkle.InstallUpdate(info.Updates.First(), path);
        Assert.True(closeAsked);
        // The script writes the marker file only when it runs, so the file's appearance proves the
        // installer was started.
        await Until(() => File.Exists(marker));
        File.Delete(path);
    }

    [AvaloniaFact]
    public async Task DownloadWhoseSignatureDoesNotMatchIsRefused()
    {
        var name = Place(2);
        var (window, _, download, install, progress) = Open();
        Check(window);
        await Until(() => download.IsEnabled);
        // The file changes after the feed signed it.
        File.AppendAllText(Path.Combine(UpdateServer.Folder, name), "echo changed\n");

        Click(download);
        await Until(() => progress.Text?.StartsWith(Res.DownloadProgressError) == true);
        Assert.False(install.IsEnabled);
        // A refused download must not be left behind in the temp folder.
        Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), name)));
    }

    [AvaloniaFact]
    public async Task FeedUnreachableGivesTheFailureStatus()
    {
        Place(3);
        var (window, versionLabel, download, _, _) = Open();
        // The server stops after the window is open but before the check. The finally block
        // restarts it so later tests find it running.
        UpdateServer.Stop();
        try
        {
            Check(window);
            await Until(() => (string?)versionLabel.Content == Res.CheckingUpdatesFail);
            Assert.False(download.IsEnabled);
        }
        finally
        {
            UpdateServer.Start();
        }
    }

    [AvaloniaFact]
    public async Task SkippedVersionIsNotOfferedAgainAtTheNextStart()
    {
        Place(4);
        var (window, _, download, _, _) = Open();
        Check(window);
        await Until(() => download.IsEnabled);
        var sparkle = Field<SparkleUpdater>(window, "_sparkle");
        var info = Field<UpdateInfo>(window, "_updateInfo");
        // The offer's second button: skip this version.
        Click(sparkle.UIFactory!.ShowUpdateAvailable(sparkle, info.Updates).GetLogicalDescendants().OfType<Button>().ElementAt(1));

        var (next, versionLabel, nextDownload, _, _) = Open();
        Check(next);
        // The next window no longer offers the skipped version and reports the failure status with
        // download disabled.
        await Until(() => (string?)versionLabel.Content == Res.CheckingUpdatesFail);
        Assert.False(nextDownload.IsEnabled);
    }

    [AvaloniaFact]
    public async Task VersionPingReportsTheInstalledVersionUnderTheCurrentProduct()
    {
        var update = new DoUpdate();
        update.Init();
        // CheckUpdate reports the installed version to the server, which records it in
        // ReportedVersions.
        update.CheckUpdate();
        await Until(() => CheckServer.UpdateFeed.ReportedVersions.Values.Contains(_installed));

        // "-downloadui -product NAME" sets the product after the URL class was first used, before the window reads its feed.
        using var lifetime = new ClassicDesktopStyleApplicationLifetime { Args = ["-downloadui", "-product", "Other"] };
        try
        {
            // Running the App's startup with these arguments makes WindowNewVersion the main
            // window, with its feed URL under the product given on the command line.
            new App { ApplicationLifetime = lifetime }.OnFrameworkInitializationCompleted();
            Assert.Contains("/app-cast/Other/", Field<DoUpdate>((WindowNewVersion)lifetime.MainWindow!, "updater").UrlAppCast);
            update.Init();
            Assert.Contains("/clients/Other/versions/", update.UrlCheckUpdate);
        }
        finally
        {
            // ProductName is static and the arguments changed it, so it is set back to the default
            // for the tests that follow.
            global::Checker.Lib.Config.ConstDefine.ProductName = "KurumiChecker";
        }
    }
}
