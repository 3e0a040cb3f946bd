/*
 * Starts the updater's desktop app by reading command-line switches. "-product" sets the product
 * name used by the shared config. "-downloadui" then shows the new-version window. Otherwise an
 * update check runs through DoUpdate, with the checking UI shown only when "-updateself" is given.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;

namespace AutoUpdater;

public class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime)
        {
            var isNeedUIDownload = false;
            var isNeedUpdateSelf = false;
            if (lifetime.Args != null && lifetime.Args.Length > 0)
            {
                // Switches match case-insensitively through ToLower, and unknown arguments are
                // skipped.
                for (int i = 0; i < lifetime.Args.Length; i++)
                {
                    if (lifetime.Args[i].ToLower() == "-downloadui")
                    {
                        isNeedUIDownload = true;
                        continue;
                    }
                    if (lifetime.Args[i].ToLower() == "-updateself")
                    {
                        isNeedUpdateSelf = true;
                        continue;
                    }
                    if (lifetime.Args[i].ToLower() == "-product")
                    {
                        // A "-product" given as the last argument has no value, so it is ignored
                        // and the product name stays unchanged.
                        if (i + 1 < lifetime.Args.Length)
                        {
                            Checker.Lib.Config.ConstDefine.ProductName = lifetime.Args[i + 1];
                            // Skips the value so it is not read as a switch. For example,
                            // "-product X -updateself" sets the name to X and also sets the
                            // update-self flag.
                            i++;
                        }
                    }
                }
            }
            // The window is built once every flag is read, so it checks the product named in any
            // order; only the new-version window is shown and no quiet update check runs.
            if (isNeedUIDownload)
                lifetime.MainWindow = new WindowNewVersion();
            else
            {                
                DoUpdate update = new DoUpdate();
                update.Init();
                // The returned task is not awaited. When there is no UI, that check may end the
                // process.
                update.UpdateAsync(isNeedUpdateSelf);
            }            
        }
        base.OnFrameworkInitializationCompleted();
    }
}
