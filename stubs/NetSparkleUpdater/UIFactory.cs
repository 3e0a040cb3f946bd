// Stand-in for NetSparkleUpdater.UI.Avalonia.UIFactory (NetSparkleUpdater.UI.Avalonia): plain windows for
// "update available" (install / skip / remind later), "up to date", "feed unreachable" and the download.
using Avalonia.Controls;
using Avalonia.Layout;
using NetSparkleUpdater.Events;

namespace NetSparkleUpdater.UI.Avalonia;

public class UIFactory
{
    public const string UpToDateText = "当前已是最新版本。";
    public const string CannotReachFeedText = "无法连接更新服务器，请稍后再试。";

    private readonly WindowIcon? _icon;
    private readonly string _header;
    private readonly string _footer;

    // header and footer: extra text above and below the message of each window, when given.
    public UIFactory(WindowIcon? icon, string header, string footer)
    {
        _icon = icon;
        _header = header;
        _footer = footer;
    }

    private Window NewWindow(string message, out StackPanel panel, out StackPanel buttons)
    {
        panel = new StackPanel { Margin = new global::Avalonia.Thickness(20), Spacing = 10 };
        foreach (var text in new[] { _header, message, _footer }.Where(t => !string.IsNullOrEmpty(t)))
            panel.Children.Add(new TextBlock { Text = text, TextWrapping = global::Avalonia.Media.TextWrapping.Wrap });
        buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10, HorizontalAlignment = HorizontalAlignment.Right };
        panel.Children.Add(buttons);
        var window = new Window { Title = "软件更新", Width = 420, SizeToContent = SizeToContent.Height, Content = panel, WindowStartupLocation = WindowStartupLocation.CenterScreen };
        if (_icon != null) window.Icon = _icon;
        return window;
    }

    private static Button AddButton(StackPanel buttons, string text, Action click)
    {
        var button = new Button { Content = text };
        button.Click += (_, _) => click();
        buttons.Children.Add(button);
        return button;
    }

    public Window ShowMessage(string message)
    {
        var window = NewWindow(message, out _, out var buttons);
        AddButton(buttons, "确定", window.Close);
        window.Show();
        return window;
    }

    public Window ShowUpdateAvailable(SparkleUpdater sparkle, List<AppCastItem> updates)
    {
        var item = updates[0];
        // Only the newest item's version is shown; NetSparkleUpdater's update window also shows
        // the release notes of the updates found.
        var window = NewWindow($"发现新版本 {item.Version}（当前版本 {sparkle.Configuration.InstalledVersion}）。", out _, out var buttons);
        AddButton(buttons, "安装", () =>
        {
            ShowDownload(sparkle, item);
            window.Close();
        });
        AddButton(buttons, "跳过此版本", () =>
        {
            sparkle.SkipVersion(item);
            window.Close();
        });
        AddButton(buttons, "稍后提醒", window.Close);
        window.Show();
        return window;
    }

    public Window ShowDownload(SparkleUpdater sparkle, AppCastItem item)
    {
        var window = NewWindow($"正在下载 {item.Version}", out var panel, out var buttons);
        var bar = new ProgressBar { Minimum = 0, Maximum = 100 };
        var status = new TextBlock { TextWrapping = global::Avalonia.Media.TextWrapping.Wrap };
        panel.Children.Insert(panel.Children.Count - 1, bar);
        panel.Children.Insert(panel.Children.Count - 1, status);
        string? path = null;
        var install = AddButton(buttons, "安装", () => sparkle.InstallUpdate(item, path!));
        install.IsEnabled = false;
        // Cancel only closes the window and unhooks the handlers, so the download started below
        // keeps running, while NetSparkleUpdater's cancel stops the download.
        AddButton(buttons, "取消", window.Close);

        void Progress(object sender, AppCastItem i, ItemDownloadProgressEventArgs e) => bar.Value = e.ProgressPercentage;
        void Finished(AppCastItem i, string p)
        {
            path = p;
            bar.Value = 100;
            status.Text = "下载完成。";
            install.IsEnabled = true;
        }
        void Error(AppCastItem i, string p, Exception ex) => status.Text = "下载失败：" + ex.Message;
        sparkle.DownloadMadeProgress += Progress;
        sparkle.DownloadFinished += Finished;
        sparkle.DownloadHadError += Error;
        window.Closed += (_, _) =>
        {
            sparkle.DownloadMadeProgress -= Progress;
            sparkle.DownloadFinished -= Finished;
            sparkle.DownloadHadError -= Error;
        };
        window.Show();
        _ = sparkle.InitAndBeginDownload(item);
        return window;
    }
}
