using Microsoft.AspNetCore.Builder;
using Tests.Server;

namespace Tests.Updater;

// The stand-in server in-process at TestServer.Url (CHECKER_SERVER), serving the updates placed in
// Folder. Its collection runs alone, after the CheckServer collection has stopped its server.
public static class UpdateServer
{
    static WebApplication? _app;
    public static readonly string Folder = Directory.CreateTempSubdirectory("updates").FullName;

    static UpdateServer() => AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(Folder, true);

    public static void Start()
    {
        lock (Folder)
        {
            if (_app != null) return;
            _app = CheckServer.Program.Build(["--urls", TestServer.Url, "--UpdateFolder", Folder]);
            var app = _app;
            Task.Run(() => app.StartAsync()).GetAwaiter().GetResult();
        }
    }

    public static void Stop()
    {
        lock (Folder)
        {
            var app = _app;
            if (app != null) Task.Run(() => app.StopAsync()).GetAwaiter().GetResult();
            _app = null;
        }
    }
}
