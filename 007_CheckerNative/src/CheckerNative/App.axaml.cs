using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Checker.Lib.Config;
using Checker.UI;
using Semi.Avalonia;
using System.Threading.Tasks;

namespace CheckerNative;

public class App : Application
{
    AppModel _model = new AppModel();
    CheckerHost? _checkerHost;
    public override void Initialize()
    {
        DataContext = _model;
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        Checker.UI.Program.AppInitializationCompleted = true;

        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            _checkerHost = new CheckerHost();
            // The app lives in the tray with no main window, so it must stay alive until
            // ExitCommand calls Shutdown.
            desktop.ShutdownMode = Avalonia.Controls.ShutdownMode.OnExplicitShutdown;
            _model.Desktop = desktop;
            // Quiet check at startup; update.exe receives no "/ShowUI".
            _model.CheckUpdate(false);

            Task.Run(() =>
            {
                // Setting read off the UI thread; the window itself must be created back on it.
                if (!ConfigManager.Instance.LoadUserSetting<bool>("WindowTipDoNotShow"))
                {
                    Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() => new WindowTip().Show());
                }
            });

            // Host is closed on exit so it does not outlive the application.
            desktop.Exit += (sender, args) =>
            {
                if (_checkerHost != null)
                {
                    _checkerHost.Close();
                }
            };
        }

        // Enable automatic theme switching from host OS
        this.RegisterFollowSystemTheme();
        base.OnFrameworkInitializationCompleted();
    }
}
