using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Builder;

namespace Tests.Updater;

// The stand-in server in-process on 127.0.0.1; CHECKER_SERVER is set when the test assembly loads,
// before the URL classes are first used.
public static class UpdateServer
{
    static readonly int Port;
    static WebApplication? _app;
    public static readonly string Folder = Directory.CreateTempSubdirectory("updates").FullName;

    static UpdateServer()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Environment.SetEnvironmentVariable("CHECKER_SERVER", $"http://127.0.0.1:{Port}");
    }

    [ModuleInitializer]
    internal static void Init() => RuntimeHelpers.RunClassConstructor(typeof(UpdateServer).TypeHandle);

    public static void Start()
    {
        lock (Folder)
        {
            if (_app != null) return;
            _app = CheckServer.Program.Build(["--urls", $"http://127.0.0.1:{Port}", "--UpdateFolder", Folder]);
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
