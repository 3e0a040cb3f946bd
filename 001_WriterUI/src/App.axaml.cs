/*
 * Keeps one running copy of the app and passes the command-line arguments of later launches to
 * that copy. CanRunNext takes a named mutex. If another process already holds it and no new-window
 * argument is present, it writes the arguments as one '|'-joined line to a named pipe and returns
 * false. The running copy's Run loop is started in OnFrameworkInitializationCompleted. It accepts
 * one pipe client at a time, splits the line back into arguments and hands them to the main window
 * on the UI thread, then restores and activates that window.
 */
using System;
using System.IO.Pipes;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform;
using Avalonia.Markup.Xaml;
using System.Threading;
using Avalonia.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.IO;

namespace Writer.UI
{
    public class App : Application
    {
        /// <summary>
        /// CanRunNext matches this as a case-insensitive substring, so any argument containing this
        /// text makes the launch start its own copy.
        /// </summary>
        public static string ArgNewWindow = "--new_window";
        public static string ArgLoadContentOnly = "--load_content_only";

        /// <summary>
        /// Its token is passed to the pipe wait and to the retry delay, and a cancellation ends
        /// Run.
        /// </summary>
        private CancellationTokenSource CancellationTokenSource = new();

        private static Mutex mutex = null;

        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);
        }

        private async Task Run()
        {
            while (!CancellationTokenSource.Token.IsCancellationRequested)
            {
                try
                {
                    // A new server is created for each message and disposed after one line, so
                    // each client connection delivers exactly one argument line.
                    using var server = new NamedPipeServerStream("TelbeviaWriterPipe", PipeDirection.In, maxNumberOfServerInstances: 1);
                    await server.WaitForConnectionAsync(CancellationTokenSource.Token);
                    using var reader = new StreamReader(server);
                    // ReadLineAsync returns null if the client closes without writing, and the
                    // check below skips that case.
                    string message = await reader.ReadLineAsync();
                    if (!string.IsNullOrEmpty(message))
                    {
                        // This reverses the string.Join in CanRunNext, so an argument that itself
                        // contains '|' arrives as several arguments.
                        var args = message.Split('|');
                        // Use Dispatcher.UIThread to update the UI
                        await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            // The message is dropped if the desktop lifetime has no MainWindow of
                            // type MainWindow yet.
                            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop
                            && desktop.MainWindow is MainWindow mainWindow)
                            {
                                // Forwarded arguments pass false here, while the startup arguments
                                // in OnFrameworkInitializationCompleted pass true.
                                mainWindow.HandleArgs(args, false);
                                if (mainWindow.WindowState == WindowState.Minimized)
                                {
                                    mainWindow.WindowState = WindowState.Normal;
                                }
                                mainWindow.Activate();
                            }
                        });
                    }
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception)
                {
                    // Any other failure waits one second before a new server is created, so a
                    // repeating error doesn't spin the loop.
                    await Task.Delay(1000, CancellationTokenSource.Token);
                }
            }
        }

        // Program single instance check
        public static bool CanRunNext(string[] args)
        {
            // createdNew is false when another process already created a mutex with this name, and
            // the static field holds the mutex for this process.
            mutex = new Mutex(true, "TelbeviaWriter_EX", out bool createdNew);
            // Null arguments, or being the first copy, fall through to return true.
            if (!createdNew && args != null)
            {
                if (!args.Any(e => e.Contains(ArgNewWindow, StringComparison.OrdinalIgnoreCase)))
                {
                    // If another instance is running, send a message to the existing instance
                    using (var client = new NamedPipeClientStream(
                        ".", 
                        "TelbeviaWriterPipe", 
                        PipeDirection.Out))
                    {
                        try
                        {
                            // Waits up to 5000 ms for the server, and a timeout or any pipe error
                            // returns true so this launch starts normally.
                            client.Connect(5000);
                            using (var writer = new StreamWriter(client))
                            {
                                // For example, the arguments "a.txt" and "--load_content_only" are
                                // sent as the line "a.txt|--load_content_only".
                                writer.WriteLine(string.Join('|', args));
                                writer.Flush();
                            }
                        }
                        catch (Exception)
                        {
                            return true;
                        }
                    }
                    // False tells the caller that the existing copy has taken the arguments.
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The pipe server is started before the main window is assigned, so messages that arrive
        /// earlier are dropped by the check in Run.
        /// </summary>
        public override void OnFrameworkInitializationCompleted()
        {
            // Start the server in a background task
            Task.Run(Run);

            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                var mainWindow = new MainWindow();
                mainWindow.HandleArgs(desktop.Args, true);

                desktop.MainWindow = mainWindow;
            }

            base.OnFrameworkInitializationCompleted();
        }
    }
}
