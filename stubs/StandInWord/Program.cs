// Stand-in for Word: a plain document window over a text file, that the stand-ins of the Windows
// desktop (stubs/WindowsDesktop) find and drive. Start: winword [--headless] <file>
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Styling;
using Avalonia.Themes.Fluent;

namespace StandInWord;

public class App : Application
{
    public static string FilePath = "";

    public override void Initialize()
    {
        Styles.Add(new FluentTheme());
        RequestedThemeVariant = ThemeVariant.Light;
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            desktop.MainWindow = new WordWindow(FilePath);
        base.OnFrameworkInitializationCompleted();
    }
}

public static class Program
{
    [STAThread]
    public static int Main(string[] args)
    {
        bool headless = args.Contains("--headless");
        var file = args.FirstOrDefault(a => a != "--headless");
        if (file == null)
        {
            // Without a file the stub prints its usage and exits with code 2, whereas Word starts
            // without a document.
            Console.Error.WriteLine("usage: winword [--headless] <text file>");
            return 2;
        }
        App.FilePath = Path.GetFullPath(file);
        var builder = AppBuilder.Configure<App>().WithInterFont();
        builder = headless
            ? builder.UseSkia().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false })
            : builder.UsePlatformDetect();
        return builder.StartWithClassicDesktopLifetime(args);
    }
}
