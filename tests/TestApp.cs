using Avalonia;
using Avalonia.Headless;

[assembly: AvaloniaTestApplication(typeof(Tests.TestApp))]
// One application and dispatcher for all tests: the Checker's session (its hooks call into the UI thread) lives across tests.
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]

namespace Tests;

/// <summary>
/// The one headless application of the test project. It loads no program's App: each test loads what it needs.
/// </summary>
public class TestApp : Application
{
    public static AppBuilder BuildAvaloniaApp()
    {
        // Between two tests nothing runs the UI thread: the Checker's timers then wait on it in
        // pool threads, which must not leave the next test without a thread to start on.
        ThreadPool.SetMinThreads(500, 500);
        return AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }
}
