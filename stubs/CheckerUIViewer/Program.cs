// Stand-in for Checker.UI.exe, the separate checker program the float bar starts with "-f <file>":
// a plain window that shows the text of the file it is given. On Linux the program file is named
// "Checker.UI.exe", as the caller looks for it.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Themes.Fluent;

namespace CheckerUIViewer;

public class App : Application
{
    public static string? FilePath;

    public override void Initialize()
    {
        Styles.Add(new FluentTheme());
        RequestedThemeVariant = ThemeVariant.Light;
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.MainWindow = new Window
            {
                Title = FilePath == null ? "Checker" : "Checker - " + Path.GetFileName(FilePath),
                Width = 700,
                Height = 500,
                Content = new TextBox
                {
                    Text = FilePath != null && File.Exists(FilePath) ? File.ReadAllText(FilePath) : "",
                    IsReadOnly = true, AcceptsReturn = true, TextWrapping = TextWrapping.Wrap,
                },
            };
        }
        base.OnFrameworkInitializationCompleted();
    }
}

public static class Program
{
    [STAThread]
    public static int Main(string[] args)
    {
        int f = Array.IndexOf(args, "-f");
        if (f >= 0 && f + 1 < args.Length)
            App.FilePath = args[f + 1];
        return AppBuilder.Configure<App>().UsePlatformDetect().WithInterFont().StartWithClassicDesktopLifetime(args);
    }
}
