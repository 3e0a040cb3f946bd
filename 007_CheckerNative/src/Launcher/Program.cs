/*
 * Entry point. It ends another running process with the same name, then starts Avalonia with App
 * under the classic desktop lifetime.
 */
using Avalonia;
using Checker.UI;
using System;
using System.Diagnostics;
using System.Linq;

namespace Launcher;

internal class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        var myProcess = Process.GetCurrentProcess();
        // Comparing Ids excludes the current process. Only the first other match is killed, and
        // the code does not wait for it to exit.
        var olderCopy = Process.GetProcessesByName(myProcess.ProcessName).FirstOrDefault(m => m.Id != myProcess.Id);
        if (olderCopy != null) {
            olderCopy.Kill();
        }
		// StartWithClassicDesktopLifetime blocks until the desktop lifetime shuts down.
		BuildAvaloniaApp()
			.StartWithClassicDesktopLifetime(args);
	}

    // Avalonia configuration, don't remove; also used by visual designer.
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<CheckerNative.App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace();
}
