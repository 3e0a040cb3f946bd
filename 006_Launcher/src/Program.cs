/*
 * Checks with App whether this run may go ahead, then builds an Avalonia app with platform
 * detection, the Inter font and trace logging, and runs it under the classic desktop lifetime.
 */
using System;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Writer.UI;

namespace Launcher
{
    class DesktopProgram
    {
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [STAThread]
        public static void Start(string[] args)
        {
            // When CanRunNext returns false, Start returns at once, so no Avalonia app is built or
            // started.
            if (!App.CanRunNext(args))
                return;
            
            BuildAvaloniaApp()
                .StartWithClassicDesktopLifetime(args);
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static AppBuilder BuildAvaloniaApp() =>
            AppBuilder.Configure<App>()
                .UsePlatformDetect()
                .WithInterFont()
                .LogToTrace();
    }
}
