using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace Tests.Server;

/// <summary>
/// Set when the test assembly loads, before any URL class is first used: CHECKER_SERVER points at
/// a free local port, and the settings folder (where sign-ins are stored) at a fresh temp folder.
/// </summary>
public static class TestServer
{
    public static string Url { get; private set; } = "";

    [ModuleInitializer]
    internal static void Init()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();
        Environment.SetEnvironmentVariable("CHECKER_SERVER", Url);
        var settings = Directory.CreateTempSubdirectory("suite-settings-").FullName;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", settings);
        AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(settings, true);
    }
}

/// <summary>The stand-in server, started in-process once for the tests of the collection.</summary>
public sealed class ServerFixture : IAsyncLifetime
{
    private WebApplication? _app;

    public async Task InitializeAsync()
    {
        _app = CheckServer.Program.Build(["--urls", TestServer.Url]);
        await _app.StartAsync();
    }

    public async Task DisposeAsync() => await _app!.StopAsync();
}

[CollectionDefinition("CheckServer")]
public class ServerCollection : ICollectionFixture<ServerFixture>;
