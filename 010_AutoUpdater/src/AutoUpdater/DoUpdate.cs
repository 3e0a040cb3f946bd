/*
 * Checks for and installs updates with NetSparkle. Init copies the URLs and reference assembly
 * name from ConstDefine and builds the SparkleUpdater. UpdateAsync needs Init to have run first,
 * because with _sparkle still null it only sends the ping and checks nothing. UpdateAsync first
 * fires a background request to the check URL, then queries the appcast with or without the
 * checking UI. On the quiet path the process exits whenever no update is available.
 */
using Checker.Lib.Config;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using NetSparkleUpdater;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Interfaces;
using NetSparkleUpdater.SignatureVerifiers;
using NetSparkleUpdater.UI.Avalonia;
using System.Net;
using System.Reflection;

namespace AutoUpdater
{
    public class DoUpdate
    {
        public SparkleUpdater? _sparkle;
        private UpdateInfo?   UpdateInfo;
        public string? ReferenceAssembly
        {
            get;
            set;
        }
        public static string PublicKeyFile = "dsa_pub.pem";
        public string? UrlAppCast
        {
            get;
            set;
        }
        public string? UrlCheckUpdate
        {
            get;
            set;
        }
        public DoUpdate()
        {
        }
        public void Init()
        {
            ReferenceAssembly = ConstDefine.ReferenceAssembly;
            UrlAppCast = ConstDefine.UrlAppCast;
            UrlCheckUpdate = ConstDefine.UrlCheckUpdate;

            // The reference assembly is looked up in the same directory as the executing assembly.
            // It is passed to SparkleUpdater as the installed app's reference.
            var refAssembly = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ReferenceAssembly);

            var assemblyName = Assembly.GetEntryAssembly()?.GetName().Name;
            var win32icon = new WindowIcon(new Bitmap(AssetLoader.Open(new Uri($"avares://{assemblyName}/Assets/{assemblyName}"))));


            // With OnlyVerifySoftwareDownloads, Ed25519 signatures are checked on downloaded files
            // only, using the key named by PublicKeyFile.
            _sparkle = new SparkleUpdater(UrlAppCast, new Ed25519Checker(SecurityMode.OnlyVerifySoftwareDownloads, null,PublicKeyFile), refAssembly)
            {
                UIFactory = new UIFactory(win32icon,"",""),
                ShowsUIOnMainThread = true,
                RelaunchAfterUpdate = false
            };
            _sparkle.SecurityProtocolType = SecurityProtocolType.Tls12;
        }
        public void CheckUpdate()
        {
            Task.Run(() =>
            {
                try
                {
                    // With version 1.2.0 the query gains "&version= 1.2.0", keeping the space
                    // after the equals sign.
                    Uri checkUrl = new Uri(UrlCheckUpdate + $"&version= {_sparkle?.Configuration.InstalledVersion}");
                    HttpClient client = new HttpClient();
                    // The request is not awaited, so its response and any failure are ignored. The
                    // catch only sees errors thrown synchronously, such as a malformed Uri.
                    client.GetAsync(checkUrl);
                }
                catch (Exception)
                {
                }
            });
        }
        public async Task UpdateAsync(bool showUI)
        {
            CheckUpdate();

            if (_sparkle != null)
            {
                if (showUI)
                    UpdateInfo = await _sparkle.CheckForUpdatesAtUserRequest();
                else
                {
                    UpdateInfo = await _sparkle.CheckForUpdatesNoCheckingUI();

                    // 没有可更新程序就退出
                    if (UpdateInfo.Status != UpdateStatus.UpdateAvailable)
                    {
                        // Exits the whole application, not just this method, so the caller gets no
                        // result.
                        Environment.Exit(0);
                    }
                }
            }
        }
    }
}
